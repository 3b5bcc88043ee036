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
        /// The login window is only hidden while signed in, so it is shown again as it was.
        /// </summary>
        public void AppStatusLoggedOut()
        {
            mSignedIn = false;
            mWindModel.Application.Dispatcher.Invoke(new Action(() =>
            {
                mWindModel.MainWindow.Hide();
                mWindModel.LoginWindow.Show();
            }));
        }

        #endregion

        /// <summary>
        /// What follows a successful sign-in: the main window in place of the login window, the
        /// phone settings of a signed-in user, the managers started and the lists refreshed. A
        /// contract that nothing exports is skipped.
        /// </summary>
        private void SignedIn()
        {
            mWindModel.LoginWindow.Hide();
            ILoginManager loginMan = mCompCont.GetExportedValueOrDefault<ILoginManager>();
            if (loginMan != null)
                loginMan.HideProgressView();
            mWindModel.MainWindow.Show();

            mCompCont.GetExportedValue<PelneDex>().SuccessfullLoginPostAction();

            IContactsManager contMan = mCompCont.GetExportedValueOrDefault<IContactsManager>();
            if (contMan != null)
                contMan.InitializeManager();
            IPresenceManager presMan = mCompCont.GetExportedValueOrDefault<IPresenceManager>();
            if (presMan != null)
                presMan.InitializeManager();
            IRecentsManager recMan = mCompCont.GetExportedValueOrDefault<IRecentsManager>();
            if (recMan != null)
                recMan.InitializeManager();
            IChatManager chatMan = mCompCont.GetExportedValueOrDefault<IChatManager>();
            if (chatMan != null)
                chatMan.InitializeManager();
            ICallsManager callsMan = mCompCont.GetExportedValueOrDefault<ICallsManager>();
            if (callsMan != null)
                callsMan.InitializeManager();
            IHistoryManager histMan = mCompCont.GetExportedValueOrDefault<IHistoryManager>();
            if (histMan != null)
                histMan.InitializeManager();
            IUserManager userMan = mCompCont.GetExportedValueOrDefault<IUserManager>();
            if (userMan != null)
                userMan.InitializeManager();

            IContactListService contList = mCompCont.GetExportedValueOrDefault<IContactListService>();
            if (contList != null)
                contList.RequestRefresh();
            IRecentListService recList = mCompCont.GetExportedValueOrDefault<IRecentListService>();
            if (recList != null)
                recList.RequestRefresh();
        }
    }
}
