/*
 * Forwards call lifecycle notifications from the engine to the calls manager, each on the
 * application's UI dispatcher. A new call goes to callAdd, a change to callUpdate and an end to
 * callRemove, each with the AppCallInfo object it was given. MEF sets the imports after
 * construction, so no notification may arrive before composition.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Infrastructure;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Interfaces;
using RennoZa.App.Interfaces;
using RennoZa.App.DataTypes;
using GarsaRo.Infrastructure.Helper;
using RennoZa.Common.SIPClient;
using GarsaRo.Infrastructure.Models;
using RennoZa.Common.Traces;


namespace GarsaRo.Modules.RennoZa.Models
{
    [Export(typeof(IViewCallStateShort))]
    internal class ViewCallStateShortModel : IViewCallStateShort
    {
        #region IViewCallStateShort

        /// <summary>
        /// AppCenter calls these on the engine's threads; the calls manager opens and updates the
        /// call views, so each call is passed on on the UI thread and the engine waits for it.
        /// </summary>
        public void CallStateNewCall(AppCallInfo newACI)
        {
            mWindModel.Application.Dispatcher.Invoke(new Action(() => mCallsMan.callAdd(newACI)));
        }

        public void CallStateChanged(AppCallInfo newACI)
        {
            // Dispatcher.Invoke blocks until callUpdate returns. Updates raised from one engine
            // thread therefore reach the calls manager in the order they were raised.
            mWindModel.Application.Dispatcher.Invoke(new Action(() => mCallsMan.callUpdate(newACI)));
        }

        public void CallStateEndCall(AppCallInfo newACI)
        {
            mWindModel.Application.Dispatcher.Invoke(new Action(() => mCallsMan.callRemove(newACI)));
        }

        /// <summary>
        /// The body is empty, so a view refresh request changes nothing here.
        /// </summary>
        public void CallsViewUpdate()
        {    
        }
                       
        #endregion

        #region Properties

        private ICallsManager mCallsMan;
        [Import] public ICallsManager CallsMan { get { return mCallsMan; } set { mCallsMan = value; } }

        private PelneDex mRennoZa;
        [Import] public PelneDex RennoZa { get { return mRennoZa; } set { mRennoZa = value; } }

        private IBalanceManager mBalanceMan;
        [Import] public IBalanceManager BalanceMan { get { return mBalanceMan; } set { mBalanceMan = value; } }

        /// <summary>
        /// This import supplies the only dispatcher used for marshalling. If it were still null,
        /// every notification would throw a NullReferenceException.
        /// </summary>
        private WindowsModel mWindModel;
        [Import] public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }


        #endregion

    }
}
