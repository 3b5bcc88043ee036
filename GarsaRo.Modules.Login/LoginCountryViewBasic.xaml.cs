using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Practices.Prism.Regions;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LoginCountryViewBasic : UserControl
    {
        /* Private members */
        private CountryViewModel mViewModel;
        private WindowsModel mWindModel;


        /* Constructor and destructor */
        public LoginCountryViewBasic()
        {
            // The markup binds Flag, Name and MainClickCommand, so the DataContext must be a
            // CountryViewModel.
            InitializeComponent();
        }
    }
}
