/*
 * Code-behind for the progress and result panel, exported as a shared region view; it only loads
 * its XAML.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginProgressViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Infrastructure.ViewExport("LoginProgressViewBasic")]
    public partial class LoginProgressViewBasic : UserControl
    {
        public LoginProgressViewBasic()
        {
            InitializeComponent();
        }

    }
}
