/*
 * Code-behind for the view exported as "LoginCreateViewBasic", one shared MEF instance; the
 * container injects a LoginCreateViewModel through the write-only ViewModel setter, which keeps it
 * and makes it the XAML binding context.
 */
using GarsaRo.Infrastructure;
// For creational policy
using System.ComponentModel.Composition;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginCreateViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport("LoginCreateViewBasic")]
    public partial class LoginCreateViewBasic
    {
        public LoginCreateViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public LoginCreateViewModel ViewModel
        {
            set
            {
                mCreateViewMod = value;
                DataContext = value;
            }
        }

        private LoginCreateViewModel mCreateViewMod;
    }

}
