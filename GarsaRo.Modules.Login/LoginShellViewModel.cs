/*
 * Shared view model for the login shell window, offering a close command and a bindable
 * ShadowVisible flag. The MEF container is passed to the constructor so that closing can fetch the
 * WindowsModel on demand.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginShellViewModel : NotificationObject
    {
        /* Private members */
        private IRegionManager mRegionManager;
        private CompositionContainer mCompositionContainer;
        /// <summary>
        /// Starts false; only changes made through the property notify bindings.
        /// </summary>
        private bool mShadowVisible = false;


        /* Constructor and destructor */
        [ImportingConstructor]
        public LoginShellViewModel(CompositionContainer container)
        {
            mCompositionContainer = container;
            CloseFormCommand = new DelegateCommand<object>(CloseFormExecute);
        }


        /* Objects */
        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }


        /* Login */
        public ICommand CloseFormCommand { get; private set; }
        private void CloseFormExecute(object obj)
        {
            // Fetched from the container at click time rather than imported; the login window is
            // closed first, then the main window.
            WindowsModel wind = mCompositionContainer.GetExportedValue<WindowsModel>();
            wind.LoginWindow.Close();
            wind.MainWindow.Close();
        }


        /* Properties */
        public bool ShadowVisible
        {
            get { return mShadowVisible; }
            set { mShadowVisible = value; RaisePropertyChanged(() => this.ShadowVisible); }
        }
    }
}
