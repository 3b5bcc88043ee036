/*
 * Code-behind for the account creation view, shared and exported under the name that the sign-in
 * view's create command navigates to; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginCreateViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Infrastructure.ViewExport("LoginCreateViewBasic")]
    public partial class LoginCreateViewBasic : UserControl
    {
        public LoginCreateViewBasic()
        {
            InitializeComponent();
        }

    }
}
