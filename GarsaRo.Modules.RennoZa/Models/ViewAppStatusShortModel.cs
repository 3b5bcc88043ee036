using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using GarsaRo.Infrastructure;
using RennoZa.App.Interfaces;
using RennoZa.App.DataTypes;


namespace GarsaRo.Modules.RennoZa.Models
{
    /// <summary>
    /// Switches between the login window and the main window as the registration of the signed-in
    /// user comes and goes. AppCenter calls it on the engine's threads, the logout on a worker; the
    /// windows are handled on the UI thread.
    /// </summary>
    [Export(typeof(IViewAppStatusShort))]
    internal class ViewAppStatusShortModel : IViewAppStatusShort
    {
        #region Properties

        private WindowsModel mWindModel;
        [Import] public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        private CompositionContainer mCompCont;
        [Import] public CompositionContainer CompCont { get { return mCompCont; } set { mCompCont = value; } }

        /// <summary>
        /// Set by the first successful registration after a sign-in, cleared by the logout, so the
        /// renewals of the registration change nothing.
        /// </summary>
        private bool mSignedIn;

        #endregion

        #region IViewAppStatusShort

        /// <summary>
        /// Registered means 200 with a registration that runs (an unregistration also answers 200,
        /// with expires 0).
        /// </summary>
        public void AppStatusChanged(IAppAccInfo newAppAccInfo)
        {
            if (mSignedIn || newAppAccInfo.Status != pjsip_status_code.PJSIP_SC_OK || newAppAccInfo.Expires <= 0)
                return;
            mSignedIn = true;
            mWindModel.Application.Dispatcher.Invoke(new Action(SignedIn));
        }

        /// <summary>
        /// The login window is only hidden while signed in, so it is shown again as it was. The
        /// lists are reset on this worker first (the contacts reset waits for the UI thread).
        /// </summary>
        public void AppStatusLoggedOut()
        {
            mSignedIn = false;
            mCompCont.GetExportedValue<IResetManager>().RequestReset();
            mWindModel.Application.Dispatcher.Invoke(new Action(() =>
            {
                mWindModel.MainWindow.Hide();
                mWindModel.LoginWindow.Show();
            }));
        }

        #endregion

        /// <summary>
        /// What follows a successful sign-in: the phone settings of a signed-in user, the managers
        /// started, then the main window (whose lists refresh when shown) in place of the login
        /// window.
        /// </summary>
        private void SignedIn()
        {
            mCompCont.GetExportedValue<PelneDex>().SuccessfullLoginPostAction();

            mCompCont.GetExportedValue<IContactsManager>().InitializeManager();
            mCompCont.GetExportedValue<IPresenceManager>().InitializeManager();
            mCompCont.GetExportedValue<IRecentsManager>().InitializeManager();
            mCompCont.GetExportedValue<IChatManager>().InitializeManager();
            mCompCont.GetExportedValue<ICallsManager>().InitializeManager();
            mCompCont.GetExportedValue<IHistoryManager>().InitializeManager();
            mCompCont.GetExportedValue<IUserManager>().InitializeManager();

            mWindModel.LoginWindow.Hide();
            mCompCont.GetExportedValue<ILoginManager>().HideProgressView();
            mWindModel.MainWindow.Show();
        }
    }
}
