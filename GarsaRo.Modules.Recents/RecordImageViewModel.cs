/*
 * View model for a snapshot panel. It puts a PanelVideoConf inside a WinForms panel to show the
 * video preview. Record copies the screen pixels under that panel into a JPEG in the app's
 * recording folder and shows the image in place of the video. Send and Cancel stop the preview and
 * hide the panel, and Send also hands the file to the chat manager for Address. RegisterManagers
 * starts the preview and joins the calls manager, whose video callbacks add and remove previews in
 * the hosted panel. PnlVideo must be set before ResizeVideo, Record or any video callback, since
 * they all use pnlOV or pnlVideo.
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
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;


namespace GarsaRo.Modules.Recents
{
    [Export]
    public class RecordImageViewModel : NotificationObject, ICallsClient
    {
        /// <summary>
        /// Null until PnlVideo is set.
        /// </summary>
        PanelVideoConf pnlOV;

        Panel pnlVideo;
        public Panel PnlVideo
        {
            // Each set adds a new PanelVideoConf to the given panel, and pnlOV then refers only to
            // the newest one.
            set
            {
                pnlVideo = value;
                pnlOV = new PanelVideoConf();
                pnlVideo.Controls.Add(pnlOV);
                // Filling the host makes the preview cover exactly the area TakePicture captures.
                pnlOV.Dock = DockStyle.Fill;
            }
            get
            {
                return pnlVideo;
            }

        }
        public void ResizeVideo()
        {
            pnlOV.resizeVid();
        }

        private ApplicationData mAppData;

        [Import]
        public ApplicationData AppData
        {
            get { return mAppData; }
            set
            {
                mAppData = value;
            }
        }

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

        private bool mVideoVis = true;

        public bool VideoVis
        {
            get { return mVideoVis; }
            set
            {
                mVideoVis = value;
                RaisePropertyChanged(() => this.VideoVis);
            }

        }

        private System.Windows.Media.ImageSource mPicture = null;
        public System.Windows.Media.ImageSource Picture
        {
            get { return mPicture; }
            set
            {
                mPicture = value;
                RaisePropertyChanged(() => this.Picture);
            }
        }

        string mAddress = null;

        public string Address
        {
            get { return mAddress; }
            set
            {
                mAddress = value;
            }
        }

        private string fileName = "";

        private void TakePicture()
        {
            // The name is six hex digits taken from index 3 of the GUID's 32-digit "N" form plus
            // ".jpg". For example, digits "0123456789..." give "345678.jpg".
            string newFilePath = Path.Combine(mAppData.AppPathRec, "" + Guid.NewGuid().ToString("N").Substring(3, 6) + ".jpg");

            // CopyFromScreen reads screen pixels, so the client area is converted to screen
            // coordinates. Whatever is drawn over the panel at that moment is captured too.
            Rectangle bounds = pnlVideo.RectangleToScreen(pnlVideo.ClientRectangle);

            // A panel with zero width or height makes the Bitmap constructor throw before anything
            // is saved.
            Bitmap bmp = new Bitmap(bounds.Width, bounds.Height);
            Graphics g = Graphics.FromImage(bmp);
            g.CopyFromScreen(bounds.Location, new System.Drawing.Point(0, 0), bounds.Size);
            g.Flush();

            // The picture is shown before saving. If the save fails, ClearState below sets it back
            // to null.
            Picture = GarsaRo.Infrastructure.WpfBitmapConverter.ToWpfBitmap(bmp);
            // Any save error is swallowed and only clears fileName, which sends the else branch
            // back to the live video.
            try
            {
                bmp.Save(newFilePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                fileName = newFilePath;
            }
            catch
            {
                fileName = "";
            }

            if (!String.IsNullOrEmpty(fileName))
            {
                // On success the snapshot replaces the video, and only Restart and Send remain.
                VideoVis = false;
                StartVis = false;
                RestartVis = true;
                SendVis = true;
            }
            else
            {
                ClearState();
            }
        }

        public ICommand RecordClickCommand { get; private set; }
        private void RecordClickExecute(object obj)
        {
            TakePicture();
        }

        public ICommand RestartClickCommand { get; private set; }
        private void RestartClickExecute(object obj)
        {
            // ClearState leaves fileName as it is, but Send stays hidden until the next successful
            // capture replaces it.
            ClearState();
        }

        public ICommand CancelClickCommand { get; private set; }
        private void CancelClickExecute(object obj)
        {
            ClearState();
            // Stops the preview that RegisterManagers started.
            mRennoZa.StopVideoPreview();
            mWindModel.MainCollapseWindow.HideRightSmallShadow();
        }

        public ICommand SendClickCommand { get; private set; }
        private void SendClickExecute(object obj)
        {
            // ClearState does not touch fileName, so sendFile still receives the captured path.
            ClearState();
            mRennoZa.StopVideoPreview();
            mChatMan.sendFile(Address, fileName, null);
            mWindModel.MainCollapseWindow.HideRightSmallShadow();
        }

        public RecordImageViewModel()
        {
            RecordClickCommand = new DelegateCommand<object>(RecordClickExecute);
            RestartClickCommand = new DelegateCommand<object>(RestartClickExecute);
            SendClickCommand = new DelegateCommand<object>(SendClickExecute);
            CancelClickCommand = new DelegateCommand<object>(CancelClickExecute);
        }

        /// <summary>
        /// Needs CallsMan and RennoZa imported. UnregisterManagers undoes both steps.
        /// </summary>
        public void RegisterManagers()
        {
            mCallsMan.registerClient(this);
            mRennoZa.StartVideoPreview();
        }

        public void UnregisterManagers()
        {
            mCallsMan.unregisterClient(this);
            mRennoZa.StopVideoPreview();
        }

        /// <summary>
        /// Brings back the live video and Start, and hides the snapshot. fileName is not reset
        /// here.
        /// </summary>
        private void ClearState()
        {
            Picture = null;
            VideoVis = true;
            StartVis = true;
            RestartVis = false;
            SendVis = false;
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
            // Passes the preview pointer and video list from the event to the hosted panel, then
            // resizes so the new preview fits.
            ConnectVideoData cvd = newVid as ConnectVideoData;                
            pnlOV.addPrev("", cvd.prevPtr, cvd.vidList);
            pnlOV.resizeVid();
        }

        public void onVideoRemoved(object oldVid)
        {
            // Removes both the video and the preview for the event's call ID from the hosted
            // panel.
            DisconnectVideoData dvd = oldVid as DisconnectVideoData;
            pnlOV.removeVid(dvd.call_id, dvd.vidList);
            pnlOV.removePrev(dvd.call_id, dvd.vidList);

        }

        #endregion
    }
}
