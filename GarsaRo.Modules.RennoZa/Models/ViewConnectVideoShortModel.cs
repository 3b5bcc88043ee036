/*
 * Passes video window handles from the engine to the calls manager on the UI thread, and is
 * exported as the video interface for the panel selector. A local preview builds its own
 * ConnectVideoData. Connect and disconnect pass the engine's data through unchanged, to videoAdd
 * and videoRemove.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using GarsaRo.Infrastructure;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Interfaces;
using RennoZa.App.Interfaces;
using RennoZa.App.DataTypes;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure.Helper;
using RennoZa.Common.SIPClient;
using GarsaRo.Infrastructure.Models;
using RennoZa.Common.Traces;


namespace GarsaRo.Modules.RennoZa.Models
{
    [Export(typeof(IViewConnectVideoShort))]
    internal class ViewConnectVideoShortModel : IViewConnectVideoShort
    {
        #region Properties

        private ICallsManager mCallsMan;
        [Import] public ICallsManager CallsMan { get { return mCallsMan; } set { mCallsMan = value; } }

        private WindowsModel mWindModel;
        [Import] public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        #endregion

        #region IViewConnectVideoShort

        /// <summary>
        /// Returns ePanelSelector no matter what state the object is in.
        /// </summary>
        public EnumVidInterfaceType InterfaceType { get { return EnumVidInterfaceType.ePanelSelector; } }

        /// <summary>
        /// The local camera preview window, without a call: the calls manager's clients (profile
        /// and record views) lay it out as the only window of their panel.
        /// </summary>
        public void LocalCameraConnectVideo(IntPtr prevHandle)
        {
            // The same handle goes in both fields. For handle h this gives prevPtr = h and vidList
            // = [h], a list with one entry.
            ConnectVideoData cvd = new ConnectVideoData();
            cvd.prevPtr = prevHandle;
            cvd.vidList = new List<IntPtr>() { prevHandle };
            // Invoke is synchronous, so the preview is already added when this method returns.
            mWindModel.Application.Dispatcher.Invoke(new Action(() => mCallsMan.videoAdd(cvd)));
        }

        public void ConnectVideo(ConnectVideoData cvd)
        {
            mWindModel.Application.Dispatcher.Invoke(new Action(() => mCallsMan.videoAdd(cvd)));
        }

        public void DisconnectVideo(DisconnectVideoData dcvd)
        {
            mWindModel.Application.Dispatcher.Invoke(new Action(() => mCallsMan.videoRemove(dcvd)));
        }

        #endregion        
    }
}
