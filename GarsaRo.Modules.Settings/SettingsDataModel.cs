/*
 * Holds the editable state of the settings screen: three device lists with their current
 * selections, two levels, voicemail and autologin flags, a voicemail address and the application
 * version, each with property-change notification for binding. SettingsViewModel fills it and sets
 * DataChangedListener, which the setters of the user-editable values call after notifying, so the
 * owner can recompute whether anything differs from its saved baseline. The Select methods turn a
 * device ID reported by the phone into the matching list entry. It is exported as a non-shared MEF
 * part, so each importer gets its own instance.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;



using GarsaRo.Modules.Settings.Properties;

namespace GarsaRo.Modules.Settings
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class SettingsDataModel : NotificationObject
    {
        //Members===============================================
        //======================================================
        #region Members

        public Action DataChangedListener;

        private bool mIsAutologinOn;
        private bool mIsVoicemailOn;

        /// <summary>
        /// The lists are created here; in the view model their contents are filled and cleared
        /// through the window's dispatcher.
        /// </summary>
        private ObservableCollection<AVDeviceModel> mVideoDevs = new ObservableCollection<AVDeviceModel>();
        private ObservableCollection<AVDeviceModel> mAudioSourceDevs = new ObservableCollection<AVDeviceModel>();
        private ObservableCollection<AVDeviceModel> mAudioSinkDevs = new ObservableCollection<AVDeviceModel>();
        private AVDeviceModel mVideoDevSelected;
        private AVDeviceModel mAudioSourceDevSelected;
        private AVDeviceModel mAudioSinkDevSelected;

        private String mAppVersion = "1.0.0.0";

        /// <summary>
        /// The Off flags start true and notify bindings but never call DataChangedListener, so only
        /// the On values count toward change tracking; no setter keeps an On/Off pair in step.
        /// </summary>
        private bool mIsAutologinOff = true;
        private bool mIsVoicemailOff = true;

        private String mVoicemailEmail = "";
        /// <summary>
        /// Both levels start at 50 until the phone reports its actual values.
        /// </summary>
        private int mAudioSourceLevel = 50;
        private int mAudioSinkLevel = 50;

        #endregion
        //======================================================

        //Gets & Sets ==========================================
        //======================================================
        #region Gets & Sets

        public SettingsDataModel()
        {
        }

        /// <summary>
        /// Replacing a list raises no change notification, so a bound view keeps showing the old
        /// collection; the view model only alters list contents.
        /// </summary>
        public ObservableCollection<AVDeviceModel> VideoDevs
        {
            get { return mVideoDevs; }
            set
            {
                mVideoDevs = value;
            }
        }

        public ObservableCollection<AVDeviceModel> AudioSourceDevs
        {
            get { return mAudioSourceDevs; }
            set
            {
                mAudioSourceDevs = value;
            }
        }

        public ObservableCollection<AVDeviceModel> AudioSinkDevs
        {
            get { return mAudioSinkDevs; }
            set
            {
                mAudioSinkDevs = value;
            }
        }

        public String AppVersion
        {
            get { return mAppVersion; }
            set
            {
                mAppVersion = value;
                RaisePropertyChanged(() => AppVersion);
            }
        }


        public bool IsAutologinOff
        {
            get { return mIsAutologinOff; }
            set
            {
                mIsAutologinOff = value;
                RaisePropertyChanged(() => IsAutologinOff);
            }
        }

        public bool IsAutologinOn
        {
            get { return mIsAutologinOn; }
            set
            {
                mIsAutologinOn = value;
                RaisePropertyChanged(() => IsAutologinOn);
                // The listener is called after the notification, so it already sees the new value
                // when it compares against its baseline.
                if (DataChangedListener != null) DataChangedListener();
            }
        }

        public bool IsVoicemailOff
        {
            get { return mIsVoicemailOff; }
            set
            {
                mIsVoicemailOff = value;
                RaisePropertyChanged(() => IsVoicemailOff);
            }
        }

        public bool IsVoicemailOn
        {
            get { return mIsVoicemailOn; }
            set
            {
                mIsVoicemailOn = value;
                RaisePropertyChanged(() => IsVoicemailOn);
                if (DataChangedListener != null) DataChangedListener();
            }
        }

        public String VoicemailEmail
        {
            get { return mVoicemailEmail; }
            set
            {
                mVoicemailEmail = value;
                RaisePropertyChanged(() => VoicemailEmail);
                // An empty address also notifies the listener and is compared as a normal value,
                // so clearing a saved address marks the data changed.
                if (DataChangedListener != null) DataChangedListener();
            }
        }

        public int AudioSourceLevel
        {
            get { return mAudioSourceLevel; }
            set
            {
                mAudioSourceLevel = value;
                RaisePropertyChanged(() => AudioSourceLevel);
                if (DataChangedListener != null) DataChangedListener();
            }
        }

        public int AudioSinkLevel
        {
            get { return mAudioSinkLevel; }
            set
            {
                mAudioSinkLevel = value;
                RaisePropertyChanged(() => AudioSinkLevel);
                if (DataChangedListener != null) DataChangedListener();
            }
        }

        /// <summary>
        /// Linear search by ID that stops at the first match; if no device has that ID, for example
        /// -1 before the phone has answered, the selection stays as it was.
        /// </summary>
        public void SelectVideoDev(int id)
        {
            foreach (AVDeviceModel sub in VideoDevs)
            {
                if (sub.ID == id)
                {
                    VideoDevSelected = sub;
                    break;
                }
            }
        }

        public AVDeviceModel VideoDevSelected
        {
            get { return mVideoDevSelected; }
            set
            {
                // A null value is ignored here, so once set the video selection stays non-null,
                // whereas the audio selectors below store null.
                if (value != null)
                {
                    mVideoDevSelected = value;
                    RaisePropertyChanged(() => VideoDevSelected);
                    if (DataChangedListener != null) DataChangedListener();
                }
            }
        }

        public void SelectAudioSourceDev(int id)
        {
            foreach (AVDeviceModel sub in AudioSourceDevs)
            {
                if (sub.ID == id)
                {
                    AudioSourceDevSelected = sub;
                    break;
                }
            }
        }

        public AVDeviceModel AudioSourceDevSelected
        {
            get { return mAudioSourceDevSelected; }
            set
            {
                // Null is stored here; the view model's change check and save both skip a null
                // selection.
                mAudioSourceDevSelected = value;
                RaisePropertyChanged(() => AudioSourceDevSelected);
                if (DataChangedListener != null) DataChangedListener();
            }
        }

        public void SelectAudioSinkDev(int id)
        {
            foreach (AVDeviceModel sub in AudioSinkDevs)
            {
                if (sub.ID == id)
                {
                    AudioSinkDevSelected = sub;
                    break;
                }
            }
        }

        public AVDeviceModel AudioSinkDevSelected
        {
            get { return mAudioSinkDevSelected; }
            set
            {
                mAudioSinkDevSelected = value;
                RaisePropertyChanged(() => AudioSinkDevSelected);
                if (DataChangedListener != null) DataChangedListener();
            }
        }



        #endregion
        //======================================================

        //Events  ==============================================
        //======================================================
        #region Events



        #endregion
        //======================================================
    }
}
