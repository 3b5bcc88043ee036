/*
 * View model for a small audio-recording panel whose buttons follow the Start, Stop, Restart, Play
 * and Send flags. Record adds this object as a client of the imported mRennoZa object and starts a
 * recording outside any call. The file name passed to the callback then decides whether Stop is
 * shown. Stop ends the recording and removes the client, which shows Send and Restart. Send hands
 * the file to the chat manager for Address, and both Send and Cancel hide the panel through the
 * windows model. fileName links these steps. RegisterManagers and UnregisterManagers attach and
 * detach it from the calls manager, whose call and video callbacks here take no action.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;
using RennoZa.CommApp.Video;
using System.Windows.Forms;
using RennoZa.App.DataTypes;
using Microsoft.Practices.Prism.MefExtensions.Regions;
using System.Drawing.Imaging;


namespace GarsaRo.Modules.Recents
{
    [Export]
    public class RecordAudioViewModel : NotificationObject, ICallsClient, PelneDexModelClient
    {

        private ICallsManager mCallsMan;

        [Import]
        public ICallsManager CallsMan
        {
            get { return mCallsMan; }
            set
            {
                mCallsMan = value;
            }
        }

        private WindowsModel mWindModel;

        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set
            {
                mWindModel = value;
            }
        }

        private PelneDex mRennoZa;

        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set
            {
                mRennoZa = value;
            }
        }

        private IChatManager mChatMan;

        [Import]
        public IChatManager ChatMan
        {
            get { return mChatMan; }
            set
            {
                mChatMan = value;
            }
        }

        /// <summary>
        /// Only Start is visible at first, which is the state ClearState and Restart return to.
        /// </summary>
        private bool mStartVis = true;
        public bool StartVis
        {
            get { return mStartVis; }
            set
            {
                mStartVis = value;
                RaisePropertyChanged(() => this.StartVis);
            }

        }

        private bool mRestartVis = false;
        public bool RestartVis
        {
            get { return mRestartVis; }
            set
            {
                mRestartVis = value;
                RaisePropertyChanged(() => this.RestartVis);
            }

        }

        private bool mPlayVis = false;
        public bool PlayVis
        {
            get { return mPlayVis; }
            set
            {
                mPlayVis = value;
                RaisePropertyChanged(() => this.PlayVis);
            }

        }

        private bool mStopVis = false;
        public bool StopVis
        {
            get { return mStopVis; }
            set
            {
                mStopVis = value;
                RaisePropertyChanged(() => this.StopVis);
            }

        }

        private bool mSendVis = false;
        public bool SendVis
        {
            get { return mSendVis; }
            set
            {
                mSendVis = value;
                RaisePropertyChanged(() => this.SendVis);
            }

        }

        /// <summary>
        /// The setter raises no change notification, so Address serves only as the chat target read
        /// by Send and must be set before Send runs.
        /// </summary>
        string mAddress = null;

        public string Address
        {
            get { return mAddress; }
            set
            {
                mAddress = value;
            }
        }

        public ICommand RecordClickCommand { get; private set; }
        private void RecordClickExecute(object obj)
        {
            // This add is paired with the removeSipClient calls in Stop and Cancel.
            mRennoZa.addSipClient(this);
            // The callback gets the new name as an object and casts it to string. A null or empty
            // name shows Start alone, and any other name shows Stop alone.
            mRennoZa.StartNoCallAudioRecording(this, newFileName =>
            {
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
            });
        }

        public ICommand RestartClickCommand { get; private set; }
        private void RestartClickExecute(object obj)
        {
            // Restart makes no recorder call. It forgets the previous file name, so Send cannot
            // pick it up, and shows Start again.
            fileName = "";
            StartVis = true;
            StopVis = false;
            RestartVis = false;
            SendVis = false;
            PlayVis = false;
        }

        public ICommand PlayClickCommand { get; private set; }
        private void PlayClickExecute(object obj)
        {
            // Play changes only the flags and shows Stop alone. A following Stop click then runs
            // the same recorder calls as after Record.
            PlayVis = false;
            StopVis = true;
            SendVis = false;
            StartVis = false;
            RestartVis = false;

        }

        public ICommand StopClickCommand { get; private set; }
        private void StopClickExecute(object obj)
        {
            // fileName is kept so Send can use it. PlayVis is not touched, so it keeps its last
            // value, which is false after Record.
            mRennoZa.StopNoCallRecording();
            mRennoZa.removeSipClient(this);
            StartVis = false;
            RestartVis = true;
            StopVis = false;
            SendVis = true;
        }

        public ICommand CancelClickCommand { get; private set; }
        private void CancelClickExecute(object obj)
        {
            // A non-empty fileName means the record callback accepted a file, so the recorder is
            // stopped and the client removed before the name is cleared.
            if (!String.IsNullOrEmpty(fileName))
            {
                mRennoZa.StopNoCallRecording();
                mRennoZa.removeSipClient(this);
            }
            fileName = "";
            mWindModel.MainCollapseWindow.HideRightSmallShadow();

        }

        public ICommand SendClickCommand { get; private set; }
        private void SendClickExecute(object obj)
        {

            // The file is sent as fileName stands. Clearing it afterwards makes a later Cancel
            // skip the recorder calls.
            mChatMan.sendFile(Address, fileName, null);
            fileName = "";
            mWindModel.MainCollapseWindow.HideRightSmallShadow();
        }

        public RecordAudioViewModel()
        {
            RecordClickCommand = new DelegateCommand<object>(RecordClickExecute);
            RestartClickCommand = new DelegateCommand<object>(RestartClickExecute);
            PlayClickCommand = new DelegateCommand<object>(PlayClickExecute);
            StopClickCommand = new DelegateCommand<object>(StopClickExecute);
            SendClickCommand = new DelegateCommand<object>(SendClickExecute);
            CancelClickCommand = new DelegateCommand<object>(CancelClickExecute);
        }

        /// <summary>
        /// Must run after CallsMan is imported, and should be balanced by UnregisterManagers.
        /// </summary>
        public void RegisterManagers()
        {
            mCallsMan.registerClient(this);
        }

        public void UnregisterManagers()
        {
            mCallsMan.unregisterClient(this);
        }

        /// <summary>
        /// "" means no recording file. The Record callback sets it, and Restart, Cancel and Send
        /// clear it.
        /// </summary>
        private string fileName = "";

        /// <summary>
        /// Stops a recording still running (Stop shown) as the Stop button does, then resets the
        /// buttons to the start state; PlayVis and fileName are left unchanged.
        /// </summary>
        public void ClearState()
        {
            // StopVis is also true after Play, so ClearState then runs the Stop path too.
            if (StopVis)
                StopClickExecute(null);
            StartVis = true;
            RestartVis = false;
            SendVis = false;
            StopVis = false;
        }

        #region ICallsClient Members

        public void onCallUpdate(object cnt)
        {
        }

        public void onCallAdded(object cnt)
        {
        }

        public void onCallRemoved(object cnt)
        {
        }

        /// <summary>
        /// Returning false means this client claims no call ID.
        /// </summary>
        public bool ownsCall(string callID)
        {
            return false;
        }

        #endregion

        #region ICallsClient Members

        public void onVideoAdded(object newVid)
        {
           
        }

        public void onVideoRemoved(object oldVid)
        {
            
        }

        #endregion

    }
}
