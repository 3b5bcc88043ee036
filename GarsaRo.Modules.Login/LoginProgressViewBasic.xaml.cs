/*
 * Code-behind for the shared view exported as "LoginProgressViewBasic"; MEF injects a
 * LoginProgressViewModel through the write-only ViewModel setter, which stores it and makes it the
 * data binding context.
 */
using GarsaRo.Infrastructure;
// For creational policy
using System.ComponentModel.Composition;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginProgressViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport("LoginProgressViewBasic")]
    public partial class LoginProgressViewBasic
    {
        public LoginProgressViewBasic()
        {
            InitializeComponent();
        }
        
        [Import]
        public LoginProgressViewModel ViewModel
        {
            set
            {
                mViewMod = value;
                DataContext = value;
            }
        }

        private LoginProgressViewModel mViewMod;
    }
}
