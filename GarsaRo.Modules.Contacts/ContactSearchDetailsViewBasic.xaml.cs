/*
 * Shows details for a contact found by search. MEF sets the view model, which becomes the
 * DataContext, and each navigation passes the SIPID parameter to setContactID.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// Interaction logic for ContactSearchDetailsViewBasic.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport("ContactSearchDetailsViewBasic")]
    public partial class ContactSearchDetailsViewBasic : UserControl, INavigationAware
    {
        private ContactSearchDetailsViewModel mViewModel;
        private WindowsModel mWindModel;
        
        public ContactSearchDetailsViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public ContactSearchDetailsViewModel ViewModel
        {
            get
            {
                return mViewModel;
            }
            set
            {
                mViewModel = value;
                DataContext = value;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets the region reuse the existing instance, so every visit goes through
            // OnNavigatedTo.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A SIPID that is not a string makes the cast throw, and the id is passed on without
            // checks.
            string id = (string)navigationContext.Parameters["SIPID"];
            mViewModel.setContactID(id);
        }
    }
}
