/*
 * Connects the application shell to the AppCenter telephony engine and turns each UI request into
 * work on a background thread. Once the container supplies the data object, the AppCenter
 * singleton is set up and the short views are registered as its listeners. Once it supplies the
 * users manager, a watcher thread starts. That thread waits for an IAppState export and then logs
 * users in by building per-user folders and two account descriptions from the balancing server
 * list. Call, device, recording and messaging requests each start a named thread that calls
 * AppCenter. Queries return their results through callSipClientCallback, gated by a one-slot
 * client bag.
 */
using System;
using System.IO;
using System.Threading;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;
using GarsaRo.Infrastructure.Converters;
using System.Collections.Generic;
using RennoZa.App;
using RennoZa.App.DataTypes;
using System.Collections.Concurrent;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Contacts;
using RennoZa.Common.Call;
using RennoZa.Common.Chat;
using RennoZa.Common.Enumerations;
using RennoZa.App.Interfaces;
using RennoZa.Common.Interfaces;
using RennoZa.Common.Helpers;

namespace GarsaRo.Modules.RennoZa
{
    /// <summary>
    /// The container holds one shared instance of this model, so every importer of PelneDex gets
    /// the same login state, client bag and worker threads.
    /// </summary>
    [Export(typeof(GarsaRo.Infrastructure.PelneDex))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RennoZaModel : Microsoft.Practices.Prism.ViewModel.NotificationObject,
        GarsaRo.Infrastructure.PelneDex, GarsaRo.Infrastructure.IAppStateClient
    {
        /// <summary>
        /// Short application name, resolved once in the constructor. Login uses it as the key for
        /// StringCipher.EncryptPath when it builds per-user folder names.
        /// </summary>
        private readonly string AppName;

        #region Private variables
        /// <summary>
        /// Set either by the AppState setter from the watcher thread or by LoginCurrentUser. The
        /// watcher's first loop keeps running until this field is non-null.
        /// </summary>
        private IAppState mAppState;
        private IRegionManager mRegionManager;
        private CompositionContainer mCompCont;
        private WindowsModel mWindModel;
        private IViewAppStatusShort mViewAppStatusShort;
        private IViewPresenceShort mViewPresenceShort;
        private IViewHistoryShort mViewHistoryShort;
        private IViewCallStateShort mViewCallStateShort;
        private IViewChatMessageShort mViewChatMessageShort;
        private IViewConnectVideoShort mViewConnectVideoShort;
        private ApplicationData mAppData;
        private IUsersManager mUsersManager;
        private IBalanceManager mBalanceMan;
        private int mInstanceID;
        /// <summary>
        /// AppCenter singleton captured in initializeAppCenter. Every worker thread below calls
        /// into it, so AppData must have been imported before any of them runs.
        /// </summary>
        private AppCenter mAppCenter;
        /// <summary>
        /// True once initializePhone has run. Later logins only remove old accounts and do not
        /// initialize again. ShutDownSipThr clears it after PhoneDeinitialize returns.
        /// </summary>
        private bool mRennoZaInitialized;
        /// <summary>
        /// Server list stored by updateBalancing and read by every login. It must be set before a
        /// login runs, because both account destination lists are built from it.
        /// </summary>
        private BServers mBalancing;
        #region Log info

        private int log_thread_count;
        #endregion
        #endregion
        /// <summary>
        /// Raised by NotifyAppClosing or when the container is found disposed. Both loops in
        /// LoginWatcher test it once per pass and stop when it is set.
        /// </summary>
        private bool isClosing;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="container"></param>
        /// <param name="windModel"></param>
        [ImportingConstructor]
        public RennoZaModel(IRegionManager manager, CompositionContainer container, WindowsModel windModel)
        {
            mRegionManager = manager;
            mCompCont = container;
            mWindModel = windModel;
            // The ApplicationNameShort resource is looked up on the application, cast to string
            // and passed through AppNameConverter. The converted value becomes AppName.
            AppNameConverter converter = new AppNameConverter();
            AppName = (string)converter.Convert(
                (string)mWindModel.Application.TryFindResource("ApplicationNameShort"), typeof(string), null, null);
            // Random.Next excludes its upper bound, so the instance ID falls in 0 to int.MaxValue
            // minus 1.
            Random rnd = new Random();
            mInstanceID = rnd.Next(int.MaxValue);
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        public IAppState AppState
        {
            get
            {
                return this.mAppState;
            }
            set
            {
                // Each assignment calls RegisterAppStateClient with this model, including the one
                // made from the watcher thread.
                this.mAppState = value;
                this.mAppState.RegisterAppStateClient(this);
            }
        }
        /// <summary>
        /// Guards mSipClients. add and remove take it exclusively, while check and callback share
        /// it. The -1 timeout means wait without limit.
        /// </summary>
        ReaderWriterLock clientsLock = new ReaderWriterLock();
        ConcurrentBag<PelneDexModelClient> mSipClients = new ConcurrentBag<PelneDexModelClient>();
        /// <summary>
        /// Method make add new RennoZa client
        /// </summary>
        public void addSipClient(PelneDexModelClient newClient)
        {
            // The bag works as a single slot. The new client is added only when the bag is empty,
            // so while any client is held a further call leaves the bag unchanged.
            clientsLock.AcquireWriterLock(-1);
            PelneDexModelClient cli;
            if (!mSipClients.TryPeek(out cli))
                mSipClients.Add(newClient);
            clientsLock.ReleaseWriterLock();
        }
        /// <summary>
        /// Method make remove RennoZa client
        /// </summary>
        public void removeSipClient(PelneDexModelClient newClient)
        {
            clientsLock.AcquireWriterLock(-1);
            PelneDexModelClient cli;
            // Takes whichever item the bag yields, without comparing it to the argument. On an
            // empty bag TryTake returns false and nothing changes.
            mSipClients.TryTake(out cli);
            clientsLock.ReleaseWriterLock();
        }
        /// <summary>
        /// Method checks RennoZa client
        /// </summary>
        public bool checkSipClient(PelneDexModelClient newClient)
        {
            bool retVal = false;
            clientsLock.AcquireReaderLock(-1);
            PelneDexModelClient cli;
            // Reports whether any client is held at all; the argument plays no part in the result.
            retVal = mSipClients.TryPeek(out cli);
            clientsLock.ReleaseReaderLock();
            return retVal;
        }

        public void callSipClientCallback(PelneDexModelClient client, Action<object> callback, object arg)
        {
            clientsLock.AcquireReaderLock(-1);
            PelneDexModelClient cli;
            // The callback runs only while some client is registered, and it runs under the reader
            // lock, so removeSipClient waits until it returns. With no client the value is dropped
            // and the callback never runs.
            if (mSipClients.TryPeek(out cli))
                callback(arg);
            clientsLock.ReleaseReaderLock();
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        public IViewAppStatusShort ViewAppStatusShort
        {
            get
            {
                return mViewAppStatusShort;
            }
            set
            {
                mViewAppStatusShort = value;
            }
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        public IViewPresenceShort ViewPresenceShort
        {
            get
            {
                return mViewPresenceShort;
            }
            set
            {
                mViewPresenceShort = value;
            }
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        public IViewHistoryShort ViewHistoryShort
        {
            get
            {
                return mViewHistoryShort;
            }
            set
            {
                mViewHistoryShort = value;
            }
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        public IViewCallStateShort ViewCallStateShort
        {
            get
            {
                return mViewCallStateShort;
            }
            set
            {
                mViewCallStateShort = value;
            }
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        public IViewChatMessageShort ViewChatMessageShort
        {
            get
            {
                return mViewChatMessageShort;
            }
            set
            {
                mViewChatMessageShort = value;
            }
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        public IViewConnectVideoShort ViewConnectVideoShort
        {
            get
            {
                return mViewConnectVideoShort;
            }
            set
            {
                mViewConnectVideoShort = value;
            }
        }

        [Import]
        public ApplicationData AppData
        {
            get
            {
                return mAppData;
            }
            set
            {
                mAppData = value;
                // Assigning the data object triggers AppCenter setup. initializeAppCenter writes
                // folder paths into mAppData, so the field is stored first.
                initializeAppCenter();
            }
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        IUsersManager UsersManager
        {
            set
            {
                this.mUsersManager = value;
                // Supplying the users manager starts the background login watcher at once. The
                // watcher polls this manager, which is why the field is assigned before the call.
                LoginWatcher();
            }
        }
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Import]
        IBalanceManager BalanceMan
        {
            get
            {
                return mBalanceMan;
            }
            set
            {
                mBalanceMan = value;
            }
        }

        private void initializeAppCenter()
        {
            // appcenter initialization
            // get the AppCenter instance
            if (AppCenter.Instance == null)
            {
                DateTime start = DateTime.Now;
                AppCenter.Initialize();
                DateTime end = DateTime.Now;

                Console.WriteLine("AppCenter initialization time in ms:" + (end - start).TotalMilliseconds);
            }
            mAppCenter = AppCenter.Instance;
            // The contact finder is fetched from the container rather than imported. The data
            // object is then filled with AppCenter's name and folder values.
            mAppCenter.ContactFinder = mCompCont.GetExportedValue<IContactFinder>();
            mAppData.AppName = mAppCenter.applicationName;
            mAppData.AppPath = mAppCenter.appFolder;
            mAppData.LogPath = mAppCenter.logDataFolder;
            mAppData.AppDataPath = mAppCenter.mainDataFolder;

            // Registers the six short views as AppCenter listeners, using whatever the fields hold
            // when this method runs.
            mAppCenter.addAppStatusShortListener(mViewAppStatusShort);
            mAppCenter.addPresenceShortListener(mViewPresenceShort);
            mAppCenter.addHistoryShortListener(mViewHistoryShort);
            mAppCenter.addCallStateShortListener(mViewCallStateShort);
            mAppCenter.addChatMessageShortListener(mViewChatMessageShort);
            mAppCenter.addVideoShortListener(mViewConnectVideoShort);
        }

        public object getUsersDataBase()
        {
            return SQLite3Users.getInstance();
        }

        void LogoutCurrentUserThr()
        {
            // Runs on the thread started by LogoutCurrentUser. The status view is told first, then
            // the user is set offline and every account is removed.
            this.mViewAppStatusShort.AppStatusLoggedOut();
            mAppCenter.setUserOffline(0);
            // clear accounts
            mAppCenter.RemoveAllAccounts();
        }
        void LoginWatcher()
        {
            // One thread handles login for the model's lifetime. Phase one retries every second
            // until an IAppState export can be fetched and assigned. Phase two polls the users
            // manager every second for a waiting user.
            Thread thr = new Thread(() =>
            {
                while (mAppState == null && !isClosing)
                {
                    try
                    {
                        Thread.Sleep(1000);
                        IAppState appState = this.mCompCont.GetExportedValue<IAppState>();
                        AppState = appState;
                    }
                    catch (ObjectDisposedException)
                    {
                        // A disposed container ends both loops. Any other exception is ignored,
                        // and the fetch is retried after the next sleep.
                        isClosing = true;
                    }
                    catch { }
                }
                while (!isClosing)
                {
                    Thread.Sleep(1000);
                    UserDef user = this.mUsersManager.getAwaitingUser();
                    if (user != null)
                    {
                        // A waiting user with an empty password clears the stored users instead of
                        // logging in. Otherwise the login runs on this same thread, so polling
                        // pauses until it returns.
                        if (String.IsNullOrEmpty(user.Password))
                        {
                            this.mUsersManager.ClearUsers();
                        }
                        else
                        {
                            LoginCurrentUserThr();
                        }
                    }
                }
            });
            thr.Start();
        }
        void LoginCurrentUserThr()
        {
            // Reads the current user, not the awaiting one the watcher found, and returns before
            // touching any folder when there is none.
            UserDef user = mUsersManager.getCurrentUser();
            string autoLogin = mUsersManager.getAutologin();
            if (user == null)
                return;
            // application path
            string appDataPath = Path.Combine(mAppCenter.mainDataFolder, StringCipher.EncryptPath(user.AppUser, AppName));
            // The user data folder is the AppCenter main data folder joined with the encrypted
            // user name. It is only recorded here, not created.
            mAppData.UserDataPath = appDataPath;
            // appdata path
            string userDirPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // dir application
            userDirPath = Path.Combine(userDirPath, mWindModel.ApplicationName);
            if (!Directory.Exists(userDirPath))
            {
                Directory.CreateDirectory(userDirPath);
            }
            // dir user
            userDirPath = Path.Combine(userDirPath, StringCipher.EncryptPath(user.AppUser, AppName));
            if (!Directory.Exists(userDirPath))
            {
                Directory.CreateDirectory(userDirPath);
            }


            // dir temp
            appDataPath = Path.Combine(userDirPath, "Temp");
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }
            mAppData.AppPathTemp = appDataPath;

            // dir rec
            appDataPath = Path.Combine(userDirPath, "Rec");
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }
            mAppData.AppPathRec = appDataPath;

            // dir att
            appDataPath = Path.Combine(userDirPath, "Att");
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }
            mAppData.AppPathAtt = appDataPath;

            // dir thumb
            appDataPath = Path.Combine(userDirPath, "Thumb");
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }
            mAppData.AppPathThumb = appDataPath;


            // AppCenter is pointed at the user data folder before the databases are initialized
            // and the settings read, so both use the per-user location.
            mAppCenter.setDataFolder(mAppData.UserDataPath);
            mAppCenter.AppConf.SetVideoFPS(15);
            mAppCenter.AppConf.AutoLogin = autoLogin;
            // init databases before
            mAppCenter.InitializeDBs();
            // read application settings
            mAppCenter.ReadAppData();
            AppAccInfo accInfo = new AppAccInfo();

            // Main account: digest authentication with the user name, the password carried in the
            // data field, UDP transport, ICE and registration turned on.
            accInfo.dispName = user.DisplayName;
            accInfo.realm = "*";
            accInfo.scheme = "digest";
            accInfo.username = user.UserName;
            accInfo.countryIso = user.CountryIso;
            accInfo.authorization = user.UserName;
            accInfo.data = user.Password;
            accInfo.AppUser = user.AppUser;
            accInfo.AppPassword = user.AppPassword;
            accInfo.AppPasswordRem = user.AppPasswordRem;
            string domain = "";
            // Every server whose prefix lacks "int" becomes a destination. The domain is the DNS
            // name of a server whose prefix starts the user name, and the last match wins.
            // Example: servers ("eu", hostA) and ("int1", hostB) with user "eu42" give dests
            // [hostA] and domain hostA.
            foreach (var v in mBalancing.servers)
            {
                if (!v.prefix.Contains("int"))
                {
                    accInfo.dests.Add(new ServerDef(v.dns, "", v.prefix));
                    if (accInfo.username.IndexOf(v.prefix) == 0)
                        domain = v.dns;
                }
            }
            // if empty
            if (String.IsNullOrEmpty(domain) && accInfo.dests.Count > 0)
                domain = accInfo.dests[0].Server;
            // if still empty use default
            if (String.IsNullOrEmpty(domain))
                domain = "s1.sipserver.example";
            accInfo.domain = domain;
            accInfo.domainPort = Convert.ToInt32(0);
            accInfo.doRegistration = true;
            accInfo.userID = user.UserName;
            // use production UserAgent
            string instanceStr = String.Format("{0}:{1}", user.UserName, ConfigurationData.WEBAPI_USER_AGENT);
            accInfo.rfc5626_instance_id = Md5Hasher.getHashFormated(instanceStr);
            accInfo.transport = EnumTransportType.UDP;
            accInfo.use_ice = true;

            // Only the first login adds STUN for the chosen domain and initializes the phone
            // stack. Later logins keep the stack and clear the old accounts before adding new
            // ones.
            if (!mRennoZaInitialized)
            {
                DateTime ts = DateTime.Now;
                mAppCenter.AddStun(accInfo.domain);
                mAppCenter.initializePhone();
                DateTime te = DateTime.Now;
                Console.WriteLine("--initialization--" + (te - ts).TotalMilliseconds);
                mRennoZaInitialized = true;
            }
            else
                mAppCenter.RemoveAllAccounts();
            // RegisterThread is called on this thread before any account is added to AppCenter.
            mAppCenter.RegisterThread();
            mAppCenter.AddAccountInfo(accInfo);
            mAppCenter.PublishUserComment(0);

            {
                // Second account: no registration and no ICE. It reuses the main account's domain,
                // port, user ID, instance ID and transport, but its destinations are only the
                // servers whose prefix contains "int", the complement of the main list.
                AppAccInfo accInfoInt = new AppAccInfo();

                accInfoInt.dispName = user.DisplayName;
                accInfoInt.realm = "*";
                accInfoInt.scheme = "digest";
                accInfoInt.username = user.UserName;
                accInfoInt.countryIso = user.CountryIso;
                accInfoInt.authorization = user.UserName;
                accInfoInt.data = user.Password;
                accInfoInt.domain = accInfo.domain;
                accInfoInt.domainPort = accInfo.domainPort;
                accInfoInt.doRegistration = false;
                foreach (var v in mBalancing.servers)
                {
                    if (v.prefix.Contains("int"))
                    {
                        accInfoInt.dests.Add(new ServerDef(v.dns, "", v.prefix));
                    }
                }
                accInfoInt.userID = accInfo.userID;
                accInfoInt.rfc5626_instance_id = accInfo.rfc5626_instance_id;
                accInfoInt.transport = accInfo.transport;
                accInfoInt.use_ice = false;

                mAppCenter.CountryIso = user.CountryIso;
                mAppCenter.AddAccountInfo(accInfoInt);
                // User data and login data are saved only after both accounts have been added.
                this.mAppCenter.SaveUserData(0);
                this.mAppCenter.SaveAppDataLogin();
            }
        }

        public void PlayResource(int ind)
        {
            Thread thr = new Thread(() =>
            {
                mAppCenter.PlayResource(ind);
            });
            // Playback runs on its own named thread, so the caller returns without waiting for
            // AppCenter.
            thr.Name = "THREAD_PLAY_RESOURCE";
            thr.Start();
        }

        void ShutDownSipThr()
        {
            // Does nothing before the phone has been initialized. Otherwise the user goes offline
            // and accounts are removed on this thread, while a separate thread deinitializes the
            // phone and clears the flag only after that finishes.
            if (mRennoZaInitialized)
            {
                mAppCenter.setUserOffline(0);
                mAppCenter.RemoveAllAccounts();
                Thread thr = new Thread(() =>
                 {
                     mAppCenter.PhoneDeinitialize();
                     mRennoZaInitialized = false;
                 });
                thr.Start();
            }
        }

        #region PelneDex Members
        public void updateBalancing(BServers balacning)
        {
            // Keeps a new BServers built from the argument. Each later login reads servers from
            // this object.
            mBalancing = new BServers(balacning);
        }

        public void LogoutCurrentUser()
        {
            // Logout runs on a named worker thread, so the caller returns immediately.
            Thread thr = new Thread(LogoutCurrentUserThr);
            thr.Name = "THREAD_LOGOUT_CURRENT_USER";
            thr.Start();
        }

        public void LoginCurrentUser()
        {
            // Does not log in directly. It fetches IAppState from the container and registers this
            // model as its client without going through the AppState setter. The login itself is
            // run by the watcher thread when the users manager reports a waiting user.
            mAppState = mCompCont.GetExportedValue<IAppState>();
            mAppState.RegisterAppStateClient(this);
        }

        public void setVolLevel(int level)
        {
            Thread thr = new Thread(() =>
            {
                // Converts a percentage to AppConf's scale by dividing by 100; for example, 75
                // becomes 0.75.
                mAppCenter.AppConf.SetVolLevel((float)(level / 100f));
            });
            thr.Name = "THREAD_SET_VOL_LEVEL";
            thr.Start();
        }

        public void StartVideoPreview()
        {
            Thread thr = new Thread(() =>
            {
                mAppCenter.StartLocalCameraPreview(false);
            });

            thr.Name = "THREAD_START_VIDEO_PREVIEW";
            thr.Start();
        }

        public void StopVideoPreview()
        {
            Thread thr = new Thread(() =>
            {
                mAppCenter.StopLocalCameraPreview(false);
            });
            thr.Name = "THREAD_STOP_VIDEO_PREVIEW";
            thr.Start();
        }

        public void StopNoCallRecording()
        {
            Thread thr = new Thread(() =>
            {
                mAppCenter.NoCallRecordStop();
            });
            thr.Name = "THREAD_STOP_NO_CALL_RECORDING";
            thr.Start();
        }
        public void StopCallRecording(String callId)
        {
            Thread thr = new Thread(() =>
            {
                mAppCenter.CallRecordStop(callId, true);
            });
            thr.Name = "THREAD_STOP_CALL_RECORDING";
            thr.Start();
        }
        public void SetSelectedAudioSourceDev(int id)
        {
            Thread thr = new Thread(() =>
            {

                this.mAppCenter.AppConf.SetAudioInID(id);
            });
            thr.Name = "THREAD_SET_SELECTED_AUDIO_SOURCE_DEV";
            thr.Start();
        }

        public void SetSelectedAudioSinkDev(int id)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.AppConf.SetAudioOutID(id);
            });
            thr.Name = "THREAD_SET_SELECTED_AUDIO_SINK_DEV";
            thr.Start();
        }

        public void SetSelectedVideoDev(int id)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.AppConf.SetWebcamID(id);
            });
            thr.Name = "THREAD_SET_SELECTED_VIDEO_DEVICE";
            thr.Start();
        }

        public void SetAudioSourceLevel(int newLevel)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.AppConf.SetMicLevel(newLevel / 100f);
            });
            thr.Name = "THREAD_SET_AUDIO_SOURCE_LEVEL";
            thr.Start();
        }

        public void SetAudioSinkLevel(int newLevel)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.AppConf.SetVolLevel(newLevel / 100f);
            });
            thr.Name = "THREAD_SET_AUDIO_SINK_LEVEL";
            thr.Start();
        }

        public void MakeCallAudio(string address, Contact cont = null)
        {
            Thread thr = new Thread(() =>
            {
                if (cont != null)
                    this.mAppCenter.addNewCallInitEntry(address, cont);
                // When a contact is given, it is recorded with addNewCallInitEntry before the call
                // is placed. The audio, offnet and video variants differ only in MakeCall's second
                // and third arguments.
                this.mAppCenter.MakeCall(address, false, 0, false, -1, false);
            });
            thr.Name = "THREAD_MAKE_CALL_AUDIO";
            thr.Start();
        }

        public void MakeCallVoicemail(String VmId)
        {
            Thread thr = new Thread(() =>
            {
                // The target address is the fixed prefix followed by the voicemail ID, and the
                // last MakeCall argument is true here.
                this.mAppCenter.MakeCall("950msg" + VmId, false, 0, false, 0, true);
            });
            thr.Name = "THREAD_MAKE_CALL_VOICEMAIL";
            thr.Start();
        }

        public void MakeCallAudioOffnet(string address, Contact cont = null)
        {
            Thread thr = new Thread(() =>
            {
                if (cont != null)
                    this.mAppCenter.addNewCallInitEntry(address, cont);
                this.mAppCenter.MakeCall(address, false, 1, false, -1, false);
            });
            thr.Name = "THREAD_MAKE_CALL_AUDIO_OFFNET";
            thr.Start();
        }

        public void MakeCallVideo(string address, Contact cont = null)
        {
            Thread thr = new Thread(() =>
            {
                if (cont != null)
                    this.mAppCenter.addNewCallInitEntry(address, cont);
                this.mAppCenter.MakeCall(address, true, 0, false, -1, false);
            });
            thr.Name = "THREAD_MAKE_CALL_VIDEO";
            thr.Start();
        }

        public void AnswerCallAudio(string callID)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.answerCall(callID, false);
            });
            thr.Name = "THREAD_ANSWER_CALL_AUDIO";
            thr.Start();
        }

        public void AnswerCallVideo(string callID)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.answerCall(callID, true);
            });
            thr.Name = "THREAD_ANSEWR_CALL_VIDEO";
            thr.Start();
        }

        public void EndCall(string callID)
        {
            Thread thr = new Thread(() =>
            {
                // Ends the call with a null call-info argument, so AppCenter receives only the
                // call ID.
                this.mAppCenter.EndCall(callID, (AppCallInfo)null);
            });
            thr.Name = "THREAD_END_CALL";
            thr.Start();
        }

        public void CallHold(string callID)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.CallHold(callID);
            });
            thr.Name = "THREAD_CALL_HOLD";
            thr.Start();
        }

        public void CallUnhold(string callID)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.CallUnHold(callID);
            });
            thr.Name = "THREAD_CALL_UNHOLD";
            thr.Start();
        }

        public void SetCallVolLevel(string callID, int vol)
        {
            Thread thr = new Thread(() =>
            {
                // setCallVol receives only the volume; callID is not passed on.
                this.mAppCenter.setCallVol(vol);
            });
            thr.Name = "THREAD_CALL_VOL_LEVEL";
            thr.Start();
        }

        public void SetCallMicLevel(string callID, int vol)
        {
            Thread thr = new Thread(() =>
            {
                // Unlike SetCallVolLevel, the microphone call passes both the call ID and the
                // level to AppCenter.
                this.mAppCenter.setCallMicVol(callID, vol);
            });
            thr.Name = "THREAD_CALL_MIC_LEVEL";
            thr.Start();
        }

        public void CallVideoStart(string callID)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.requestStartVideo(callID);
            });
            thr.Name = "THREAD_CALL_VIDEO_START";
            thr.Start();
        }

        public void CallVideoStop(string callID)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.requestStopVideo(callID);
            });
            thr.Name = "THREAD_CALL_VIDEO_STOP";
            thr.Start();
        }
        public void VoicemailDelete(String messId)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.SendDeleteVoicemail(messId);
            });
            thr.Name = "THREAD_SEND_DELETE_VOICEMAIL";
            thr.Start();
        }
        public void SendSubscribe()
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.sendSubscribe(0);
            });
            thr.Name = "THREAD_SEND_SUBSCRIBE";
            thr.Start();
        }
        public void sendVoicemailUpdate()
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.sendVoicemailUpdate();
            });
            thr.Name = "THREAD_SEND_VOICEMAILUPDATE";
            thr.Start();
        }
        public void SendMessage(ChatMessage chm)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.sendSMS(chm, 0);
            });
            thr.Name = "THREAD_SEND_MESSAGE";
            thr.Start();
        }
        public void SendSMS(ChatMessage chm)
        {
            Thread thr = new Thread(() =>
            {
                this.mAppCenter.sendSMS(chm, 1);
                // Same send as SendMessage but with 1 as the second argument. The balance refresh
                // follows on the same thread after sendSMS returns.
                this.mBalanceMan.UpdateAccontBalance();
            });
            thr.Name = "THREAD_SEND_SMS";
            thr.Start();
        }

        public void SendDTMF(string callID, string dtmf)
        {
            Thread thr = new Thread(() =>
            {
                // Sends one digit per call in string order, all on one thread, so the digits of a
                // string go out in sequence. An empty string sends nothing.
                for (int charcount = 0; charcount < dtmf.Length; charcount++)
                {
                    this.mAppCenter.sendDTMF(callID, dtmf[charcount]);
                }
            });
            thr.Name = "THREAD_SEND_DTMF";
            thr.Start();
        }

        public void SuccessfullLoginPostAction()
        {
            // level volume
            this.setVolLevel(100);

            List<IntStrData> items = mAppCenter.AppConf.GetAudioCodecs();
            // Each audio codec gets its priority from the first name fragment it contains, tested
            // upper-cased in the order OPUS 128, G729 96, AMR 64, PCMU 32, PCMA 16, and 0
            // otherwise. For example, "opus/48000" gets 128 and "speex" gets 0.
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].Name.ToUpper().Contains("OPUS"))
                {
                    mAppCenter.AppConf.SetAudioCodecPriority(items[i].Name, 128);
                }
                else if (items[i].Name.ToUpper().Contains("G729"))
                {
                    mAppCenter.AppConf.SetAudioCodecPriority(items[i].Name, 96);
                }
                else if (items[i].Name.ToUpper().Contains("AMR"))
                {
                    mAppCenter.AppConf.SetAudioCodecPriority(items[i].Name, 64);
                }
                else if (items[i].Name.ToUpper().Contains("PCMU"))
                {
                    mAppCenter.AppConf.SetAudioCodecPriority(items[i].Name, 32);
                }
                else if (items[i].Name.ToUpper().Contains("PCMA"))
                {
                    mAppCenter.AppConf.SetAudioCodecPriority(items[i].Name, 16);
                }
                else
                {
                    mAppCenter.AppConf.SetAudioCodecPriority(items[i].Name, 0);
                }
            }
            items = mAppCenter.AppConf.GetAudioCodecs();

            List<IntStrData> videoItems = mAppCenter.AppConf.GetVideoCodecs();
            // Video codecs follow the same first-match, upper-cased test: VP8 gets 128, H264 gets
            // 64 and every other codec gets 0.
            for (int i = 0; i < videoItems.Count; ++i)
            {
                if (videoItems[i].Name.ToUpper().Contains("VP8"))
                {
                    mAppCenter.AppConf.SetVidCodecPriority(videoItems[i].Name, 128);
                }
                else if (videoItems[i].Name.ToUpper().Contains("H264"))
                {
                    mAppCenter.AppConf.SetVidCodecPriority(videoItems[i].Name, 64);
                }
                else
                {
                    mAppCenter.AppConf.SetVidCodecPriority(videoItems[i].Name, 0);
                }
            }
        }

        public void getVolLevel(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                // Scales the level back by 100, and the int cast truncates, so 0.749 yields 74.
                int vol = (int)(mAppCenter.AppConf.GetVolLevel() * 100f);
                // The value reaches the caller through callSipClientCallback, so it arrives on
                // this worker thread and only while a client is registered.
                callSipClientCallback(cli, callback, vol);
            });
            thr.Name = "THREAD_GET_VOL_LEVEL";
            thr.Start();
        }

        public void StartCallAudioRecording(PelneDexModelClient cli, String callId, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                // The file name is six hex characters taken from index 3 of a new GUID's 32-digit
                // form, giving a name such as "3f9a1c.wav" in the Rec folder set at login. The
                // path goes to the callback after recording has started.
                String recFilePath = Path.Combine(this.mAppData.AppPathRec, Guid.NewGuid().ToString("N").Substring(3, 6) + ".wav");
                this.mAppCenter.CallRecordStart(callId, false, recFilePath, false);
                callSipClientCallback(cli, callback, recFilePath);
            });
            thr.Name = "THREAD_CALL_START_AUDIO_RECORDING";
            thr.Start();
        }

        public void StartCallVideoRecording(PelneDexModelClient cli, String callId, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                // In-call video recordings use .avi, while the call-free video recording below
                // uses .mp4.
                String recFilePath = Path.Combine(this.mAppData.AppPathRec, Guid.NewGuid().ToString("N").Substring(3, 6) + ".avi");
                this.mAppCenter.CallRecordStart(callId, true, recFilePath, false);
                callSipClientCallback(cli, callback, recFilePath);
            });
            thr.Name = "THREAD_CALL_START_VIDEO_RECORDING";
            thr.Start();
        }

        public void StartNoCallAudioRecording(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                String recFilePath = Path.Combine(this.mAppData.AppPathRec, Guid.NewGuid().ToString("N").Substring(3, 6) + ".wav");
                // Recording without a call takes only the file path; the path is reported back the
                // same way as for in-call recordings.
                this.mAppCenter.NoCallRecordStart(recFilePath);
                callSipClientCallback(cli, callback, recFilePath);
            });
            thr.Name = "THREAD_NO_CALL_START_AUDIO_RECORDING";
            thr.Start();
        }

        public void StartNoCallVideoRecording(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                String recFilePath = Path.Combine(this.mAppData.AppPathRec, Guid.NewGuid().ToString("N").Substring(3, 6) + ".mp4");
                this.mAppCenter.NoCallRecordVideoStart(recFilePath);
                callSipClientCallback(cli, callback, recFilePath);
            });
            thr.Name = "THREAD_NO_CALL_START_VIDEO_RECORDING";
            thr.Start();
        }

        public void getSelectedAudioSourceDev(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                int selecteAudioSourceDevice = this.mAppCenter.AppConf.GetAudioInID();
                callSipClientCallback(cli, callback, selecteAudioSourceDevice);
            });
            thr.Name = "THREAD_GET_SELECTED_AUDIO_SOURCE_DEV";
            thr.Start();
        }

        public void getSelectedAudioSinkDev(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                int selecteAudioSinkDevice = this.mAppCenter.AppConf.GetAudioOutID();
                callSipClientCallback(cli, callback, selecteAudioSinkDevice);
            });
            thr.Name = "THREAD_GET_SELECTED_AUDIO_SINK_DEV";
            thr.Start();
        }

        public void getSelectedVideoDev(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                int selectedVideoDevice = this.mAppCenter.AppConf.GetWebcamID();
                callSipClientCallback(cli, callback, selectedVideoDevice);
            });
            thr.Name = "THREAD_GET_SELECTED_VIDEO_DEV";
            thr.Start();
        }

        public void getAudioSourceDevs(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                Dictionary<int, string> audioSourceDevices = new Dictionary<int, string>();
                List<IntStrData> micIds = this.mAppCenter.AppConf.EnumAudioMicDevices();
                for (int i = 0; i < micIds.Count; ++i)
                {
                    // Builds an ID-to-name map from the enumerated microphones and passes it to
                    // the callback once the list is complete.
                    audioSourceDevices.Add(micIds[i].ID, micIds[i].Name);
                }
                callSipClientCallback(cli, callback, audioSourceDevices);
            });
            thr.Name = "THREAD_GET_AUDIO_SOURCE_DEVS";
            thr.Start();
        }

        public void getAudioSinkDevs(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                Dictionary<int, string> audioSinkDevices = new Dictionary<int, string>();
                List<IntStrData> outIds = this.mAppCenter.AppConf.EnumAudioOutDevices();

                for (int i = 0; i < outIds.Count; ++i)
                {
                    // Output devices are gathered into the same kind of ID-to-name map as the
                    // microphones.
                    audioSinkDevices.Add(outIds[i].ID, outIds[i].Name);
                }
                callSipClientCallback(cli, callback, audioSinkDevices);
            });

            thr.Name = "THREAD_GET_AUDIO_SINK_DEVS";
            thr.Start();
        }

        public void getVideoDevs(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                Dictionary<int, string> videoDevices = new Dictionary<int, string>();
                List<IntStrData> videoIds = this.mAppCenter.AppConf.EnumVideoDevices();
                for (int i = 0; i < videoIds.Count; ++i)
                {
                    // Webcams are mapped by ID in the same way before the callback runs.
                    videoDevices.Add(videoIds[i].ID, videoIds[i].Name);
                }

                this.callSipClientCallback(cli, callback, videoDevices);

            });

            thr.Name = "THREAD_GET_VIDEO_DEVS";
            thr.Start();
        }

        public void GetAudioSourceLevel(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                // The microphone level is scaled by 100 in double precision and truncated to a
                // whole percentage.
                int audioSourceLevel = (int)(mAppCenter.AppConf.GetMicLevel() * 100d);

                this.callSipClientCallback(cli, callback, audioSourceLevel);
            });
            thr.Name = "THREAD_GET_AUDIO_SOURCE_LEVEL";
            thr.Start();
        }

        public void GetAudioSinkLevel(PelneDexModelClient cli, System.Action<object> callback)
        {
            Thread thr = new Thread(() =>
            {
                int audioSinkLevel = (int)(this.mAppCenter.AppConf.GetVolLevel() * 100d);

                this.callSipClientCallback(cli, callback, audioSinkLevel);
            });
            thr.Name = "THREAD_GET_AUDIO_SINK_LEVEL";
            thr.Start();
        }
        #endregion

        public void NotifyAppClosing()
        {
            // Setting the flag first lets both watcher loops exit on their next pass. The SIP
            // shutdown then runs on a named thread.
            this.isClosing = true;
            Thread thr = new Thread(ShutDownSipThr);
            thr.Name = "THREAD_SHUT_DOWN_SIP";
            thr.Start();
        }
    }
}
