/*
 * Backs the login shell. It exposes a ShadowVisible flag with change notification and a close
 * command. The command fetches the shared WindowsModel from the injected composition container and
 * closes both the login and main windows.
 */
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;

using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using System.ComponentModel.Composition.Hosting;


using Microsoft.Practices.Prism.Commands;




namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginShellViewModel : NotificationObject
    {

        IRegionManager mRegionManager;

        [Import]
        public IRegionManager RegionManager
        {
            get
            {
                return mRegionManager;
            }
            set
            {

                mRegionManager = value;
            }
        }


        CompositionContainer mCompositionContainer;

        public ICommand CloseFormCommand { get; private set; }

        /// <summary>
        /// MEF passes the container itself to this constructor, so WindowsModel is looked up only
        /// when the close command runs, not during composition.
        /// </summary>
        [ImportingConstructor]
        public LoginShellViewModel(CompositionContainer container)
        {
            mCompositionContainer = container;
            CloseFormCommand = new DelegateCommand<object>(CloseFormExecute);
        }

        void CloseFormExecute(object obj)
        {

            WindowsModel wm = mCompositionContainer.GetExportedValue<WindowsModel>();


            // Both windows must already be set on WindowsModel; the login window is closed first,
            // then the main window.
            wm.LoginWindow.Close();
            wm.MainWindow.Close();
        }


        bool mShadowVisible;

        public bool ShadowVisible
        {
            get
            {
                return mShadowVisible;
            }
            set
            {
                mShadowVisible = value;
                RaisePropertyChanged(() => this.ShadowVisible);
            }
        }
    }
}
