/*
 * A search view with no logic beyond loading its XAML, and NonShared makes MEF create a new
 * instance for each import.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// Interaction logic for ContactSearchViewBasic.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ContactSearchViewBasic : UserControl
    {
        public ContactSearchViewBasic()
        {
            InitializeComponent();
        }
    }
}
