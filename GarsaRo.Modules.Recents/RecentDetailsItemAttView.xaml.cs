/*
 * Code-behind for a XAML user control: the constructor only loads the markup through
 * InitializeComponent, so all layout and bindings are defined in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;


using Microsoft.Practices.Prism.Regions;



namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Interaction logic for RecentDetailsItemAttView.xaml
    /// </summary>
    
    public partial class RecentDetailsItemAttView : UserControl
    {
        public RecentDetailsItemAttView()
        {
            InitializeComponent();
        }



    }
}
