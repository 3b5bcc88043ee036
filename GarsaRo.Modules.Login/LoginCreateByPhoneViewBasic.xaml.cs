/*
 * Code-behind for the phone-based account creation view, shared and exported as
 * LoginCreateByPhoneViewBasic. Its imported view model becomes the data context, and that view
 * model fills its country list when MEF imports the countries manager.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;

namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginCreateByPhoneViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Infrastructure.ViewExport("LoginCreateByPhoneViewBasic")]
    public partial class LoginCreateByPhoneViewBasic : UserControl
    {
        LoginCreateByPhoneViewModel mCreateViewMod;

        public LoginCreateByPhoneViewBasic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only import; the value goes straight into DataContext for the XAML bindings.
        /// </summary>
        [Import]
        public LoginCreateByPhoneViewModel ViewModel
        {
            set
            {

                mCreateViewMod = value;

                this.DataContext = value;
            }

        }

    }
}
