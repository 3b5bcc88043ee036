/*
 * Backs the settings screen: device lists, selections and levels come from the phone, voicemail
 * settings from the web API and the autologin flag from the users manager, each loaded into a
 * SettingsDataModel and recorded as a baseline. Every tracked edit on the data model calls
 * CheckDataChanged, which sets DataChanged by comparing against that baseline. Save pushes the
 * current values out and makes them the new baseline; Cancel copies the baseline back. Device
 * loading runs on the thread pool, list changes go through the window's dispatcher, and selections
 * are looked up only after the lists are filled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel.Composition;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Settings
{
    /// <summary>
    /// Passes itself as the PelneDexModelClient on every phone query. The last* fields are the
    /// baseline that Cancel restores and that DataChanged compares against.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class SettingsViewModel : NotificationObject, PelneDexModelClient
    {
        //Members===============================================
        //======================================================
        #region Members

        private ILoginManager mLoginMan;
        private IWebApi mWebApi;
        private IUsersManager mUsersMan;
        private SettingsDataModel mSettingsData;

        private WindowsModel mWindModel;
        private PelneDex mRennoZa;

        /// <summary>
        /// These stay -1 until the phone reports a value; a Cancel before then passes -1 to the
        /// levels and to the Select methods, which leave a selection unchanged when no device has
        /// that ID.
        /// </summary>
        int lastVideoDev = -1;
        int lastAudioSourceDev = -1;
        int lastAudioSinkDev = -1;
        int lastAudioSourceVol = -1;
        int lastAudioSinkVol = -1;
        bool lastSendEmail = false;
        bool lastAutologin = false;
        string lastEmail = "";

        bool mDataChanged = false;

        #endregion
        //======================================================

        //Constructor ==========================================
        //======================================================
        #region Constructor

        [ImportingConstructor]
        public SettingsViewModel(SettingsDataModel newSettingsData, IWebApi newWebApi)
        {
            ClickEditSettingsCancelCommand = new DelegateCommand<object>(ClickEditSettingsCancelExecute);
            ClickEditSettingsSaveCommand = new DelegateCommand<object>(ClickEditSettingsSaveExecute);
            ClickEditSettingsDeleteYesCommand = new DelegateCommand<object>(ClickEditSettingsDeleteYesExecute);
            ClickEditSettingsSignOutCommand = new DelegateCommand<object>(ClickEditSettingsSignOutExecute);

            // SettingsData is assigned before WebApi because the WebApi setter immediately
            // requests voicemail data whose callback writes into mSettingsData, and the
            // SettingsData setter wires the change listener.
            SettingsData = newSettingsData;
            WebApi = newWebApi;
        }

        #endregion
        //======================================================

        //Gets & Sets ==========================================
        //======================================================
        #region Gets & Sets
        [Import]
        public ILoginManager LoginMan
        {
            get { return mLoginMan; }
            set
            {
                mLoginMan = value;
            }
        }

        public IWebApi WebApi
        {
            get { return mWebApi; }
            set
            {
                mWebApi = value;
                // Each assignment issues a fresh voicemail request; the reply fills both the data
                // model and the baseline.
                mWebApi.WebApiGetVoicemial(resWebApiGetVoicemail);
            }
        }

        [Import]
        public IUsersManager UsersMan
        {
            get { return mUsersMan; }
            set
            {
                mUsersMan = value;
                // MEF sets imported properties after the importing constructor, so mSettingsData
                // is already assigned. A non-empty stored autologin value means on; the baseline
                // is set before the data model so the listener finds no difference.
                if (!String.IsNullOrEmpty(mUsersMan.getAutologin()))
                {
                    lastAutologin = true;
                    mSettingsData.IsAutologinOn = true;
                }
                else
                {
                    lastAutologin = false;
                    mSettingsData.IsAutologinOn = false;
                }

            }
        }

        public SettingsDataModel SettingsData
        {
            get { return mSettingsData; }
            set
            {
                mSettingsData = value;
                // Every tracked setter on the data model now recomputes DataChanged; assigning
                // another data model wires the new one and leaves the old one's listener in place.
                mSettingsData.DataChangedListener = CheckDataChanged;
            }
        }

        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set
            {
                mWindModel = value;
                SettingsData.AppVersion = mWindModel.ApplicationVersion;
            }
        }

        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set
            {
                mRennoZa = value;
                // Registering here lets the phone deliver callbacks to this view model; getDevs
                // registers again before each query.
                mRennoZa.addSipClient(this);
            }
        }

        public void GetDevsThreaded()
        {
            // Fetched again on each show: the import may have run before this user signed in.
            mWebApi.WebApiGetVoicemial(resWebApiGetVoicemail);
            // getDevs waits for flags that are set inside dispatcher callbacks, so it runs on a
            // pool thread; run on the UI thread, it would block the very callbacks it waits for.
            System.Threading.ThreadPool.QueueUserWorkItem((resp) =>
            {
                getDevs();
            });
        }

        public void ClearDevsThreaded()
        {
            System.Threading.ThreadPool.QueueUserWorkItem((resp) =>
            {
                // Invoke holds this pool thread until the UI thread has emptied the lists, keeping
                // collection changes on the thread that owns the bound view.
                mWindModel.MainWindow.Dispatcher.Invoke(new Action(() => {
                    mSettingsData.AudioSinkDevs.Clear();
                    mSettingsData.AudioSourceDevs.Clear();
                    mSettingsData.VideoDevs.Clear();
                }), new object[] { });
            });
        }


        private void getDevs()
        {
            // Each flag turns true once its list is filled, or at once when the reply is not a
            // device dictionary, so an unexpected reply does not hold up the wait below.
            bool audSink = false, audSource = false, vidDev = false;

            // The phone answers only while it holds a client, and removeSipClient drops whichever
            // it holds, so this view model registers again before asking.
            mRennoZa.addSipClient(this);
            mRennoZa.getAudioSinkDevs(this, new Action<object>((res) => {
                if (res is Dictionary<int, string>)
                {
                    // The flag is set on the UI thread once the devices are in the list. BeginInvoke
                    // does not wait: the phone runs this callback under its reader lock, and the UI
                    // thread may be waiting for the writer lock in add/removeSipClient.
                    mWindModel.MainWindow.Dispatcher.BeginInvoke(new Action<object>((p) =>
                    {
                        Dictionary<int, string> devs = (Dictionary<int, string>)res;
                        AVDeviceModel newDev;
                        foreach (KeyValuePair<int, string> dev in devs)
                        {
                            newDev = new AVDeviceModel(dev.Key, dev.Value);
                            mSettingsData.AudioSinkDevs.Add(newDev);
                        }
                        audSink = true;
                    }), new object[] { res });
                }
                else audSink = true;

            }));
            mRennoZa.getAudioSourceDevs(this, new Action<object>((res) =>
            {
                if (res is Dictionary<int, string>)
                {
                    mWindModel.MainWindow.Dispatcher.BeginInvoke(new Action<object>((p) =>
                    {
                        Dictionary<int, string> devs = (Dictionary<int, string>)res;
                        AVDeviceModel newDev;
                        foreach (KeyValuePair<int, string> dev in devs)
                        {
                            newDev = new AVDeviceModel(dev.Key, dev.Value);
                            mSettingsData.AudioSourceDevs.Add(newDev);
                        }
                        audSource = true;
                    }), new object[] { res });
                }
                else audSource = true;
            }));
            mRennoZa.getVideoDevs(this, new Action<object>((res) =>
            {
                if (res is Dictionary<int, string>)
                {
                    mWindModel.MainWindow.Dispatcher.BeginInvoke(new Action<object>((p) =>
                    {
                        Dictionary<int, string> devs = (Dictionary<int, string>)res;
                        AVDeviceModel newDev;
                        foreach (KeyValuePair<int, string> dev in devs)
                        {
                            newDev = new AVDeviceModel(dev.Key, dev.Value);
                            mSettingsData.VideoDevs.Add(newDev);
                        }
                        vidDev = true;
                    }), new object[] { res });
                }
                else vidDev = true;
            }));


            // Polls every 50 ms until all three lists are settled, because the selected IDs
            // fetched next are matched against these lists.
            while (!audSink || !audSource || !vidDev)
            {
                System.Threading.Thread.Sleep(50);
            }

            getCurrentData();
        }

        private void getCurrentData()
        {
            // Each reply sets the baseline before the data model, so the listener sees no
            // difference; a reply that is not an int leaves both untouched.
            mRennoZa.getSelectedAudioSourceDev(this, new Action<object>((res) =>
            {
                if (res is int)
                {
                    lastAudioSourceDev = (int)res;
                    mSettingsData.SelectAudioSourceDev(lastAudioSourceDev);
                }
            }));

            mRennoZa.getSelectedAudioSinkDev(this, new Action<object>((res) =>
            {
                if (res is int)
                {
                    lastAudioSinkDev = (int)res;
                    mSettingsData.SelectAudioSinkDev(lastAudioSinkDev);
                }
            }));

            mRennoZa.getSelectedVideoDev(this, new Action<object>((res) =>
            {
                if (res is int)
                {
                    lastVideoDev = (int)res;
                    mSettingsData.SelectVideoDev(lastVideoDev);
                }
            }));

            mRennoZa.GetAudioSourceLevel(this, new Action<object>((res) =>
            {
                if (res is int)
                {
                    lastAudioSourceVol = (int)res;
                    mSettingsData.AudioSourceLevel = lastAudioSourceVol;
                }
            }));

            mRennoZa.GetAudioSinkLevel(this, new Action<object>((res) =>
            {
                if (res is int)
                {
                    lastAudioSinkVol = (int)res;
                    mSettingsData.AudioSinkLevel = lastAudioSinkVol;
                }
            }));
        }

        /*
         * API Calls 
         */
        private void resWebApiGetVoicemail(WebApiResWrapper<VMdata> resData)
        {
            // Only a 200 reply updates anything. An empty value or the literal text NULL is stored
            // as an empty address, and lastSendEmail becomes true only when vm is 0. Baseline
            // fields are assigned before the data model so the listener reports no change.
            if(resData.ResCode == 200)
            {
                lastEmail = (String.IsNullOrEmpty(resData.ResData.em) || resData.ResData.em == "NULL") ? "" : resData.ResData.em;
                mSettingsData.VoicemailEmail = lastEmail;
                lastSendEmail = (resData.ResData.vm == 0);
                mSettingsData.IsVoicemailOn = lastSendEmail;
            }
        }

        private void resWebApiSetVoicemail(WebApiResWrapper<string> resData)
        {
            
        }

        private void resWebApiRemove(WebApiResWrapper<string> resData)
        {
            // Only a 200 reply is acted on, and only by a console message.
            if (resData.ResCode == 200)
            {
                System.Console.WriteLine("Account removed");
            }            
        }

        /*
         * Data Functions 
         */
        private void SaveCurrentData()
        {
            // Levels are always pushed; a selection is pushed only when one exists, so a null
            // selection sends nothing for that device type.
            mRennoZa.SetAudioSinkLevel(mSettingsData.AudioSinkLevel);
            mRennoZa.SetAudioSourceLevel(mSettingsData.AudioSourceLevel);
            if (mSettingsData.VideoDevSelected != null)
                mRennoZa.SetSelectedVideoDev(mSettingsData.VideoDevSelected.ID);
            if (mSettingsData.AudioSourceDevSelected != null)
                mRennoZa.SetSelectedAudioSourceDev(mSettingsData.AudioSourceDevSelected.ID);
            if (mSettingsData.AudioSinkDevSelected != null)
                mRennoZa.SetSelectedAudioSinkDev(mSettingsData.AudioSinkDevSelected.ID);
            // Voicemail is sent without waiting for the reply. Autologin is stored as the current
            // user's AppUser when on and as an empty string when off, which the UsersMan setter
            // reads back as off.
            mWebApi.WebApiSetVoicemial(resWebApiSetVoicemail, mSettingsData.IsVoicemailOn, mSettingsData.VoicemailEmail);
            if(mSettingsData.IsAutologinOn)
                mUsersMan.setAutologin(mUsersMan.getCurrentUser().AppUser);
            else
                mUsersMan.setAutologin("");
        }

        private void RestoreCurrentData()
        {
            // Each assignment fires the listener, so DataChanged is recomputed as fields return to
            // the baseline; at the end it is false unless a selection could not be matched and so
            // kept its edited value.
            mSettingsData.AudioSinkLevel = lastAudioSinkVol;
            mSettingsData.AudioSourceLevel = lastAudioSourceVol;
            mSettingsData.SelectAudioSinkDev(lastAudioSinkDev);
            mSettingsData.SelectAudioSourceDev(lastAudioSourceDev);
            mSettingsData.SelectVideoDev(lastVideoDev);
            mSettingsData.VoicemailEmail = lastEmail;
            mSettingsData.IsVoicemailOn = lastSendEmail;
            mSettingsData.IsAutologinOn = lastAutologin;
        }

        private void MemmorizeCurrentData()
        {
            // A null selection keeps the previous baseline ID. DataChanged is cleared directly
            // because this method changes no data-model value and so triggers no recompute.
            if (mSettingsData.VideoDevSelected != null)
                lastVideoDev = mSettingsData.VideoDevSelected.ID;
            if (mSettingsData.AudioSourceDevSelected != null)
                lastAudioSourceDev = mSettingsData.AudioSourceDevSelected.ID;
            if (mSettingsData.AudioSinkDevSelected != null)
                lastAudioSinkDev = mSettingsData.AudioSinkDevSelected.ID;
            lastAudioSinkVol = mSettingsData.AudioSinkLevel;
            lastAudioSourceVol = mSettingsData.AudioSourceLevel;
            lastEmail = mSettingsData.VoicemailEmail;
            lastSendEmail = mSettingsData.IsVoicemailOn;
            lastAutologin = mSettingsData.IsAutologinOn;
            DataChanged = false;
        }

        /// <summary>
        /// Recomputes from every field rather than toggling, so undoing an edit clears the flag:
        /// with a baseline sink level of 50, moving it to 60 sets DataChanged true, and moving it
        /// back to 50 sets it false if nothing else differs. A null selection, or a null address on
        /// either side, counts as unchanged.
        /// </summary>
        private void CheckDataChanged()
        {
            bool tmpChanged = false;

            tmpChanged |= (mSettingsData.VideoDevSelected != null) ? (lastVideoDev != mSettingsData.VideoDevSelected.ID) : false;
            tmpChanged |= (mSettingsData.AudioSourceDevSelected) != null ? (lastAudioSourceDev != mSettingsData.AudioSourceDevSelected.ID) : false;
            tmpChanged |= (mSettingsData.AudioSinkDevSelected) != null ? (lastAudioSinkDev != mSettingsData.AudioSinkDevSelected.ID) : false;
            tmpChanged |= (lastAudioSinkVol != mSettingsData.AudioSinkLevel);
            tmpChanged |= (lastAudioSourceVol != mSettingsData.AudioSourceLevel);
            tmpChanged |= (lastEmail != null && mSettingsData.VoicemailEmail != null) ? (lastEmail != mSettingsData.VoicemailEmail) : false;
            tmpChanged |= (lastSendEmail != mSettingsData.IsVoicemailOn);
            tmpChanged |= (lastAutologin != mSettingsData.IsAutologinOn);

            DataChanged = tmpChanged;
        }

        public bool DataChanged
        {
            get { return mDataChanged; }
            set
            {
                // No comparison with the old value, so every recompute raises a notification even
                // when the flag stays the same.
                mDataChanged = value;
                RaisePropertyChanged(() => DataChanged);
            }
        }

        #endregion
        //======================================================

        //Events  ==============================================
        //======================================================
        #region Events

        //ClickEditSettingsCancel

        public ICommand ClickEditSettingsCancelCommand
        {
            get;
            private set;
        }

        private void ClickEditSettingsCancelExecute(object obj)
        {
            // Restores from the baseline only; nothing is sent to the phone or web API.
            RestoreCurrentData();
        }

        //ClickEditSettingsSave

        public ICommand ClickEditSettingsSaveCommand
        {
            get;
            private set;
        }

        private void ClickEditSettingsSaveExecute(object obj)
        {
            // Values are sent first and then become the baseline, which also clears DataChanged;
            // the baseline is updated without waiting for any reply.
            SaveCurrentData();
            MemmorizeCurrentData();
        }

        //ClickEditSettingsDeleteYes

        public ICommand ClickEditSettingsDeleteYesCommand
        {
            get;
            private set;
        }

        private void ClickEditSettingsDeleteYesExecute(object obj)
        {
            // Only requests removal; a successful reply is written to the console, and nothing
            // here signs the user out.
            WebApi.WebApiRemove(resWebApiRemove);
        }

        //SignOut        

        public ICommand ClickEditSettingsSignOutCommand
        {
            get;
            private set;
        }

        private void ClickEditSettingsSignOutExecute(object obj)
        {
            // Hands off entirely to the login manager; unsaved edits are neither saved nor
            // restored.
            mLoginMan.LogOut();
        }

        #endregion
        //======================================================
    }
}
