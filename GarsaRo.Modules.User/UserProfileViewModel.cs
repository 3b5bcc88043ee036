/*
 * Backs the user profile screen. It shows profile data pushed by the user manager and lets the
 * user change the avatar from a file, from a camera snapshot or by removing it. It also lets the
 * user edit the status line, open the edit-profile and password views, and open the top-up or
 * invite links. Requests go out through IUserManager with this object as the client, and answers
 * come back through the IUserClient callbacks, which marshal onto the main window's dispatcher
 * before writing UserData. Camera mode registers with ICallsManager so the preview video reaches a
 * PanelVideoConf hosted in PnlVideo, and TakePicture copies that panel's screen area into a square
 * JPEG.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Drawing;
using System.Windows.Input;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Win32;

using GarsaRo.Infrastructure;
using RennoZa.Common;
using RennoZa.Common.DataTypes;
using RennoZa.CommApp.Video;
using APP = RennoZa.App;
using System.Windows.Forms;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// One shared MEF instance. The importing constructor only stores its arguments and creates the
    /// commands. The managers and models behind the [Import] members are assigned by MEF after
    /// construction, so the constructor cannot use them.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserProfileViewModel : NotificationObject, IUserClient, ICallsClient
    {
        private IUserManager mUserMan;
        private ApplicationData mAppData;
        [Import]
        UserProfileDataModel mUserData;
        private bool mUserCommentSendVis = false;
        private CompositionContainer mContainer;
        private WindowsModel mWindModel;
        private PelneDex mRennoZa;
        private ApplicationData mApplicationData;
        private IRegionManager mRegMan;
        private ICallsManager mCallsMan;
        private ICountriesManager mCountMan;
        private bool mIsCameraMode = false;
        private bool mAvaRetakeEnabled = false;
        private bool mAvaCaptureEnabled = false;
        private bool mAvaDoneEnabled = false;
        /// <summary>
        /// Kept in a field because openFile_FileOk reads FileName from it; it is reset to null
        /// after a confirmed choice.
        /// </summary>
        private Microsoft.Win32.OpenFileDialog openFileDialog;
        private bool mIsStatusEditing = false;
        private string mEditCommentLine;
        private PanelVideoConf pnlOV = null;
        private System.Windows.Forms.Panel pnlVideo;
        
        private BitmapSource mNewAvatar;
        private bool mNewAvatarVis = false;
        private bool mVidPrevVis = false;
        /// <summary>
        /// Holds the picked or captured avatar path until it is sent with setUserAvatar. Remove
        /// sends it empty, and Retake clears it before a new capture.
        /// </summary>
        private string mNewAvatarPath = "";
        private string mUserCommentLine = "";
        private ObservableCollection<CountryData> mCountries = new ObservableCollection<CountryData>();
        /// <summary>
        /// One row of the country list, holding a display name, a flag image and an ISO code. Each
        /// setter raises its own change notification, so bound items refresh one property at a
        /// time.
        /// </summary>
        public class CountryData : NotificationObject
        {
            private string mName;
            private ImageSource mFlag;
            private string mIso;
            public string Name { get { return mName; } set { mName = value; RaisePropertyChanged(() => this.Name); } }
            public ImageSource Flag { get { return mFlag; } set { mFlag = value; RaisePropertyChanged(() => this.Flag); } }
            public string Iso { get { return mIso; } set { mIso = value; RaisePropertyChanged(() => this.Iso); } }
        }

        [ImportingConstructor]
        public UserProfileViewModel(IRegionManager regionManager, CompositionContainer container, IContactsManager contMan, IPresenceManager presMan, PelneDex rennoZa)
        {
            mRegMan = regionManager;
            mRennoZa = rennoZa;
            mContainer = container;
            ClickAvatarFileCommand = new DelegateCommand<object>(ClickAvatarFileExecute);
            ClickAvatarCameraCommand = new DelegateCommand<object>(ClickAvatarCameraExecute);
            ClickAvatarRemoveCommand = new DelegateCommand<object>(ClickAvatarRemoveExecute);
            ClickEditProfileCommand = new DelegateCommand<object>(ClickEditProfileExecute);
            ClickEditPasswordCommand = new DelegateCommand<object>(ClickEditPasswordExecute);
            ClickAvatarRetakeCommand = new DelegateCommand<object>(ClickAvatarRetakeExecute);
            ClickAvatarCaptureCommand = new DelegateCommand<object>(ClickAvatarCaptureExecute);
            ClickAvatarCancelCommand = new DelegateCommand<object>(ClickAvatarCancelExecute);
            ClickAvatarDoneCommand = new DelegateCommand<object>(ClickAvatarDoneExecute);
            ClickCommentEditCommand = new DelegateCommand<object>(ClickCommentEditExecute);
            ClickCommentAcceptCommand = new DelegateCommand<object>(ClickCommentAcceptExecute);
            ClickCommentCancelCommand = new DelegateCommand<object>(ClickCommentCancelExecute);
            ClickTopUpCommand = new DelegateCommand<object>(ClickTopUpExecute);
            ClickInviteCommand = new DelegateCommand<object>(ClickInviteExecute);
        }

        /// <summary>
        /// Importing this manager also registers the object as a user client and asks for the
        /// UserDef. That answer arrives in onUserDefUpdate and supplies the user name that
        /// ClickTopUpExecute appends to the top-up link.
        /// </summary>
        [Import]
        public IUserManager UserMan { get { return mUserMan; } set { mUserMan = value; mUserMan.registerUserClient(this); mUserMan.RequestUserDef(this); } }
        [Import]
        public ApplicationData AppData { get { return mAppData; } set { mAppData = value; } }
        public UserProfileDataModel UserData { get { return mUserData; } set { mUserData = value; } }
        [Import]
        public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }
        [Import]
        public ApplicationData ApplicationData { get { return mApplicationData; } set { mApplicationData = value; } }
        public IRegionManager RegMan { get { return mRegMan; } set { mRegMan = value; } }
        [Import]
        public ICallsManager CallsMan { get { return mCallsMan; } set { mCallsMan = value; } }
        [Import]
        public ICountriesManager CountMan 
        { 
            get
            {
                return mCountMan;
            }
            // Fills Countries from the manager. Each ISO code returned by getIsos becomes one
            // CountryData carrying that code's name and flag, appended in the manager's order to
            // whatever the collection already holds.
            set
            {
                mCountMan = value;
                List<string> isos = mCountMan.getIsos();
                foreach (string iso in isos)
                {
                    ImageSource flag = mCountMan.getFlagIso(iso);
                    string name = mCountMan.getNameIso(iso);
                    CountryData country = new CountryData();
                    country.Name = name;
                    country.Flag = flag;
                    country.Iso = iso;
                    Countries.Add(country);
                }
            }
        }
        public ObservableCollection<CountryData> Countries { get { return mCountries; } set { mCountries = value; } }
        
        /// <summary>
        /// Every assignment, even of an unchanged value, raises the notification and then runs
        /// ShowCameraPreview for true or HideCameraPreview for false.
        /// </summary>
        public Boolean IsCameraMode 
        {
            get
            {
                return mIsCameraMode;
            }
            set
            {
                mIsCameraMode = value;
                RaisePropertyChanged(() => IsCameraMode);
                if (mIsCameraMode)
                {
                    ShowCameraPreview();
                }
                else
                {
                    HideCameraPreview();
                }
            }
        }
        public bool AvaRetakeEnabled 
        {
            get
            {
                return mAvaRetakeEnabled;
            }
            set
            {
                mAvaRetakeEnabled = value;
                RaisePropertyChanged(() => AvaRetakeEnabled);
            }
        }
        public bool AvaCaptureEnabled
        {
            get
            {
                return mAvaCaptureEnabled;
            }
            set
            {
                mAvaCaptureEnabled = value;
                RaisePropertyChanged(() => AvaCaptureEnabled);
            }
        }
        public bool AvaDoneEnabled
        {
            get
            {
                return mAvaDoneEnabled;
            }
            set
            {
                mAvaDoneEnabled = value;
                RaisePropertyChanged(() => AvaDoneEnabled);
            }
        }

        /// <summary>
        /// Registering with the calls manager comes before starting the preview, so the preview's
        /// onVideoAdded callback can reach this object. The flags then put the camera dialog into
        /// its first state: only Capture is enabled, and no captured still is held.
        /// </summary>
        private void ShowCameraPreview()
        {
            mCallsMan.registerClient(this);
            mRennoZa.StartVideoPreview();
            AvaRetakeEnabled = false;
            AvaCaptureEnabled = true;
            AvaDoneEnabled = false;
            // Clearing NewAvatarVis also sets VidPrevVis to true, so the live preview is what
            // shows.
            NewAvatarVis = false;
            NewAvatar = null;
        }
        /// <summary>
        /// Stops the preview first and then stops receiving call callbacks, the reverse of
        /// ShowCameraPreview.
        /// </summary>
        private void HideCameraPreview()
        {
            mRennoZa.StopVideoPreview();
            mCallsMan.unregisterClient(this);
        }

        public ICommand ClickAvatarFileCommand { get; private set; }
        /// <summary>
        /// A new dialog is created on each click, with a FileOk handler attached. FileOk fires only
        /// when the user confirms a file, so cancelling the dialog leaves the avatar and
        /// mNewAvatarPath untouched.
        /// </summary>
        private void ClickAvatarFileExecute(object obj)
        {
            System.Console.WriteLine("UserProfileViewModel ClickAvatarFileExecute");
            openFileDialog = new Microsoft.Win32.OpenFileDialog();
            String s = "";
            s += "Image files|*.gif;*.jpeg;*.jpg;*.png";
            openFileDialog.Filter = s;
            openFileDialog.DefaultExt = ".png";
            openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(openFile_FileOk);
            openFileDialog.ShowDialog();
        }
        /// <summary>
        /// Sends the chosen path at once with setUserAvatar, with no preview-and-Done step as in
        /// camera mode. An empty file name sends nothing.
        /// </summary>
        private void openFile_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            String s = openFileDialog.FileName;
            System.Console.WriteLine("selected file:" + s);
            if (!String.IsNullOrEmpty(s))
            {
                mNewAvatarPath = s;
                mUserMan.setUserAvatar(mNewAvatarPath);
            }
            openFileDialog = null;
        }

        public ICommand ClickAvatarCameraCommand { get; private set; }
        private void ClickAvatarCameraExecute(object obj)
        {
            IsCameraMode = true;
            System.Console.WriteLine("UserProfileViewModel ClickAvatarCameraExecute");
        }

        public ICommand ClickAvatarRemoveCommand { get; private set; }
        /// <summary>
        /// Clears the stored path and passes that empty string to setUserAvatar, which is how
        /// removal is requested here.
        /// </summary>
        private void ClickAvatarRemoveExecute(object obj)
        {
            System.Console.WriteLine("UserProfileViewModel ClickAvatarRemoveExecute");
            mNewAvatarPath = "";
            mUserMan.setUserAvatar(mNewAvatarPath);
        }

        public ICommand ClickAvatarRetakeCommand { get; private set; }
        /// <summary>
        /// Returns to the state that ShowCameraPreview sets up: Capture enabled, Retake and Done
        /// disabled, the still hidden, the live preview shown and the captured path forgotten. The
        /// JPEG already written by TakePicture stays on disk.
        /// </summary>
        private void ClickAvatarRetakeExecute(object obj)
        {
            AvaRetakeEnabled = false;
            AvaDoneEnabled = false;
            AvaCaptureEnabled = true;
            NewAvatarVis = false;
            NewAvatar = null;
            mNewAvatarPath = "";
            System.Console.WriteLine("UserProfileViewModel ClickAvatarRetakeExecute");
        }

        public ICommand ClickAvatarCaptureCommand { get; private set; }
        /// <summary>
        /// TakePicture returns an empty path when saving fails. In that case the dialog stays ready
        /// for another capture and the still is hidden, even though NewAvatar was already set. On
        /// success Capture is disabled, Done and Retake are enabled, and NewAvatarVis swaps the
        /// live preview for the still.
        /// </summary>
        private void ClickAvatarCaptureExecute(object obj)
        {
            mNewAvatarPath = TakePicture();
            if (!string.IsNullOrEmpty(mNewAvatarPath))
            {
                AvaCaptureEnabled = false;
                AvaDoneEnabled = true;
                AvaRetakeEnabled = true;
                NewAvatarVis = true;
            }
            else
            {
                AvaCaptureEnabled = true;
                AvaDoneEnabled = false;
                AvaRetakeEnabled = false;
                NewAvatarVis = false;
            }
        }

        public ICommand ClickAvatarCancelCommand { get; private set; }
        /// <summary>
        /// Leaves camera mode without sending anything. The IsCameraMode setter stops the preview,
        /// and mNewAvatarPath keeps whatever was captured.
        /// </summary>
        private void ClickAvatarCancelExecute(object obj)
        {
            IsCameraMode = false;
            System.Console.WriteLine("UserProfileViewModel ClickAvatarCancelExecute");
        }

        /// <summary>
        /// Every set also writes the negation to IsStatusEditingNot, keeping the two flags
        /// opposite. IsStatusEditingNot starts as true to match the false start value.
        /// </summary>
        public Boolean IsStatusEditing
        {
            get
            {
                return mIsStatusEditing;
            }
            set
            {
                mIsStatusEditing = value;
                RaisePropertyChanged(() => IsStatusEditing);
                IsStatusEditingNot = !mIsStatusEditing;
            }
        }
        private bool mIsStatusEditingNot = true;
        public Boolean IsStatusEditingNot
        {
            get
            {
                return mIsStatusEditingNot;
            }
            set
            {
                mIsStatusEditingNot = value;
                RaisePropertyChanged(() => IsStatusEditingNot);
            }
        }
        public String EditCommentLine
        {
            get
            {
                return mEditCommentLine;
            }
            set
            {
                mEditCommentLine = value;
                RaisePropertyChanged(() => EditCommentLine);
            }
        }
        public ICommand ClickCommentEditCommand { get; private set; }
        /// <summary>
        /// Copies the current status into EditCommentLine so that typing changes only the copy.
        /// UserData.CommentLine changes only on Accept. Cancel just leaves edit mode, and the next
        /// Edit overwrites the copy.
        /// </summary>
        private void ClickCommentEditExecute(object obj)
        {
            EditCommentLine = UserData.CommentLine;
            IsStatusEditing = true;
        }
        public ICommand ClickCommentAcceptCommand { get; private set; }
        /// <summary>
        /// Updates UserData before the manager call, so the screen shows the new status at once. A
        /// later onStatusUpdate overwrites it with whatever the user manager reports.
        /// </summary>
        private void ClickCommentAcceptExecute(object obj)
        {
            IsStatusEditing = false;
            UserData.CommentLine = EditCommentLine;
            mUserMan.setUserStatus(UserData.CommentLine, true);
        }
        public ICommand ClickCommentCancelCommand { get; private set; }
        private void ClickCommentCancelExecute(object obj)
        {
            IsStatusEditing = false;
        }



        public ICommand ClickAvatarDoneCommand { get; private set; }
        /// <summary>
        /// Sends the captured path and then leaves camera mode, which stops the preview.
        /// AvaDoneEnabled is true only after a capture that returned a path.
        /// </summary>
        private void ClickAvatarDoneExecute(object obj)
        {
            mUserMan.setUserAvatar(mNewAvatarPath);
            IsCameraMode = false;
            System.Console.WriteLine("UserProfileViewModel ClickAvatarDoneExecute");
        }

        public ICommand ClickEditProfileCommand { get; private set; }
        /// <summary>
        /// Asks Prism to show the view exported as UserProfileEditViewBasic in the RegionBaseView
        /// region. That view's OnNavigatedTo registers its own view model and requests its data.
        /// </summary>
        private void ClickEditProfileExecute(object obj)
        {
            mRegMan.RequestNavigate("RegionBaseView", new Uri("UserProfileEditViewBasic", UriKind.Relative));
        }
        public ICommand ClickEditPasswordCommand { get; private set; }
        /// <summary>
        /// Shows UserProfilePasswordViewBasic in the same region. Its OnNavigatedTo refills the
        /// password boxes from its view model before requesting data.
        /// </summary>
        private void ClickEditPasswordExecute(object obj)
        {
            mRegMan.RequestNavigate("RegionBaseView", new Uri("UserProfilePasswordViewBasic", UriKind.Relative));
        }

        public ICommand ClickTopUpCommand { get; private set; }
        /// <summary>
        /// Opens the top-up link through the shell's default handler, with the user name from
        /// mCurrentUser as the l query parameter. For example, base link B and user name bob give
        /// B?l=bob. When LINK_TOPUP is empty, the command does nothing.
        /// </summary>
        void ClickTopUpExecute(object obj)
        {
            if (String.IsNullOrEmpty(ConfigurationData.LINK_TOPUP) == false)
            {
                String s = ConfigurationData.LINK_TOPUP + "?l=" + mCurrentUser.UserName;
                System.Diagnostics.Process.Start(s);
            }
        }

        public ICommand ClickInviteCommand { get; private set; }
        /// <summary>
        /// A configured invite link is opened directly. Otherwise a mailto link is built with
        /// AppName as the subject and the StringInvite resource as the body, after its
        /// $LINK_APPLICATION and $APPLICATION_NAME_SHORT placeholders are replaced with
        /// configuration values.
        /// </summary>
        private void ClickInviteExecute(object obj)
        {
            String s;
            if (String.IsNullOrEmpty(ConfigurationData.LINK_INVITE) == false)
            {
                s = ConfigurationData.LINK_INVITE;
                System.Diagnostics.Process.Start(s);
            }
            else
            {
                String text = (String)mWindModel.Application.TryFindResource("StringInvite");
                text = text.Replace("$LINK_APPLICATION", ConfigurationData.LINK_APPLICATION).Replace("$APPLICATION_NAME_SHORT", ConfigurationData.APPLICATION_NAME_SHORT);
                s = "mailto:?subject=" + mAppData.AppName + "&body=" + text;
                System.Diagnostics.Process.Start(s);
            }
        }

        /// <summary>
        /// RegisterToManagers re-registers only the user client. UnregisterFromManagers also leaves
        /// the calls manager, which camera mode joins in ShowCameraPreview.
        /// </summary>
        public void RegisterToManagers()
        {
            mUserMan.registerUserClient(this);
        }
        public void UnregisterFromManagers()
        {
            mUserMan.unregisterUserClient(this);
            mCallsMan.unregisterClient(this);
        }

        /// <summary>
        /// Each request names this object as the client; the answers arrive through onAvatarUpdate,
        /// onUserProfileUpdate and onStatusUpdate.
        /// </summary>
        public void RequestData()
        {
            mUserMan.RequestUserAvatar(this);
            mUserMan.RequestUserProfile(this);
            mUserMan.RequestUserStatus(this);
        }
        /// <summary>
        /// Copies the personal-data record into UserData; it runs on the main window's dispatcher
        /// through onUserProfileUpdate. A non-empty country code fills the dialing code, name and
        /// flag from the countries manager, and an empty one clears them.
        /// </summary>
        public void UserProfileUpdate(CTpresonalData hdi)
        {
            UserData.FirstName = hdi.fn;
            UserData.LastName = hdi.ln;
            UserData.Email = hdi.em;
            UserData.CountryIso = hdi.co;
            if (!string.IsNullOrEmpty(hdi.co))
            {
                UserData.CountryCode = mCountMan.getCCIso(hdi.co); 
                UserData.CountryName = mCountMan.getNameIso(hdi.co);
                UserData.Flag = mCountMan.getFlagIso(hdi.co);
            }
            else 
            {
                UserData.CountryCode = "";
                UserData.CountryName = "";
                UserData.Flag = null;
            }
            UserData.City = hdi.ci;

            // An empty birthday, or the literal text NULL, becomes DateTime.MinValue. Any other
            // text is parsed by Convert.ToDateTime with the current culture, which throws
            // FormatException if the text cannot be read.
            if (String.IsNullOrEmpty(hdi.bd) || hdi.bd.CompareTo("NULL") == 0)
            {
                UserData.Birthday = DateTime.MinValue;
            }
            else
            { 
                UserData.Birthday = Convert.ToDateTime(hdi.bd);
            }
            // Gender becomes an index: m gives 1, f gives 2, and anything else, empty included,
            // gives 0. The if/else chain below sets the final value whatever this first check did.
            if (String.IsNullOrEmpty(hdi.sx))
            {
                UserData.GenderIndex = 0;
            }
            if (hdi.sx == "f")
            {
                UserData.GenderIndex = 2;
            }
            else if (hdi.sx == "m")
            {
                UserData.GenderIndex = 1;
            }
            else
            {
                UserData.GenderIndex = 0;
            }
        }
        private void AvatarUpdate(BitmapSource avatar)
        {
            UserData.Avatar = avatar;
        }
        private void StatusUpdate(String status)
        {
            UserData.CommentLine = status;
        }

        /// <summary>
        /// Setting the host panel creates a fresh PanelVideoConf docked to fill it. ResizeVideo,
        /// onVideoAdded, onVideoRemoved and TakePicture all use these panels, so PnlVideo must be
        /// set before camera mode starts.
        /// </summary>
        public System.Windows.Forms.Panel PnlVideo
        {
            get
            {
                return pnlVideo;
            }
            set
            {
                pnlVideo = value;
                pnlOV = new PanelVideoConf();
                pnlVideo.Controls.Add(pnlOV);
                pnlOV.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// Forwards to the hosted PanelVideoConf, so it needs PnlVideo to have been set.
        /// </summary>
        public void ResizeVideo()
        {
            pnlOV.resizeVid();
        }

        public BitmapSource NewAvatar { get { return mNewAvatar; } set { mNewAvatar = value; RaisePropertyChanged(() => NewAvatar); } }
        /// <summary>
        /// Also sets VidPrevVis to the opposite value, so the captured still and the live preview
        /// are never shown together.
        /// </summary>
        public Boolean NewAvatarVis 
        {
            get
            {
                return mNewAvatarVis;
            }
            set
            {
                mNewAvatarVis = value;
                VidPrevVis = !value;
                RaisePropertyChanged(() => NewAvatarVis);
            }
        }
        public bool VidPrevVis
        {
            get
            {
                return mVidPrevVis;
            }
            set
            {
                mVidPrevVis = value;
                RaisePropertyChanged(() => VidPrevVis);
            }
        }
        /// <summary>
        /// Grabs the video panel's area of the screen with CopyFromScreen, so whatever is drawn
        /// there, overlapping windows included, ends up in the picture. The file name is six hex
        /// characters taken from a new GUID plus .jpg, placed in AppPathRec.
        /// </summary>
        private string TakePicture()
        {
            string sPath = System.IO.Path.Combine(mAppData.AppPathRec, (Guid.NewGuid().ToString("N").Substring(3, 6) + ".jpg"));
            var panelScreenRect = pnlVideo.RectangleToScreen(pnlVideo.ClientRectangle);

            Bitmap bitmap = new Bitmap(panelScreenRect.Width, panelScreenRect.Height);
            Graphics g = Graphics.FromImage(bitmap);
            g.CopyFromScreen(panelScreenRect.Location,
                                       new System.Drawing.Point(0, 0), panelScreenRect.Size);
            g.Flush();
            // Crops to the centred square. A 640x480 grab gives diff 80 and keeps x 80 to 560 at
            // full height. The sides are then equal, so the second branch runs only for taller
            // grabs: 480x640 keeps y 80 to 560.
            if (bitmap.Width > bitmap.Height)
            {
                int diff = (bitmap.Width - bitmap.Height) / 2;
                bitmap = bitmap.Clone(new Rectangle(diff, 0, bitmap.Height, bitmap.Height), bitmap.PixelFormat);
            }
            if (bitmap.Height > bitmap.Width)
            {
                int diff = (bitmap.Height - bitmap.Width) / 2;
                bitmap = bitmap.Clone(new Rectangle(0, diff, bitmap.Width, bitmap.Width), bitmap.PixelFormat);
            }
                
            // NewAvatar is set before the save, so it holds the image even when saving fails and
            // an empty path is returned.
            NewAvatar = WpfBitmapConverter.ToWpfBitmap(bitmap);
            try
            {
                bitmap.Save(sPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch
            {
                sPath = "";
            }
            return sPath;
        }
        private Boolean mShadowVisible = false;
        public Boolean ShadowVisible
        {
            get
            {
                return mShadowVisible;
            }
            set
            {
                mShadowVisible = value;
                RaisePropertyChanged(() => ShadowVisible);
            }
        }


        /// <summary>
        /// Set only by onUserDefUpdate, on the calling thread, without going through the
        /// dispatcher; ClickTopUpExecute reads its UserName.
        /// </summary>
        RennoZa.Common.DataTypes.UserDef mCurrentUser;

        #region IUserClient Members
        /// <summary>
        /// Dispatcher.Invoke runs the update synchronously on the main window's thread. UserData is
        /// therefore written only there, and this callback returns after the update has run.
        /// </summary>
        public void onUserProfileUpdate(CTpresonalData hdi)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(new Action<CTpresonalData>(UserProfileUpdate), new CTpresonalData[] { hdi });
        }

        public void onUserDefUpdate(UserDef hdi)
        {
            mCurrentUser = hdi;
        }

        /// <summary>
        /// Marshals the new avatar onto the main window's thread before it is stored in
        /// UserData.Avatar.
        /// </summary>
        public void onAvatarUpdate(BitmapSource avatar)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(new Action<BitmapSource>(AvatarUpdate), new BitmapSource[] { avatar });
        }
        /// <summary>
        /// Marshals the status text onto the main window's thread before it replaces
        /// UserData.CommentLine.
        /// </summary>
        public void onStatusUpdate(string status)
        {
            mWindModel.MainWindow.Dispatcher.Invoke(new Action<string>(StatusUpdate), new string[] { status });
        }
        public void onPasswordChanged(int resCode)
        {
        }
        #endregion

        #region ICallsClient Members
        public void onCallUpdate(object cnt)
        {
            // Not needed
        }
        public void onCallAdded(object cnt)
        {
        }
        public void onCallRemoved(object cnt)
        {
        }
        /// <summary>
        /// Returns false for every call ID.
        /// </summary>
        public Boolean ownsCall(String callID)
        {
            return false;
        }
        /// <summary>
        /// Adds the local preview under an empty call ID and resizes it. The cast result is used
        /// without a check, so newVid must be a ConnectVideoData.
        /// </summary>
        public void onVideoAdded(object newVid)
        {
            APP.DataTypes.ConnectVideoData eve = newVid as APP.DataTypes.ConnectVideoData;
            pnlOV.addPrev(String.Empty, eve.prevPtr, eve.vidList);
            pnlOV.resizeVid();
        }
        /// <summary>
        /// Removes both the video and the preview entries for the call ID carried in the event;
        /// oldVid must be a DisconnectVideoData.
        /// </summary>
        public void onVideoRemoved(object oldVid)
        {
            APP.DataTypes.DisconnectVideoData eve = oldVid as APP.DataTypes.DisconnectVideoData;
            pnlOV.removeVid(eve.call_id, eve.vidList);
            pnlOV.removePrev(eve.call_id, eve.vidList);
        }
        #endregion
    }
}
