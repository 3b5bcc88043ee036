/*
 * Code-behind for the login shell, exported through ShellViewExport as LoginShellView rather than
 * as a region view; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;
using Infrastructure;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginShellView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ShellViewExport("LoginShellView")]
    public partial class LoginShellView : UserControl
    {



        public LoginShellView()
        {
            InitializeComponent();
        }

    }
}
