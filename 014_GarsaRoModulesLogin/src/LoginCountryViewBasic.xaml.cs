/*
 * Code-behind for a country item view that MEF creates as a fresh instance for every import
 * (NonShared); it only loads its XAML.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;
using GarsaRo.Infrastructure;



namespace GarsaRo.Modules.Login
{
    /// <summary>
    /// Interaction logic for LoginCountryViewBasic.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LoginCountryViewBasic : UserControl
    {
        LoginCountryViewModel mViewModel;
        WindowsModel mWindModel;

        public LoginCountryViewBasic()
        {
            InitializeComponent();
        }

    }
}
