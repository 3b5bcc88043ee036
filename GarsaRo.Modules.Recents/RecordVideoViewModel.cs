/*
 * Drives a record-and-send video message panel. Commands toggle which of the Start, Stop, Restart,
 * Play and Send buttons are visible, while PelneDex calls such as StartNoCallVideoRecording start,
 * stop and preview the video. RegisterManagers starts the preview. Record registers this model as
 * a PelneDex client and starts a recording whose callback delivers the file name. Stop ends the
 * recording and offers Restart or Send. Send hands the file to the chat manager for Address, and
 * Cancel stops what is running when a file exists; both clear the file name and hide the right
 * small shadow window. onVideoAdded, onVideoRemoved and ResizeVideo work on the overlay created by
 * PnlVideo, so PnlVideo must be set before they are used.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

using RennoZa.CommApp.Video;
using System.Windows.Forms;
using System.Windows.Input;
using System.ComponentModel.Composition.Hosting;
using RennoZa.App.DataTypes;


using GarsaRo.Infrastructure;
using RennoZa.Common.Contacts;

namespace GarsaRo.Modules.Recents
{
    [Export]
    public class RecordVideoViewModel : NotificationObject, ICallsClient, PelneDexModelClient
    {
        /// <summary>
        /// WinForms host panel supplied from outside, and the video overlay created inside it;
        /// pnlOV stays null until PnlVideo is set.
        /// </summary>
        Panel pnlVideo;
        PanelVideoConf pnlOV;

        public Panel PnlVideo
        {
            get { return pnlVideo; }
            // Each assignment creates a new PanelVideoConf, adds it to the given panel and docks
            // it to fill, so the overlay follows the panel's size.
            set
            {
                pnlVideo = value;
                pnlOV = new PanelVideoConf();
                pnlVideo.Controls.Add(pnlOV);
                pnlOV.Dock = DockStyle.Fill;
            }
        }

      
        /// <summary>
        /// Asks the overlay to lay its video out again; needs PnlVideo set first, because pnlOV is
        /// created there.
        /// </summary>
        public void ResizeVideo()
        {
            pnlOV.resizeVid();
           

        }

        ICallsManager mCallsMan;
        WindowsModel mWindModel;
        PelneDex mRennoZa;
        /// managers
        [Import]
        public ICallsManager CallsMan
        {
            get { return mCallsMan; }
            set { mCallsMan = value; }
        }
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }
        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        IChatManager mChatMan;
        [Import]
        public IChatManager ChatMan
        {
            get { return mChatMan; }
            set { mChatMan = value; }
        }

        /// <summary>
        /// Button visibility flags bound by the view; only Start is visible at first, the state
        /// that Restart also returns to.
        /// </summary>
        bool mStartVis = true;
        public bool StartVis
        {
            get
            {
                return mStartVis;
            }
            set
            {
                mStartVis = value;
                RaisePropertyChanged(() => StartVis);
            }
        }

        bool mRestartVis;
        public bool RestartVis
        {
            get
            {
                return mRestartVis;
            }
            set
            {
                mRestartVis = value;
                RaisePropertyChanged(() => RestartVis);
            }
        }

        bool mPlayVis;
        public bool PlayVis
        {
            get
            {
                return mPlayVis;
            }
            set
            {
                mPlayVis = value;
                RaisePropertyChanged(() => PlayVis);
            }
        }

        bool mSendVis;
        public bool SendVis
        {
            get
            {
                return mSendVis;
            }
            set
            {
                mSendVis = value;
                RaisePropertyChanged(() => SendVis);
            }
        }

        bool mStopVis;
        public bool StopVis
        {
            get
            {
                return mStopVis;
            }
            set
            {
                mStopVis = value;
                RaisePropertyChanged(() => StopVis);
            }
        }

        /// <summary>
        /// Destination passed to sendFile; unlike the visibility flags, changing it raises no
        /// property notification.
        /// </summary>
        string mAddress;
        public string Address
        {
            get
            {
                return mAddress;
            }
            set
            {
                mAddress = value;
            }
        }

        /// <summary>
        /// Path of the current recording as reported by the record callback; empty means nothing
        /// has been recorded, which is what Cancel tests before calling PelneDex.
        /// </summary>
        string fileName = "";

        
        /// <summary>
        /// Each button command is wired to its handler with no CanExecute check, so the visibility
        /// flags alone govern which actions the view offers.
        /// </summary>
        public RecordVideoViewModel()
        {
            RecordClickCommand = new DelegateCommand<object>(RecordClickExecute);
            RestartClickCommand = new DelegateCommand<object>(RestartClickExecute);
            PlayClickCommand = new DelegateCommand<object>(PlayClickExecute);
            StopClickCommand = new DelegateCommand<object>(StopClickExecute);
            SendClickCommand = new DelegateCommand<object>(SendClickExecute);
            CancelClickCommand = new DelegateCommand<object>(CancelClickExecute);
        }

        
        
       
        public ICommand RecordClickCommand { get; private set; }

        /// <summary>
        /// Registers with PelneDex as a client, then starts recording and passes a callback that
        /// receives the resulting file name.
        /// </summary>
        private void RecordClickExecute(object obj)
        {
            mRennoZa.addSipClient(this);
            mRennoZa.StartNoCallVideoRecording(this, new Action<object>((newFileName) =>
            {
                // Example: a callback with "" restores Start and hides Stop, while a name such as
                // a file path leaves Stop as the only visible button. Play, Send and Restart are
                // hidden in either case.
                fileName = (string)newFileName;
                if (!String.IsNullOrEmpty(fileName))
                {
                    StartVis = false;
                    StopVis = true;
                }
                else
                {
                    StartVis = true;
                    StopVis = false;
                }
                PlayVis = false;
                SendVis = false;
                RestartVis = false;
            }
            ));
            
        }


        public ICommand RestartClickCommand { get; private set; }
        /// <summary>
        /// Discards the stored file name and returns every button to the initial state without any
        /// PelneDex call.
        /// </summary>
        private void RestartClickExecute(object obj)
        {
            fileName = "";
            StartVis = true;
            StopVis = false;
            RestartVis = false;
            SendVis = false;
            PlayVis = false;
        }

        public ICommand PlayClickCommand { get; private set; }

        /// <summary>
        /// Only changes visibility, leaving Stop as the single visible button; no playback call is
        /// made here.
        /// </summary>
        private void PlayClickExecute(object obj)
        {    
            PlayVis = false;
            StopVis = true;
            SendVis = false;
            StartVis = false;
            RestartVis = false;
        }

        public ICommand StopClickCommand { get; private set; }
        /// <summary>
        /// Ends the recording and removes the client registration made by Record, then offers
        /// Restart and Send; PlayVis is left unchanged.
        /// </summary>
        private void StopClickExecute(object obj)
        {
            mRennoZa.StopNoCallRecording();
            mRennoZa.removeSipClient(this);
            StartVis = false;
            RestartVis = true;
            StopVis = false;
            SendVis = true;

           
        }

        public ICommand CancelClickCommand { get; private set; }
        /// <summary>
        /// With a file name, the recording is stopped only if Stop is still shown, and then the
        /// preview is stopped and the client removed; without a file name no PelneDex call is made.
        /// </summary>
        private void CancelClickExecute(object obj)
        {
            if(!String.IsNullOrEmpty(fileName))
            {
                if (StopVis)
                    mRennoZa.StopNoCallRecording();
                mRennoZa.StopVideoPreview();
                mRennoZa.removeSipClient(this);
            }
            fileName = "";
            // Cancel and Send both end by hiding the right small shadow window of the main
            // collapse window.
            mWindModel.MainCollapseWindow.HideRightSmallShadow();
        }

        public ICommand SendClickCommand { get; private set; }

        private void SendClickExecute(object obj)
        {

            // The preview is stopped before the file is handed to the chat manager for Address;
            // the third sendFile argument is null.
            mRennoZa.StopVideoPreview();
            mChatMan.sendFile(Address, fileName, null);
            fileName = "";
            mWindModel.MainCollapseWindow.HideRightSmallShadow();
        }

        
        /// <summary>
        /// Registers with the calls manager as an ICallsClient; UnregisterManagers undoes both this
        /// step and the preview.
        /// </summary>
        public void RegisterManagers()
        {

            mCallsMan.registerClient(this);
            // Preview starts on every navigation to the view. UnregisterManagers, Send and Cancel
            // stop it.
            mRennoZa.StartVideoPreview();
        }
        public void UnregisterManagers()
        {

            mCallsMan.unregisterClient(this);
            mRennoZa.StopVideoPreview();
        }

        public void ClearState()
        {
            // A recording still running (Stop shown) is stopped as the Stop button does. PlayVis
            // is not reset here.
            if (StopVis)
                StopClickExecute(null);
            StartVis = true;
            RestartVis = false;
            SendVis = false;
            StopVis = false;
        }


        /// <summary>
        /// Call events are ignored, and ownsCall returns false for every call ID, so this model
        /// claims no call.
        /// </summary>
        public void onCallUpdate(object cnt)
        {

        }
        public void onCallAdded(object cnt)
        {

        }
        public void onCallRemoved(object cnt)
        {

        }
        public bool ownsCall(string callID)
        {
            return false;
        }

        /// <summary>
        /// Expects a ConnectVideoData; adds its preview pointer and video list to the overlay under
        /// an empty identifier, then lays the overlay out again.
        /// </summary>
        public void onVideoAdded(object newVid)
        {
            ConnectVideoData theVid = newVid as ConnectVideoData;
            pnlOV.addPrev("", theVid.prevPtr, theVid.vidList);
            pnlOV.resizeVid();
        }
        /// <summary>
        /// Expects a DisconnectVideoData; removes both the video and the preview for its call_id
        /// from the overlay.
        /// </summary>
        public void onVideoRemoved(object oldVid)
        {
            DisconnectVideoData theVid = oldVid as DisconnectVideoData;
            pnlOV.removeVid(theVid.call_id, theVid.vidList);
            pnlOV.removePrev(theVid.call_id, theVid.vidList);
        }


    }

        
}
