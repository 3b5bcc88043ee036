/*
 * Code-behind for the sign-in view, shared and exported under the name the other screens' login
 * commands navigate to; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginLoginViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Infrastructure.ViewExport("LoginLoginViewBasic")]
    public partial class LoginLoginViewBasic : UserControl
    {
        public LoginLoginViewBasic()
        {
            InitializeComponent();
        }

    }
}
