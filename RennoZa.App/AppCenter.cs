using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.Drawing;
using System.Threading;
using System.Data;
using System.Linq;

using SipEngine;

using RennoZa.Common;
using RennoZa.Common.Chat;
using RennoZa.Common.Contacts;
using RennoZa.Common.History;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Logger;
using RennoZa.Common.CondReq;
using RennoZa.Common.Interfaces;

using RennoZa.App.DataTypes;
using RennoZa.App.Interfaces;
using RennoZa.App.Enums;

using System.IO;

using System.Net;
using System.Net.Sockets;

using System.Drawing.Imaging;
using RennoZa.Common.Enumerations;
using RennoZa.Common.SQLite3;
using System.Diagnostics.CodeAnalysis;
using System.Collections;


namespace RennoZa.App
{
    /// <summary>
    /// Class <c>AppCenter</c> is intented to provide encapsulation 
    /// of SipEngine.ClassPhone class inside the application
    /// Only one object of this class may be created (singleton pattern is used)
    /// main upplication logic is encapsulated here
    /// </summary>
	public class AppCenter : IDisposable
	{
	//##################### start data and stuff that surrounds it ##################		

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool SystemParametersInfo(
        int uAction,
        int uParam,
        ref int lpvParam,
        int flags);

    /// <summary>
    /// Overload with a bool out-parameter. GetScreenSaverActive and GetScreenSaverRunning use it so
    /// that the queried flag is written straight into a local bool.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool SystemParametersInfo(
        int uAction,
        int uParam,
        ref bool lpvParam,
        int flags);

    /// <summary>
    /// Queues a window message and returns without waiting for the target window to handle it. The
    /// screen-saver code uses it to send WM_CLOSE.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern int PostMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

    /// <summary>
    /// KillScreenSaver opens a desktop by name with the read and write object rights OR-ed
    /// together. A zero handle means it could not be opened, and that method then falls back to the
    /// foreground window.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr OpenDesktop(string hDesktop, int Flags, bool Inherit, uint DesiredAccess);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern bool CloseDesktop(IntPtr hDesktop);

    /// <summary>
    /// Callback signature for EnumDesktopWindows. Returning true lets the enumeration move on to
    /// the next window.
    /// </summary>
    delegate bool EnumDesktopWindowsProc(IntPtr hDesktop, IntPtr lParam);

    /// <summary>
    /// Walks every top-level window of the opened desktop and calls the callback for each one.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern bool EnumDesktopWindows(IntPtr hDesktop, EnumDesktopWindowsProc callback, IntPtr lParam);

    /// <summary>
    /// Lets the enumeration callback skip hidden windows so that only visible ones get a close
    /// request.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern bool IsWindowVisible(IntPtr hWnd);

    /// <summary>
    /// Public because callers outside the class can also read the foreground window.
    /// KillScreenServerIfActive compares it with mainWindowPtr.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr GetForegroundWindow();

    /// <summary>
    /// Sizes both accConfig and appAccInfo. Account ids returned by the engine are used directly as
    /// indexes into these arrays, so every id has to be below this count.
    /// </summary>
    const int PJSUA_MAX_ACC = 8;

    const int SPI_GETSCREENSAVERACTIVE = 16;
    const int SPI_GETSCREENSAVERRUNNING = 114;
    const int SPIF_SENDWININICHANGE = 0x02;
    /// <summary>
    /// Access rights combined when KillScreenSaver opens the screen-saver desktop, so that its
    /// windows can be listed and closed.
    /// </summary>
    const uint DESKTOP_WRITEOBJECTS = 0x0080;
    const uint DESKTOP_READOBJECTS = 0x0001;
    /// <summary>
    /// Message posted to each visible screen-saver window, or to the foreground window, to ask it
    /// to close.
    /// </summary>
    const int WM_CLOSE = 0x10;

    /// <summary>
    /// Engine calls that return an int status are compared with this value. Zero means success;
    /// anything else is handled as a failure by the code here.
    /// </summary>
    private static int PJ_SUCCESS = 0;

    /// <summary>
    /// Set once by Initialize and returned by Instance. Before Initialize runs, Instance is null,
    /// and IsTMeetingApply uses that to do nothing during construction.
    /// </summary>
    private static AppCenter instance;

    /// <summary>
    /// Engine wrapper. InitializePhone creates it (again on Reinitialize) and binds its callbacks,
    /// and PhoneDeinitialize disposes it and sets it to null, which is why several members check it
    /// for null before use.
    /// </summary>
    private ClassPhone phone;
    /// <summary>
    /// Application settings object. It receives this instance in its constructor and reads and
    /// saves through the per-user data store.
    /// </summary>
    private AppConfObj appConf;
    /// <summary>
    /// Live account configurations indexed by the account id that Phone.AddAccount returns. A null
    /// slot means no account at that index, and GetSipAccountID, RemoveAllAccounts and the getters
    /// rely on that.
    /// </summary>
    private PjsuaAccConfig[] accConfig;
    /// <summary>
    /// Account being put together before login. AllocateTempAccount creates it, the parameterless
    /// setters edit it, and DoLogin() and LoginWebAPI register it.
    /// </summary>
    private PjsuaAccConfig tempAccConfig;
    /// <summary>
    /// Credentials that AllocateTempAccount adds to tempAccConfig. The parameterless credential
    /// setters such as setData and setRealm write to this object.
    /// </summary>
    private PjsipCredInfo tempAccCredentials;
    /// <summary>
    /// Second account being put together, edited by the Offnet setters and registered by
    /// LoginWebAPI after tempAccConfig.
    /// </summary>
    private PjsuaAccConfig tempAccOffnetConfig;
    /// <summary>
    /// Credentials that AllocateTempOffnetAccount adds to tempAccOffnetConfig. The Offnet
    /// credential setters write here.
    /// </summary>
    private PjsipCredInfo tempAccOffnetCredentials;

    /// <summary>
    /// Background thread that runs PerformServer, started by StartRemoteAccessServer.
    /// </summary>
    private Thread serverThread;
    /// <summary>
    /// Writer on the socket of the client accepted by StartServer. It stays null until a client
    /// connects.
    /// </summary>
    private StreamWriter serverStreamWriter;
    /// <summary>
    /// Reader on the same accepted socket. PerformServer reads one line at a time from it.
    /// </summary>
    private StreamReader serverStreamReader;
    /// <summary>
    /// Listener created by StartServer on all interfaces. PerformServer stops it and calls
    /// StartServer again after a read or write error.
    /// </summary>
    private TcpListener tcpServerListener;

    /// <summary>
    /// Profile currently in use. getUserDataFromFile and putUserData copy it from usersDB.UserData,
    /// and getUserDataFromConfig rebuilds it from an account configuration and writes it back.
    /// </summary>
    public UserDef userData;
    /// <summary>
    /// Cached list of user names in the users database. getDbUsersList empties it and fills it
    /// again on each call.
    /// </summary>
    public List<string> dbUsersList;

    /// <summary>
    /// Template recorder shared by the calls being recorded. CallRecordStart creates it,
    /// CallRecordAdd copies it into conference members, and updateHistoryCallState clears it once
    /// an ended call's recorder was marked for destruction.
    /// </summary>
    private RecordingDataItem recorder;
    /// <summary>
    /// Users database in mainDataFolder. The constructor opens it, and it also holds the appData
    /// key/value table.
    /// </summary>
    private SQLite3Users usersDB;
    /// <summary>
    /// Per-user contacts store. InitializeDBs opens it on the same UserData.db file as the other
    /// per-user stores.
    /// </summary>
    private SQLite3Contacts contactsDB;
    /// <summary>
    /// Per-user call history store. It shares the UserData.db file in dataFolder with the contacts,
    /// chat and app data stores.
    /// </summary>
    private SQLite3History historyDB;
    private SQLite3Chat chatDB;
    /// <summary>
    /// Per-user settings store. It is internal so that other types in the assembly can reach it;
    /// DropSettings and ImportSettings act on it.
    /// </summary>
    internal SQLite3UserAppData appDataDB;
    /// <summary>
    /// Avatar and thumbnail data for the local user. Reinitialize replaces it with a new, empty
    /// object.
    /// </summary>
    private AppUserData appUserData;

    /// <summary>
    /// Per-user folder, mainDataFolder combined with the user id, set through setDataFolder.
    /// UserData.db and the Recordings folders are created under it.
    /// </summary>
    public string dataFolder;
    public string applicationName;
    /// <summary>
    /// Root data folder, the application name under the roaming ApplicationData folder. users.db
    /// lives here and each user's folder sits below it.
    /// </summary>
    public string mainDataFolder;
    /// <summary>
    /// Folder for log files, the logs subfolder of the roaming data folder. setLogDataFolder passes
    /// it on to the engine.
    /// </summary>
    public string logDataFolder;
    /// <summary>
    /// Folder the executable started from, recorded here and passed to the engine by setAppFolder.
    /// </summary>
    public string appFolder;

    /// <summary>
    /// Optional lookup for known contacts. When it is null, call and voicemail handling fall back
    /// to built-in unknown contacts.
    /// </summary>
    private IContactFinder mContactFinder;
    /// <summary>
    /// Meeting mode. Changing it through the IsTMeeting property also updates the engine flag. It
    /// changes the recording file extension, suppresses notifications after volume and mute
    /// changes, and enables the welcome-video features.
    /// </summary>
    private bool isTMeeting;
    /// <summary>
    /// Registration state for each account, indexed like accConfig. Slots start null; Reinitialize
    /// fills every slot, while AddAccountInfo and appStateNotify fill single slots.
    /// </summary>
    protected AppAccInfo[] appAccInfo;
    /// <summary>
    /// Full status views, each reached on its own form thread by appStateNotify. Duplicates are
    /// refused when adding.
    /// </summary>
    private List<IViewAppStatus> appStatusListeners;

    /// <summary>
    /// Name of the recording started without a call. It is non-empty while such a recording runs:
    /// NoCallRecordStart refuses to start while it is set, and NoCallRecordStop clears it.
    /// </summary>
    private string recFileName;
    /// <summary>
    /// WAV players started by WAVfilePlay. WAVfilePlay creates the list on first use, and
    /// WavPlayEndedD removes an entry when the engine reports that its playback ended.
    /// </summary>
    private List<WavPlayerData> playersList;

    /// <summary>
    /// Single close-request listener. addAppCloseNotifyListener replaces it rather than adding to a
    /// list.
    /// </summary>
    private IViewCloseAppNotify appForceCloseListener;
    /// <summary>
    /// Single view told about contacts added or removed outside the application. It is set through
    /// ContactChangedConnector.
    /// </summary>
    private IViewContact contactChangedConnector;
    /// <summary>
    /// Single view for alerts, message-waiting, DTMF, long-operation and welcome-video
    /// notifications. getDestIndex also asks it to choose a destination index.
    /// </summary>
    private IViewOtherNotifications otherNotificationsI;
    
    //************************** start from current call ***************************************************
    private List<IViewCallStateShort> callStateShortListeners = new List<IViewCallStateShort>();
    /// <summary>
    /// Every call known to the application, keyed by call_id. callStatePreAction adds new calls,
    /// and callStatePostAction or checkCallExists removes them. Engine callbacks, the queue worker,
    /// EndCall threads, the condition thread and UI calls all read this dictionary.
    /// </summary>
    private Dictionary<string, AppCallInfo> ciTable;
    /// <summary>
    /// call_ids of the calls joined to the local conference, in the order they joined. ConfAddCall
    /// and ConfRemCall first drop any id that is no longer in ciTable.
    /// </summary>
    private List<string> confTable;
    /// <summary>
    /// Contact chosen by the UI before dialing, keyed by ContactExtractor.Ident.
    /// getCallInitiationContact uses an entry once and then removes it.
    /// </summary>
    private Dictionary<string, Contact> newCallContact;
    private Dictionary<string, Contact> newMessContact;

    /// <summary>
    /// Serializes processCallState. It runs on the engine thread, the queue worker and the threads
    /// started by EndCall, and all of them modify ciTable and confTable.
    /// </summary>
    private Mutex callStateMutex = new Mutex();

    /// <summary>
    /// Full call views. Each is called through its TheStatusForm when that form needs Invoke,
    /// unless the view sets ForceNoInvoke.
    /// </summary>
    private List<IViewCallState> callStateListeners;

    /// <summary>
    /// Full chat views. Each is reached through TheChatForm, with Invoke when that form needs it.
    /// </summary>
    private List<IViewChatMessage> connectChatMessage;

    /// <summary>
    /// Outgoing messages waiting for the engine's result, keyed by the token they were sent with.
    /// ChatMessegeFinishedDelegate removes an entry and sets its status.
    /// </summary>
    protected Dictionary<int, ChatMessage> tempSmsList;
    /// <summary>
    /// Token given to the engine with each message. sendSMS(ChatMessage) increments it, stores the
    /// message under the new value, and sendSMS(strings) then sends that same value. Example: token
    /// 4 becomes 5, the message is stored under 5, and a later result for 5 finds it.
    /// </summary>
    private int smsToken = 0;

    /// <summary>
    /// Short chat views, called directly on the notifying thread.
    /// </summary>
    private List<IViewChatMessageShort> chatMessageShortListeners = new List<IViewChatMessageShort>();

    /// <summary>
    /// Real-time text received in the current segment. NewChatMessageRtDelegate edits it one
    /// character at a time.
    /// </summary>
    private string chatRtBufferRx = "";
    /// <summary>
    /// Earlier received segments. ChatRtClear(false) moves the current segment here, and
    /// ChatRtFormatToString empties it after building the transcript.
    /// </summary>
    private string chatRtBufferRxForHistory = "";
    /// <summary>
    /// Typed text of the current segment. ChatRtSendMessage replaces it with the caller's full
    /// accumulated text instead of appending to it.
    /// </summary>
    private string chatRtBufferTx = "";
    /// <summary>
    /// Earlier sent segments, kept for the transcript in the same way as the received ones.
    /// </summary>
    private string chatRtBufferTxForHistory = "";
    /// <summary>
    /// Characters waiting for the next SIP instant message. addSipIM appends to it, and
    /// sendSipIM(String) sends it when a chat call exists and then empties it either way.
    /// </summary>
    private string chatRtOneTimeBufferTx = "";
    /// <summary>
    /// Created by RTStartTimer and set back to null by RTStopTimer. Each tick flushes the pending
    /// SIP characters. As a Windows Forms timer, it ticks on the thread that created it.
    /// </summary>
    System.Windows.Forms.Timer rtTimer = null;
    /// <summary>
    /// Created by BOMStartTimer. Every tick asks sendT140BOM to send the encoding marker again.
    /// </summary>
    System.Windows.Forms.Timer bomTimer = null;
    /// <summary>
    /// Sender of the last real-time text. ChatRtFormatToString uses it as the label of the received
    /// part.
    /// </summary>
    private string chatRtAddrFrom = "";
    /// <summary>
    /// Stored flag, exposed through ChatSaveAfterCall.
    /// </summary>
    private Boolean chatSaveAfterCall = true;
    /// <summary>
    /// Engine id of the call carrying real-time text, or -1 when there is none. SetActiveChatCallId
    /// does not replace one active id with another.
    /// </summary>
    private int chatCallId = -1;

    /// <summary>
    /// Set true when the chat call is cleared and false when an empty message arrives. It is only
    /// stored here and exposed through WaitWithRTP.
    /// </summary>
    private Boolean waitWithRTP = true;

    /// <summary>
    /// Serializes NewChatMessageRtDelegate, so that real-time text arriving on different threads
    /// edits the received buffers one at a time.
    /// </summary>
    private object chatRtDataLock = new object();


    /// <summary>
    /// Engine call ids whose ringtone was started. Starting is skipped when the id is already
    /// listed, and respondToState stops the ringtone only for listed ids.
    /// </summary>
    private List<int> ringList = new List<int>();
    /// <summary>
    /// Engine call ids whose ringback tone was started, kept in the same way as ringList.
    /// </summary>
    private List<int> ringbackList = new List<int>();

    
 

    /// <summary>
    /// Public country code field. Nothing in this class reads it.
    /// </summary>
    public string CountryIso="";

    //************************* end from current call ***************************************************

    //************************* start connect video ***************************************************

    private List<IViewConnectVideoShort> videoShortListener = new List<IViewConnectVideoShort>();

    /// <summary>
    /// Handle of the main window, set by SetMainWindowPtr. KillScreenServerIfActive does nothing
    /// while this window is in front.
    /// </summary>
    private IntPtr mainWindowPtr = IntPtr.Zero;

    /// <summary>
    /// Application name, set by SetApplicationName.
    /// </summary>
    private String mainApplicationName = "";

    //************************* end connect video ***************************************************
    //************************* start App staus ***************************************************
    private List<IViewAppStatusShort> appStatusShortListeners = new List<IViewAppStatusShort>();

    /// <summary>
    /// Serializes appStatePreAction across the engine's registration callbacks.
    /// </summary>
    private Mutex regStateMut = new Mutex();

    /// <summary>
    /// Base of the generated welcome-recording names. GetWelcomeRecDefName appends 1, 2, … to it.
    /// </summary>
    private string fileDefNameTemplPrefix = @"WelcomeVideo";
    //************************* end App staus ***************************************************
    //************************* start Presence ***************************************************
    private IViewPresence presenceListener;
    /// <summary>
    /// Short presence views, called directly with each received presence line.
    /// </summary>
    private List<IViewPresenceShort> presenceShortListeners = new List<IViewPresenceShort>();
    //************************* end Presence ***************************************************

    //************************* start call state queue ***************************************************

    bool aciThreadRunning=false ;
    /// <summary>
    /// Worker created by startAciThread. The running flag above, changed under lock(this), tells
    /// startAciThread whether a worker is already draining the queue.
    /// </summary>
    Thread   aciThread = null ;

    /// <summary>
    /// Pending call, update and video requests, filled by the Queued methods and drained in order
    /// by aciThreadWork.
    /// </summary>
    Queue<CallStateQueueDef> aciQueue = new Queue<CallStateQueueDef>();
    /// <summary>
    /// Public flag, true while the queue worker handles one request.
    /// </summary>
    public bool threadedProcessing = false;
    public DataTable appDataTable;

    //************************* end call state queue ***************************************************

    //************************* start history ***************************************************
    private IViewHistory historyListener;
    /// <summary>
    /// Short history views, called directly with each finished history entry.
    /// </summary>
    private List<IViewHistoryShort> historyShortListeners = new List<IViewHistoryShort>();


    //************************* end history ***************************************************

    //************************* start conditions ***************************************************

    private bool  conditionsEnabled = false;
    /// <summary>
    /// Set by DisableConditions. startCondThread checks it once per 50 ms pass and leaves its loop
    /// when it is true.
    /// </summary>
    private bool  conditionsRequestStop = false;
    /// <summary>
    /// Conditions waiting to be taken up by the worker. It is null until EnableConditions, so
    /// calling the addCondition methods earlier tries to lock a null reference and throws.
    /// </summary>
    private Queue<CallConditionDef> condWaitQueue = null;
    /// <summary>
    /// Working list of conditions. Only the condition thread reads and modifies it.
    /// </summary>
    private List<CallConditionDef> condList = null;
    /// <summary>
    /// Thread running startCondThread, created by each EnableConditions call that turns conditions
    /// on.
    /// </summary>
    Thread condThread = null;

    //************************* end conditions ***************************************************


    private AppCenter() {
            // Logging is set up only when a positive level follows --debug on the command line;
            // otherwise the level stays 0.
            int debugLevel = GetDebugLevelFromCommandLineArguments();
            if (debugLevel > 0) CommonLogger.Setup(debugLevel);

            // The engine is created before the folders are set. IsTMeetingApply, called inside
            // InitializePhone, returns early at this point because instance is assigned only after
            // this constructor finishes.
            InitializePhone(debugLevel);

			appUserData = new AppUserData();
			// The array holds only null slots until accounts or Reinitialize fill it.
			appAccInfo = new AppAccInfo[PJSUA_MAX_ACC];

            applicationName = Application.ProductName;
            string appDataPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    applicationName) ;
            
            // setMainDataFolder must run before InitializeUsersDB below, which builds the users.db
            // path from mainDataFolder.
            setAppFolder(Application.StartupPath) ;
            setMainDataFolder(appDataPath) ;
            setLogDataFolder(System.IO.Path.Combine(appDataPath, "logs")) ;

            InitializeUsersDB(); // datafolder is setup

			// Account slots start empty. AddAccount and AddAccountInfo fill them at the index the
			// engine returns.
			accConfig = new PjsuaAccConfig[PJSUA_MAX_ACC];

            appConf = new AppConfObj(this);
            appStatusListeners = new List<IViewAppStatus>();
            callStateListeners = new List<IViewCallState>();
            // The video view list is created here even though its field is declared further down.
            connectVideoListener = new List<IViewConnectVideo>();
            connectChatMessage = new List<IViewChatMessage>();
            
            ciTable = new Dictionary<string, AppCallInfo>();
            confTable = new List<string>();
            newCallContact = new Dictionary<string, Contact>();
            newMessContact = new Dictionary<string, Contact>();
            tempSmsList = new Dictionary<int, ChatMessage>();

            // isTMeeting is still false here, so the defaults are those of the normal mode.
            appConf.MakeDefault(IsTMeeting);	
		} // private AppCenter()

    #region Startup shortcut

    /// <summary>
    /// Startup-folder shortcut path named after the product. The path is built from
    /// Environment.SpecialFolder.Startup.
    /// </summary>
    private static string getStartupShortcutFilename()
        {
        return System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                Application.ProductName) + ".lnk";
        }

    /// <summary>
    /// Creates a .lnk in the Startup folder that points at pShortcutName. It returns true only when
    /// the shortcut was created now; it does nothing when the shortcut already exists or the source
    /// file is missing.
    /// </summary>
    public bool CopyShortcutToAllUsersStartupFolder(string pShortcutName)
        {
        bool copied = false;
        FileInfo sourceFile = new FileInfo(pShortcutName);
        FileInfo targetFile = new FileInfo(getStartupShortcutFilename());
        if (!targetFile.Exists && sourceFile.Exists)
            {
            // Creates the COM object for the given CLSID and casts it to WshShell, which is then
            // used to write the shortcut file.
            IWshRuntimeLibrary.WshShell shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            IWshRuntimeLibrary.IWshShortcut shortcut =
                    (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(targetFile.FullName);
            shortcut.TargetPath = pShortcutName;
            shortcut.Save();
            copied = true;
            }
        return copied;
        }

    /// <summary>
    /// True when the Startup shortcut built by getStartupShortcutFilename exists.
    /// </summary>
    public bool doesShortcutExistInAllUsersStartupFolder()
        {
        return File.Exists(getStartupShortcutFilename());
        }

    /// <summary>
    /// Builds the same path as getStartupShortcutFilename. If deleting fails, a message box reports
    /// it and the method returns false.
    /// </summary>
    public bool RemoveShortcutFromAllUsersStartupFolder()
        {
        bool removed = false;
        string shortcutPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                Application.ProductName) + ".lnk";
        if (File.Exists(shortcutPath))
            {
            try
                {
                File.Delete(shortcutPath);
                removed = true;
                }
            catch (Exception ex)
                {
                MessageBox.Show(
                    String.Format("Unable to remove this application from the Startup list.  Administrative privledges are required to perform this operation.\n\nDetails: SecurityException: {0}", ex.Message),
                    "Update Startup Mode", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        return removed;
        }

    #endregion Startup shortcut

    public void InitializeDBs()
        {
        // ********** userdata **********
        string fPath = System.IO.Path.Combine(dataFolder, "UserData.db");
        // dataFolder must already point at the user's folder (CheckDataFile or InitUserProfile set
        // it), because all four stores below open UserData.db in that folder.
        appDataDB = SQLite3UserAppData.getInstance();
        appDataDB.setFile(fPath);
        appDataDB.Initialize();
        appDataDB.initializeTables();

        // ********** contacts **********
        contactsDB = RennoZa.Common.Contacts.SQLite3Contacts.getInstance();
        contactsDB.setFile(fPath);
        contactsDB.Initialize();
        contactsDB.initializeTables();

        // ********** history **********
        historyDB = RennoZa.Common.History.SQLite3History.getInstance();
        historyDB.setFile(fPath);
        historyDB.Initialize();
        historyDB.initializeTables();

        // ********** chat **********
        chatDB = SQLite3Chat.getInstance();
        chatDB.setFile(fPath);
        chatDB.Initialize();
        chatDB.initializeTables();

        }

    /// <summary>
    /// Returns the index of the first accConfig slot whose UserID equals route, or -1. Example:
    /// slots [null, "a@b"] give 1 for "a@b". Because the index is the engine account id, the result
    /// can be passed straight to the engine.
    /// </summary>
    public int GetSipAccountID(string route)
        {
        int id = 0;
        foreach (var cfg in accConfig)
            {
            if (cfg != null && (String.Compare(route, cfg.UserID) == 0))
                {
                return id;
                }
            id++;
            }
        return (-1);
        }

    /// <summary>
    /// Reads the tunnel list of the current profile. An index outside that list throws.
    /// </summary>
    public string GetTunnelUrl(int tunnelNo)
        {
        return userData.Tunnel[tunnelNo].Server;
        }

    /// <summary>
    /// Builds an account from a stored profile: user name, password, first server, authorization
    /// name and, when present, tunnel tunnelNo. DoLogin then fills most fields again from the users
    /// database, initializes the stack and registers the account. Any exception, such as a missing
    /// server entry or a bad port, is swallowed and the caller is not told.
    /// </summary>
    public void AddAccount(UserDef userDef, int tunnelNo = 0)
        {

        try
            {
            PjsuaAccConfig account;
            PjsipCredInfo credentials;
            account = new PjsuaAccConfig();
            credentials = new PjsipCredInfo();

            
            setUsername(userDef.UserName, ref account, ref credentials);
            account.cred_info.Add(credentials);
            // cred_count is kept equal to the number of entries in cred_info.
            account.cred_count++;
            setData(userDef.Password, ref credentials);
            AppConf.RememberPassword=true;
            setDomain(userDef.Server[0].Server, ref account);
            setDomainPort(userDef.Server[0].Port, ref account);
            setDomainEnabled(true, ref account);
            setAuthorization(userDef.Authorization, ref credentials);

            // Both lists need an entry at index tunnelNo. Example: tunnelNo 1 needs at least two
            // tunnels and two SIP tunnel servers.
            if (userDef.Tunnel != null && userDef.TunnelSip != null
                && userDef.Tunnel.Count() >= tunnelNo + 1 && userDef.TunnelSip.Count() >= tunnelNo + 1)
                {
                var tunnelConfig = new PjTunnelConfig();
                tunnelConfig.srvIpAddr = userDef.Tunnel[tunnelNo].Server;
                // Convert.ToUInt16 throws for a port that is not a number or is above 65535, and
                // the outer catch then abandons the account.
                tunnelConfig.srvPort = Convert.ToUInt16(userDef.Tunnel[tunnelNo].Port);

                tunnelConfig.srvSipIpAddr = userDef.TunnelSip[tunnelNo].Server;
                tunnelConfig.srvSipPort = Convert.ToUInt16(userDef.TunnelSip[tunnelNo].Port);

                // The registrar used inside the tunnel is the profile's first server.
                tunnelConfig.registrarDnsAddr = userDef.Server[0].Server;
                tunnelConfig.registrarPort = Convert.ToUInt16(userDef.Server[0].Port);

                account.use_tunnel = true;
                account.tunnelCfg = tunnelConfig;
                }

            DoLogin(ref account);
            }
            catch { }
        }

    /// <summary>
    /// Does nothing when no account has this UserID.
    /// </summary>
    public void SetDefaultAccount(string sipAddress)
        {
        var accountId = GetSipAccountID(sipAddress);
        if (accountId >= 0)
            {
            phone.SetAccountAsDefault(accountId);
            }
        }

    /// <summary>
    /// Changes only the stored profile's first-server Enabled flag and writes it back. Any account
    /// already registered is not touched.
    /// </summary>
    public void ChangeAccountState(string userID, bool state = true)
        {
        var userData = Instance.getUserDataFromFile(userID);
        userData.Server[0].Enabled = state;
        usersDB.writeUserDbData(userData);
        }

    /// <summary>
    /// A registered account is refreshed with the new state. An absent one is added from its stored
    /// profile only when state is true, so asking to disable an unknown account does nothing.
    /// Errors are swallowed.
    /// </summary>
    public void AccountRefreshState(string userID, bool state = true, int tunnelNo = 0)
        {
        try
            {
            var accountID = GetSipAccountID(userID);
            if (accountID >= 0)
                {
                phone.RefreshAccount(accountID, state);
                }
            else
                {
                if (state)
                    {
                    AddAccount(Instance.getUserDataFromFile(userID), tunnelNo);
                    }
                }
            }
            catch { }
        }

    /// <summary>
    /// RemoveAccount ignores -1, so an account that is not registered yet is simply added.
    /// </summary>
    public void AccountReInitialize(string userID, int tunnelNo = 0)
        {
        RemoveAccount(GetSipAccountID(userID));
        AccountRefreshState(userID,true, tunnelNo);
        }

    /// <summary>
    /// Goes through every slot and removes only the filled ones.
    /// </summary>
    public void RemoveAllAccounts()
        {
        for (int i = 0; i < accConfig.Count(); i++)
            {
            if (accConfig[i] != null)
                {
                RemoveAccount(i);
                }
            }
        }

    /// <summary>
    /// Negative ids are ignored. The slot is cleared after the engine has removed the account.
    /// </summary>
    public void RemoveAccount(int accId)
        {
        if (accId >= 0)
            {
            phone.RemoveAccount(accId);
            accConfig[accId] = null;
            }
        }

    /// <summary>
    /// Video bandwidth in kbit/s as the engine reports it.
    /// </summary>
    public int GetAverageNetworkBandwidth()
        {
        return phone.getVidBandwidthInKbps();
        }

	/// <summary>
	/// Returns group id for the contact bearing given name.
	/// </summary>
	public int getGroupIdForContactName( string name ) {
			return contactsDB.getGroupIdForContact( name ) ;
		}


    public void connectContactsMembers()
        {
        }

    public void connectGroupsMembers()
        {
        }


    /// <summary>
    /// Example: arguments "app --debug 3" return 3. A value after --debug that is not a number is
    /// skipped and the next numeric argument is taken; TryParse sets the level back to 0 on
    /// failure, so the method returns 0 when no number follows.
    /// </summary>
    private int GetDebugLevelFromCommandLineArguments()
        {
        Boolean getNextDebugLevel = false;
        int debugLevel = 0;
        string[] args = Environment.GetCommandLineArgs();
        foreach (string arg in args)
            {
            if (getNextDebugLevel && Int32.TryParse(arg, out debugLevel))
                {
                return debugLevel;
                }
            if (arg.Equals("--debug"))
                {
                getNextDebugLevel = true;
                }
            }
        return debugLevel;
        }

    /// <summary>
    /// Points dataFolder at the user's folder, creating it, and returns the UserData.db path there
    /// without opening it.
    /// </summary>
    public string CheckDataFile(string userID)
        {
        
        string ddir = System.IO.Path.Combine(
                            mainDataFolder,
                            userID);
            setDataFolder(ddir);
        
        return System.IO.Path.Combine(dataFolder, "UserData.db");
        }
    
    
    /// <summary>
    /// The order matters: the folder comes first, then the profile (which fills userData), then the
    /// databases in that folder, then settings, and finally contacts and groups, whose loading
    /// errors are swallowed.
    /// </summary>
    public void InitUserProfile(string userID, bool loadEngines = true)
        { 
            setDataFolder(System.IO.Path.Combine(mainDataFolder, userID)) ;
            
            getUserDataFromFile(userID);

            // datafolder is setup
            
            InitializeDBs();
            appConf.ReadAppData();

            if (loadEngines)
                {
                try
                    {
                    ReadContactsData();
                    }
                catch (Exception ex)
                    { }
                }
        }

    public void InitEngineAndDoLogin()
        {
        }

    public void AddStun(string stun)
        {
        phone.AddStun(stun);
        }

    /// <summary>
    /// Returns the engine's status code, where 0 means success.
    /// </summary>
    public int initializePhone()
        {
        return phone.InitStack();
        }

    /// <summary>
    /// Logs in account 0 from the two temporary configurations. appAccInfo[0] must exist, and the
    /// temporary accounts must have been allocated and filled. On stack failure the account is
    /// marked unauthorized; otherwise all accounts are replaced by the two temporary ones and the
    /// profile and login data are saved.
    /// </summary>
    public int LoginWebAPI(string app_instance)
        {
        int acc_id = 0;

        // Trying is shown while the login runs; later engine registration events replace it.
        appAccInfo[acc_id].status = pjsip_status_code.PJSIP_SC_TRYING;
        // datafolder was set up during getUseDataFromFile
        InitializeDBs();
        appConf.ReadAppData();
      

        // The account ids and registration URIs must be computed before the engine sees these
        // configurations.
        setAccConfig(ref tempAccConfig);
        setAccConfig(ref tempAccOffnetConfig);
        
        int login_result = phone.InitStack();
        // The stored status line is copied to the engine in both outcomes.
        WriteUserCommentToPhone();

        if (login_result != 0) {
				appAccInfo[acc_id].status = pjsip_status_code.PJSIP_SC_UNAUTHORIZED;
        } else {
                RemoveAllAccounts();
                // The main account is added before the Offnet one. Their slot numbers are whatever
                // the engine returns.
                AddAccount(ref tempAccConfig);
                AddAccount(ref tempAccOffnetConfig);
                
                // Writes the profile built from account 0's configuration to the users database.
                SaveUserData();
                SaveAppDataLogin();

                testData();
			}
            return login_result;
        }

    /// <summary>
    /// The engine receives the same folder through its static setter.
    /// </summary>
    public void setAppFolder(string newAppFolder) {
            ClassPhone.setAppFolder(newAppFolder) ;
            appFolder = newAppFolder ;
		}


    /// <summary>
    /// Failure to create the folder is ignored; the field and the engine are set anyway.
    /// </summary>
    public void setDataFolder(String newDataFolder) {
            dataFolder = newDataFolder ;
            try {
                    System.IO.Directory.CreateDirectory(newDataFolder) ;
                 } catch {
                 }

            ClassPhone.setDataFolder(newDataFolder) ;
		}


    /// <summary>
    /// Same pattern as setDataFolder, for the root data folder.
    /// </summary>
    public void setMainDataFolder(string newMainDataFolder) {
            mainDataFolder = newMainDataFolder ;
            try {
                    System.IO.Directory.CreateDirectory(newMainDataFolder) ;
                 } catch {
                 }
            ClassPhone.setMainDataFolder(newMainDataFolder) ;
		}


    /// <summary>
    /// Same pattern, for the log folder.
    /// </summary>
    public void setLogDataFolder(string newLogDataFolder) {
            logDataFolder = newLogDataFolder ;
            try {
                    System.IO.Directory.CreateDirectory(newLogDataFolder) ;
                 } catch {
                 }
            ClassPhone.setLogDataFolder(newLogDataFolder) ;
		}

    /// <summary>
    /// The setter applies the engine flag at once through IsTMeetingApply.
    /// </summary>
    public bool IsTMeeting
        {
        get { return isTMeeting; }
        set
            {
            isTMeeting = value;
            IsTMeetingApply();
            }
        }

    /// <summary>
    /// Only the engine is torn down; databases, timers and threads are left as they are.
    /// </summary>
    public void Dispose()
        {
        PhoneDeinitialize();
        }

    /// <summary>
    /// Registration state of account 0 only.
    /// </summary>
    public IAppAccInfo AppAcc
        {
        get { return appAccInfo[0]; }
        }

    public void SetMainWindowPtr(IntPtr mainWindow)
		{
            mainWindowPtr = mainWindow;
		}

    public void SetApplicationName(String name)
		{
            mainApplicationName = name;
		}

    //****************************** end data and stuff that surrounds it ******************************

    ///<summary>
    /// call this function to initialize AppCenter instance before usage
    /// singleton pattern is used
    /// </summary>
    public static void Initialize() {
            // Only the first call creates the instance; later calls leave it as it is.
            if (instance == null) {
                    instance = new AppCenter();
                        }
            }


    ///<summary>
    /// returns the only instance of this class
    /// should Initialize() be called before usage
    /// </summary>
    public static AppCenter Instance {
            // Null until Initialize has run.
            get {
                    return instance;
                }
            }

    public IContactFinder ContactFinder {
            get {
                    return mContactFinder;
                }
            set {
                    mContactFinder = value;
                }
            }
    public RecordingDataItem Recorder
        {
        get { return recorder; }
        set { recorder = value; }
        }

        
    #region Call State

    /// <summary>
    /// Returns the live dictionary itself, so changes made by callers change the call state.
    /// </summary>
    public Dictionary<string, AppCallInfo> CiTable {
            get {
                    return ciTable;
                }
            }

    /// <summary>
    /// The setter replaces the conference list object.
    /// </summary>
    public List<string> ConfTable {
            get {
                    return confTable;
                }
            set {
                    confTable = value;
                }
            }
 
            
    /// <summary>
    /// A listener that is already registered is not added again.
    /// </summary>
    public void addCallStateListener(IViewCallState newCallState)
        {
        if (callStateListeners.Contains(newCallState))
            return;
        callStateListeners.Add(newCallState);
        } // public void addCallStateListener()

    public void clearCallStateShortListeners()
        {
        callStateShortListeners.Clear();
        }

    public void addCallStateShortListener(IViewCallStateShort newCallState)
        {
        if (callStateShortListeners.Contains(newCallState))
            return;
        callStateShortListeners.Add(newCallState);
        } // public void addCallStateShortListener()


    /**
     * create apptcallinfo from pjsua callino
     */
    private AppCallInfo getAppCallInfo (PjsuaCallInfo newPjsuaCallInfo)
    {
        // Copies the engine's call record into a new AppCallInfo so that later changes do not
        // touch engine data.
        AppCallInfo newAppCallInfo = new AppCallInfo();
        AppCallInfo.copyAppCallInfo(newPjsuaCallInfo, ref newAppCallInfo);
        return newAppCallInfo;
    }

    // Delegate method rised by phone engine on call events
    private void CallStateDelegate(SipEngine.PjsuaCallInfo newPjsuaCallInfo)
        {
        CommonLogger.Debug("AppCente.CallState, CallStateDelegate(PjsuaCallInfo newPjsuaCallInfo): called"); 
        // Converts the engine record and processes it at once on the engine's own callback thread.
        // The object overload below does the work.
        AppCallInfo newAci = getAppCallInfo(newPjsuaCallInfo);
        CallStateDelegate(newAci);
        } // function CallStateDelegate(SipEngine.PjsuaCallInfo newPjsuaCallInfo)

    // Delegate method rised by phone engine on call events
    private void CallStateDelegateQueued(SipEngine.PjsuaCallInfo newPjsuaCallInfo)
        {
        CommonLogger.Debug("AppCente.CallState, CallStateDelegate(PjsuaCallInfo newPjsuaCallInfo): called");
        // Queued variant. It converts the record, enqueues it and makes sure a worker is draining
        // the queue, then returns before the call is processed.
        AppCallInfo newAci = getAppCallInfo(newPjsuaCallInfo);
        aciQueue.Enqueue(new CallStateQueueDef(CallStateQueueReq.callChange, newAci));
        startAciThread(true);
        }


    // Delegate method rised by phone engine on call events
    private void CallStateDelegate(object newAciObj)
        {
        // Object parameter so that this overload can also serve as a thread start target, as
        // EndCall uses it.
        CommonLogger.Debug("AppCente.CallState, CallStateDelegate(Object): called ");
        // Anything other than an AppCallInfo is logged and ignored.
        AppCallInfo newACI = newAciObj as AppCallInfo;
        if (newACI == null)
            {
            CommonLogger.Debug("AppCente.CallState, CallStateDelegate(Object): called with wrong parameter type, exiting");
            return;
            }
        processCallState(newACI);
        CommonLogger.Debug("AppCente.CallState, CallStateDelegate(PjsuaCallInfo newPjsuaCallInfo): finished");
        } // function CallStateDelegate(object newAciObj)


    public void CallStateDelegateQueued(object newAciObj)
        {
        // Public queued entry taking an already converted AppCallInfo. A wrong type is logged and
        // dropped.
        CommonLogger.Debug("AppCente.CallState, CallStateDelegate(PjsuaCallInfo newPjsuaCallInfo): called");
        AppCallInfo newACI = newAciObj as AppCallInfo;
        if (newACI == null)
            {
            CommonLogger.Debug("AppCente.CallState, CallStateDelegate(Object): called with wrong parameter type, exiting");
            return;
            }
        aciQueue.Enqueue(new CallStateQueueDef(CallStateQueueReq.callChange, newACI));
        startAciThread(true);
        }
        
    // main method for handling call-relatid events      
    private void processCallState (AppCallInfo newACI)
        {

        // Blocks until no other thread is inside the processing chain.
        callStateMutex.WaitOne();
        // The current thread is registered with the engine before any engine call is made from it.
        phone.RegisterThread();

        try
            {
            // callStatePreAction returns true only for a call that is in ciTable and needs some
            // action.
            if (callStatePreAction(ref newACI))
                {
                    // The stored entry now holds the merged data, so the later steps work on the
                    // shared object and their changes persist between events.
                    newACI = ciTable[newACI.call_id];
                    respondToState(ref newACI);
                    callStateNotify(ref newACI);
                    callStatePostAction(ref newACI);
                    } // if( callStatePreAction(ref newACI) )
            } // try
                    catch
                    {
                    // Any exception in the merge, action or notify chain ends the call. This passes the
                    // local object so that EndCall can still act if the entry is already gone from
                    // ciTable.
                    EndCall(newACI.call_id, newACI);
                    } // catch

            // Released whether or not an exception was caught, so the next event can proceed.
            callStateMutex.ReleaseMutex();
        } // function processCallState(AppCallInfo newACI)


    /// <summary>
    /// Engine callback: true when the call_id is in ciTable.
    /// </summary>
    protected bool callExistsDelegate(String CallID) {
            CommonLogger.Debug("AppCente.CallState, callExistsDelegate(String CallID): called & finished"); 
            return ciTable.ContainsKey(CallID) ;
		} // function callExistsDelegate(String CallID)


    /// <summary>
    /// Engine callback: true when the call_id is in the local conference list.
    /// </summary>
    protected bool callIsInConference(String CallID) {
            CommonLogger.Debug("AppCente.CallState, callIsInConference(String CallID): called & finished"); 
            return confTable.Contains(CallID);
        } // function callIsInConference(String CallID)


    /// <summary>
    /// Carries out the actions that callStatePreAction flagged. A reject ends the call and skips
    /// everything else. The flags that are cleared here after success are not repeated on later
    /// events, while flags left set stay pending in the stored entry.
    /// </summary>
    protected void respondToState( ref AppCallInfo newACI)
        {
    	if( newACI.needAction.reject ) {
    		EndCall(newACI.call_id) ; 
    			return ;
    		} // if needAction.reject

			// A conference request waits until the call is confirmed. Then every call not on hold
			// is joined, and the separate request to hold other calls is dropped.
			if( newACI.needAction.addToConference ) {
				if( newACI.currState.IsConfirmed ) {
					newACI.needAction.addToConference = false ;
					newACI.needAction.holdOthersIfRequired = false ;
					ConfAddAllActive(false);
				}
			} else 
			if (newACI.needAction.holdOthersIfRequired && ! callIsInConference(newACI.call_id)) {
				HoldAllButOne(newACI.call_id) ;
				newACI.needAction.holdOthersIfRequired=false ;
                }

			if( newACI.needAction.doLocalHold ) {
				NoticeHold( newACI.call_id ) ;
				newACI.needAction.doLocalHold = false ;
			}
			// The remote side put the call on hold, so the engine plays its hold sound for this
			// call.
			if( newACI.needAction.doRemoteHold ) {
				phone.HoldSoundStart (newACI.id) ;
			}
			if( newACI.needAction.doRemoteUnhold ) {
				phone.HoldSoundStop (newACI.id) ; 
    		} // if needAction.doRemoteUnhold

			// The flag is cleared only when answering succeeds; a failed attempt stays pending.
			if( newACI.needAction.answerRinging ) {
				if( phone.AnswerRinging( newACI.id ) == PJ_SUCCESS ) {
					newACI.needAction.answerRinging=false ;
				}

    		} // if needAction.answerRinging 

            // Tones and hold sound are stopped for calls that are ending or have ended, using the
            // lists to stop only what was started.
            if (newACI.currState.IsEndingNow || newACI.currState.IsEnded) {
               Console.WriteLine("ZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZ");
               if (ringList.Contains(newACI.id)) {
                    ringList.Remove(newACI.id);
                    phone.RingStop( newACI.id ) ;
                    }
               if (ringbackList.Contains(newACI.id)) {
                    ringbackList.Remove(newACI.id);
                    phone.RingbackStop( newACI.id ) ;
                    }
                phone.HoldSoundStop (newACI.id);
                }

            // Audio is connected only for calls that are not ending. Tones are stopped first, then
            // the call is joined to conference slot 0. On failure the flag stays set and
            // IsActiveAudio is false.
            if( newACI.needAction.connectAudio 
                && !newACI.currState.IsEndingNow
                && !newACI.currState.IsEnded)
            {
               if (ringList.Contains(newACI.id))
               {
                    ringList.Remove(newACI.id);
                    phone.RingStop( newACI.id ) ;
                    }
               if (ringbackList.Contains(newACI.id))
               {
                    ringbackList.Remove(newACI.id);
                    phone.RingbackStop( newACI.id ) ;
                    }
                phone.HoldSoundStop (newACI.id);
                if (	phone.ConnectCall( newACI.id, 0, newACI.currState.IsIncoming )
							== PJ_SUCCESS) {
					newACI.needAction.connectAudio = false ;
    				newACI.currState.IsActiveAudio = true;
    		    } else {
                    newACI.currState.IsActiveAudio = false;
                    }
			}
			// Disconnects the call's audio and marks audio inactive.
			if( newACI.needAction.disconnectAudio ) {
				phone.DisconnectAudio( newACI.id ) ;				
				newACI.needAction.disconnectAudio = false ;
                newACI.currState.IsActiveAudio = false;
            }

			//# connect other stuff
			if( newACI.needAction.connectVideo
                && !newACI.currState.IsEndingNow
                && !newACI.currState.IsEnded) {				
				newACI.needAction.connectVideo=false ;
				if( phone.InitVideoWindow(newACI.id, newACI.currState.IsIncoming) != PJ_SUCCESS ) {
					newACI.needAction.connectVideo = true ;
				    } else
				    {
                    newACI.currState.IsActiveVideo = true;
				    }
                } // if (newACI.needAction.connectVideo) 
			if( newACI.needAction.disconnectVideo ) {
				newACI.needAction.disconnectVideo = false ;		
				if( phone.StopVideo( newACI.id, newACI.call_id, newACI.currState.IsEnded ) != PJ_SUCCESS ) {
					newACI.needAction.connectVideo = true ;
				    }
    			} // if (newACI.needAction.disconnectVideo)
        }


    /// <summary>
    /// Example: PJSIP_INV_STATE_EARLY gives "Early". Any state not listed, such as NULL, gives "No
    /// call".
    /// </summary>
    public string getCallStateText(pjsip_inv_state newCallState)
        {
	    switch (newCallState)
	        {
			    case pjsip_inv_state.PJSIP_INV_STATE_CALLING:
			        return "Calling" ;

		    case pjsip_inv_state.PJSIP_INV_STATE_INCOMING:
			    return "Incomming" ;

		    case pjsip_inv_state.PJSIP_INV_STATE_EARLY:
			    return "Early" ;

		    case pjsip_inv_state.PJSIP_INV_STATE_CONNECTING:
			    return "Connecting" ;

		    case pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED:
			    return "Confirmed" ;

		    case pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED:
			    return "Disconnected" ;
    	}
        return "No call" ;
		} // public string getCallStateText(pjsip_inv_state)


    /// <summary>
    /// Finds a contact for a new call in this order: one registered earlier by addNewCallInitEntry
    /// (used once), then the contact finder, then a built-in unknown contact. Example: numeric
    /// Ident "1234" gives Id "unknown1234" with a profile whose Value is "1234" and Login is "".
    /// </summary>
    public Contact getCallInitiationContact(ContactExtractor ce)
        {
            Contact newContact = null;

		if (newCallContact.ContainsKey(ce.Ident)) {
				newContact = newCallContact[ce.Ident];
				newCallContact.Remove(ce.Ident);
        } 
        if (newContact == null) {

            if (mContactFinder != null) {

                // Numeric addresses are looked up as phone numbers and others as SIP addresses;
                // both lookups pass true and the caller's user name.
                if (ce.IsInt) {
                    newContact = mContactFinder.getContactByInt(ce.Ident, true, ce.Username);
                } else {
                    newContact = mContactFinder.getContactBySip(ce.Ident, true, ce.Username);
                    }

                Console.WriteLine("ContactFinder: " + (newContact == null ? "null" : newContact.Id));
                    
                } // mContactFinder != null

        	if( newContact == null ) {
                newContact = new Contact();
                newContact.Unknown = true;
                newContact.Username = ce.Username;
                
	    		newContact.Id = "unknown"+ce.Ident ;
	    		newContact.DisplayName = newContact.Username;
			    ContactItemProfile departmentProfile = new ContactItemProfile() ;
			    departmentProfile.DisplayName = newContact.Username;
			    if( ce.IsInt ) {
			    	departmentProfile.Value = ce.Ident ;
			    	departmentProfile.Login = "" ;
			    } else {
			    	departmentProfile.Login = ce.Ident ;
			    	departmentProfile.Value = "" ;
			    	}
			    newContact.Profiles.itemAdd( departmentProfile ) ;

			    } // if newContact = null
    		} // if newContact == null
            return newContact;
        } // public Contact getCallInitiationContact( ContactExtractor ce )


    /// <summary>
    /// True when the call_id is in ciTable.
    /// </summary>
    public bool CallExists(String call_id) {
			return ciTable.ContainsKey( call_id ) ;
		} // public Boolean CallExists( String call_id ) 

    // Get a callInfo by call_id
    public AppCallInfo GetCallInfo(String call_id)
        {
        // Returns null instead of throwing for an unknown call_id.
        if (ciTable.ContainsKey( call_id ))
			return ciTable[call_id] ;
		else
			return (null) ;
		} // public AppCallInfo GetCallInfo( String call_id ) 

    // Get the first callInfo in the list
    public AppCallInfo GetFirstCallInfo()
        {
        // First() follows the dictionary's enumeration order, which the Dictionary type does not
        // define as insertion order.
        if (ciTable.Count > 0)
            {
            return (ciTable.First().Value);
            }
        return null;
        }


    /// <summary>
    /// Merges an engine update into ciTable. A new call that is not yet known is added with its
    /// contact and starts its ringtone or ringback. An unknown DISCONNECTED update only triggers
    /// the log finalization. A known call gets its stored state carried over, and the stored entry
    /// is replaced only when some action is needed.
    /// </summary>
    private bool callStatePreAction (ref AppCallInfo newACI)
        {
        Contact newContact;

		if( ! ciTable.ContainsKey( newACI.call_id ) ) {
            if (newACI.IsNew)
                {
                newContact = getCallInitiationContact(new ContactExtractor(newACI.remote_info));
                newACI.contact = newContact;
                ciTable.Add(newACI.call_id, newACI);
                // Incoming calls ring and outgoing calls hear ringback, and only when the engine
                // is set to generate tones itself.
                if (newACI.reqIncoming)
                    {
                    Console.WriteLine("AAAAAAAAAAAAAAAAAAAAAA_IN");
                    if (phone.GenerateRingtone() && !ringList.Contains(newACI.id))
                        {
                        ringList.Add(newACI.id);
                        phone.RingStart(newACI.id);
                        }
                    } // if (newACI.reqIncoming)
                else
                    {
                    Console.WriteLine("AAAAAAAAAAAAAAAAAAAAAA_OUT");
                    if (phone.GenerateRingtone() && !ringbackList.Contains(newACI.id))
                        {
                        ringbackList.Add(newACI.id);
                        phone.RingbackStart(newACI.id);
                        }
                    }
                } // new call
            else
                {
                // here we get update after call end - PJSIP_INV_STATE_DISCONNECTED
                // and do some finalization steps with log call 
                if (newACI.state == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED)
                    {
                    CallNotify_FinalizeLogCall(ref newACI);
                    }
                }
            } // if( ! ciTable.ContainsKey( newACI.call_id ) )

        AppCallInfo oldAppCallInfo;
        // Unknown calls that were not added above fall through to the false result.
        if (ciTable.TryGetValue(newACI.call_id, out oldAppCallInfo))
            {
            // The stored state is copied onto the update first, so flags set locally (hold, mute,
            // video allowed) survive. calculateFromConn then derives the rest from the new
            // connection data.
            oldAppCallInfo.currState.CopyTo(ref newACI.currState);
            newACI.contact = oldAppCallInfo.contact;
            newACI.currState.calculateFromConn();
            // getActions compares against the stored entry and reports whether anything needs to
            // be done. Only then is the stored entry overwritten.
            if (newACI.needAction.getActions(ref oldAppCallInfo))
                {
                newACI.CopyTo(ref oldAppCallInfo);
                return true;
                }
                
            } // if( ciTable.TryGetValue(...) )

        return false;
        } // private bool callStatePreAction(ref AppCallInfo newACI)

    /// <summary>
    /// Forgets an ended call. It clears pending actions, removes the call from both tables and
    /// takes back from hold the latest call that has not ended. Example: A held and B active; when
    /// B ends, A is taken off hold.
    /// </summary>
    private void callStatePostAction (ref AppCallInfo newACI)
        {

		if( newACI.currState.IsEnded ) {
                newACI.needAction.ClearActions() ;
			    ciTable.Remove( newACI.call_id ) ;
			    if( callIsInConference(newACI.call_id) ) {
					confTable.Remove( newACI.call_id ) ;
					}

			    AppCallInfo newAci=GetLastACI();
			    if( newAci != null )
			    {
					if( newAci.currState.IsLocalHold ) {
			    		CallUnHold( newAci.call_id ) ;
						}
			    } // if( newAci != null
    		} // if IsEnded
        }

    /// <summary>
    /// notify all views that new call initiated/arrived*/
    /// </summary>
    /// <param name="newACI"></param> 
    public void CallNotify_New(ref AppCallInfo newACI)
        {
		// The pad is shown once: showPad is cleared after the full views have run. Control.Invoke
		// waits for the view to finish, and it does so while callStateMutex is held.
		if( newACI.needAction.showPad ) {
				foreach( IViewCallState aux in callStateListeners ) {
					if ( aux != null )
						{
                        if ((!aux.ForceNoInvoke) && (aux.TheStatusForm.InvokeRequired))
							{
							aux.TheStatusForm.Invoke(
                                new Action<AppCallInfo>(aux.CallStateNewCall), 
                                new Object []{ newACI } ) ;
							}
						else
							{
							aux.CallStateNewCall(newACI) ;
							} // else -> if( ! TheStatusForm.InvokeRequired )
						} // if ( aux != null )
					}
			} // if( showPad )
        newACI.needAction.showPad = false ;
        
        Console.WriteLine("----------------SN:"+newACI.ToString());
        // Short views are notified of every new call, whether or not the pad was shown.
        foreach (IViewCallStateShort pcsa in callStateShortListeners)
            {
            pcsa.CallStateNewCall(newACI);
            }
        }

    /// <summary>
    /// notify all views that call someone ended call !*/
    /// </summary>
    /// <param name="newACI"></param> 
    public void CallNotify_End(ref AppCallInfo newACI)
        {

    	// Full views are told to hide the pad only when that was requested, and the request is
    	// cleared after all views have been called.
    	if( newACI.needAction.hidePad ) {
			foreach( IViewCallState aux in callStateListeners ) {
				if ( aux != null )
                    {
                    if ((!aux.ForceNoInvoke) && (aux.TheStatusForm.InvokeRequired))
    					{
    					aux.TheStatusForm.Invoke( 
                            new Action<AppCallInfo>(aux.CallStateEndCall), 
                            new Object[] { newACI }); 
    					}
    				else
    					{
    					aux.CallStateEndCall( newACI) ;
    					} // else -> if( ! TheStatusForm.InvokeRequired )
					}
				} // foreach
			newACI.needAction.hidePad = false ;
    		} // if( hidePad )

        Console.WriteLine("-------------SE:" + newACI.ToString());
        foreach (IViewCallStateShort pcsa in callStateShortListeners)
            {
            pcsa.CallStateEndCall(newACI);
            }
        } // public void CallNotify_End(ref AppCallInfo newACI)

        
    /// <summary>
    /// Reached from callStatePreAction for a DISCONNECTED update on a call that is no longer in
    /// ciTable.
    /// </summary>
    public void CallNotify_FinalizeLogCall(ref AppCallInfo newACI)
        {
        foreach (IViewCallState aux in callStateListeners)
            {
            if (aux != null)
                {
                if ((!aux.ForceNoInvoke) && (aux.TheStatusForm.InvokeRequired))
                    {
                    aux.TheStatusForm.Invoke(
                        new Action<AppCallInfo>(aux.CallStateFinalizeLogCall),
                        new Object[] { newACI });
                    }
                else
                    {
                    aux.CallStateFinalizeLogCall(newACI);
                    } // else -> if( ! TheStatusForm.InvokeRequired )
                }
            } // foreach

        } // public void CallNotify_FinalizeLogCall(ref AppCallInfo newACI)


    /// <summary>
    /// notify all views that call state has changed*/
    /// </summary>
    /// <param name="newACI"></param> 
    public void CallNotify_State(ref AppCallInfo newACI)
        {
        // Full views get every state change that is neither the first event nor the end event.
        foreach( IViewCallState aux in callStateListeners ) {
            if ( aux != null )
                {
                if ((!aux.ForceNoInvoke) && (aux.TheStatusForm.InvokeRequired))
                    {
                    aux.TheStatusForm.Invoke(
                        new Action<AppCallInfo>(aux.CallStateChanged),
                        new Object[] { newACI });
                    }
                else
                    {
                    aux.CallStateChanged(newACI);
                    }
                }
            } // foreach
    		
        Console.WriteLine("-----------------SC:"+newACI.ToString());
        foreach (IViewCallStateShort pcsa in callStateShortListeners)
            {
            pcsa.CallStateChanged(newACI);
            }
        } // public void CallNotify_State(ref AppCallInfo newACI)
        
    /// <summary>
    /// notify all views that call state has changed (e.g. BLF subscription.*/
    /// </summary>
    public void CallNotifyUpdateAll()
        {
        // Asks every view to redraw its whole call list, for example after a subscription update.
        foreach (IViewCallState aux in callStateListeners)
        {
            if ((!aux.ForceNoInvoke) && (aux.TheStatusForm.InvokeRequired))
            {
                aux.TheStatusForm.Invoke(
                    new Action(aux.CallsViewUpdate));
            }
            else
            {
                aux.CallsViewUpdate();
            }
        } // foreach

        
        foreach (IViewCallStateShort pcsa in callStateShortListeners)
            {
            pcsa.CallsViewUpdate();
            }
        } // public void CallNotifyUpdateAll()

    public void CallNotifyUpdateAllQueued()
        {
        // Queued version. The worker calls CallNotifyUpdateAll later.
        aciQueue.Enqueue(new CallStateQueueDef(CallStateQueueReq.callUpdate));
        startAciThread(true);

        
        }// public void CallNotifyUpdateAllQueued()



    // Notify all views that call state has changed*/
    public void callStateNotify (ref AppCallInfo newACI)
        {
        // Picks exactly one notification. An ended call goes through the end branch once, because
        // IsEndingNow is set first. Recording is stopped there, and the recording is disconnected
        // only for calls that never joined a conference. The history entry is updated in every
        // branch.
        if (newACI.IsNew)
            {
            CallNotify_New(ref newACI);
            }
        else 
            if (newACI.currState.IsEnded && !newACI.currState.IsEndingNow)
                {
                newACI.currState.IsEndingNow = true;
                if (CallRecordStop(newACI.call_id, !newACI.currState.WasInConference))
                    {
                    // If we stopped recording, then we can shedule recorder destruction.
                    CallRecordDestroy(newACI.call_id);
                    }

                CallNotify_End(ref newACI);
                }
            else
                {
                CallNotify_State(ref newACI);
                }
        // History listeners are called only when the call has ended, inside
        // updateHistoryCallState.
        updateHistoryCallState(ref newACI);
        }


    // determines if there is some call with video active */
    public bool HaveActiveCalls()
        {
        // True when some confirmed call held by neither side has video allowed and remote video
        // arriving.
        foreach (var pair in ciTable)
            {
            AppCallInfo aci = pair.Value;
            if (aci.currState.IsConfirmed && !aci.currState.IsLocalHold && !aci.currState.IsRemoteHold)
                {
                if (aci.currState.IsVideoAllowed && aci.currState.HasRemoteVideoActive)
                    {
                    return true;
                    }
                else
                    {
                    Console.WriteLine("Active but no video");
                    }
                }
            }
        return false;
        } // public bool HaveActiveCalls()


    // put all callc on hold (supports multiple calls)    
    public void HoldAllButOne (String ommitedID)
        {
        // Asks the engine to hold every other confirmed call that is not already held locally.
        foreach( var pair in ciTable) {
            if( ! String.Equals(pair.Key, ommitedID) 
                && pair.Value.currState.IsConfirmed 
                && ! pair.Value.currState.IsLocalHold ) {
                CallHold (pair.Value.call_id);
                }
            }
        } // public void HoldAllButOne( string ommitedID )
    
    /// <summary>
    /// Holds the other calls, then takes the chosen call off hold. An empty id does nothing.
    /// </summary>
    public void SwitchToCall(String callId)
        {
        if (!String.IsNullOrEmpty(callId))
            {
            HoldAllButOne(callId);
            CallUnHold(callId);
            }
        }
    
    /// <summary>
    /// With no current call given, every call not on local hold is held before switching.
    /// </summary>
    public void SwitchToCall(String currentCall, String NextCall)
        {
        if (!String.IsNullOrEmpty(currentCall))
            {
            CallHold(currentCall);
            }
        else
        {
            // hold all calls
            foreach (var pair in ciTable)
            {
                if (!pair.Value.currState.IsLocalHold)
                {
                    CallHold(pair.Value.call_id);
                }
            }
        }
        SwitchToCall(NextCall);
        }

    /// <summary>
    /// Moves from an active current call to the call after it in dictionary order. Example: order
    /// A,B,C with B current switches to C; with C current the loop ends and A is chosen. When the
    /// current call is held or not confirmed, the first call is chosen directly.
    /// </summary>
    public void SwitchToNextCall(String currentCall)
        {
        if (ciTable.Count < 2 || String.IsNullOrEmpty(currentCall))
            {
            // nothind to switch
            return;
            }

        bool nextRequested = true;

        AppCallInfo aci = ciTable[currentCall];
        if (aci.currState.IsConfirmed && !IsCallOnHold(currentCall))
            {
            //hold current call
            CallHold(currentCall);
            // find a call, "next" to the current

            foreach (var pair in ciTable)
                {
                if (pair.Key == currentCall)
                    {
                    nextRequested = false;
                    }
                else if (!nextRequested)
                    {
                    // switch to the first call after current
                    SwitchToCall(pair.Key);
                    return;
                    }
                }
            }
        SwitchToCall(ciTable.First().Key);
        }

    /// <summary>
    /// True only when the current call is confirmed and not held and another confirmed call is on
    /// hold.
    /// </summary>
    public bool CanSwitchCalls(String currentCall)
        {
        if (ciTable.Count < 2 || String.IsNullOrEmpty(currentCall))
            {
            // nothind to switch
            return false;
            }

        AppCallInfo aci = ciTable[currentCall];
        if (aci.currState.IsConfirmed && !IsCallOnHold(currentCall))
            {
            foreach (var pair in ciTable)
                if (pair.Key != currentCall 
                    && pair.Value.currState.IsConfirmed 
                    && IsCallOnHold(pair.Key))
                    {
                    return true;
                    }
            }
        return false;
        }

        // adds new call to specified conference
    public void ConfAddCall(String call_id, Boolean audio_only)
        {
        // Collects the engine ids of the current members, walking backwards so that RemoveAt on a
        // stale id does not skip entries. Calls already in the conference or not in ciTable are
        // ignored.
        List<int> ic = new List<int>();

        for (int i = confTable.Count - 1; i >= 0; i--)
            {
            if (ciTable.ContainsKey(confTable[i]))
                {
                ic.Add(ciTable[confTable[i]].id);
                }
            else
                {
                confTable.RemoveAt(i);
                }
            }


        if (confTable.Contains(call_id))
            {
            return;
            }

        int call_id_conv = 0;
        if (ciTable.ContainsKey(call_id))
            {
            call_id_conv = ciTable[call_id].id;
            }
        else
            {
            return; // cannot add call to conference, if it does not exists!
            }

        Boolean audio_only_opt = false;
        // On success the call is recorded as a member, given a copy of the template recorder if it
        // has none, and views are notified.
        if (phone.ConnectToConf(ic, call_id_conv, audio_only_opt))
            {
            confTable.Add(call_id);
            CallRecordAdd(call_id);

            AppCallInfo aci = ciTable[call_id];
            aci.currState.IsInConference = true;
            CallNotify_State(ref aci);

            // Example: when the first successful join leaves the list at one entry and the call
            // was never in a conference, it is marked FirstInConference, which
            // updateHistoryCallState later stores.
            if (confTable.Count == 1 && !aci.currState.WasInConference)
                {
                aci.currState.FirstInConference = true;
                }

            aci.currState.WasInConference = true;
            }
        }

        // Adds all known calls to conference
    public void ConfAddAll(Boolean audio_only)
        {
        // ConfAddCall changes confTable and call state, not ciTable, so the enumeration here is
        // not disturbed.
        foreach (var pair in ciTable)
        {
            ConfAddCall(pair.Key, audio_only);
        }
        }

        // Adds all known and unholded calls to conference
    public void ConfAddAllActive(Boolean audio_only)
        {
        foreach (var pair in ciTable)
        {
        // Held calls are left out of the conference.
        if (!IsCallOnHold(pair.Key))
            {
            ConfAddCall(pair.Key, audio_only);
            }
        }
        }

        // Removes call from conference*/
    public void ConfRemCall(String call_id)
        {
        // Same pruning as ConfAddCall. When only one member is left after a removal, that member
        // is removed too. Example: members A,C; removing C leaves A alone, so A is removed and the
        // list becomes empty.
        List<int> ic = new List<int>();

        for (int i = confTable.Count - 1; i >= 0; i--)
            {
            if (ciTable.ContainsKey(confTable[i]))
                {
                ic.Add(ciTable[confTable[i]].id);
                }
            else
                {
                confTable.RemoveAt(i);
                }
            }

        if (!confTable.Contains(call_id))
            {
            return;
            }

        int call_id_conv = 0;
        if (ciTable.ContainsKey(call_id))
            {
            call_id_conv = ciTable[call_id].id;
            }
        else
            {
            return; // cannot remove call from conference, if it does not exists!
            }

        if (phone.DisconnectFromConf(ic, call_id_conv))
            {
            confTable.Remove(call_id);

            AppCallInfo aci = ciTable[call_id];
            aci.currState.IsInConference = false;
            CallNotify_State(ref aci);

            if (confTable.Count == 1)
                {
                // will be called, even whem call removed manually
                ConfRemCall(confTable.ElementAt(0));
                }
            }
        }

        // Removes all known calls from conference
    public void ConfRemAll()
        {
        // Asks ConfRemCall to remove each known call; calls not in the conference are skipped
        // there.
        foreach (var pair in ciTable)
            {
            ConfRemCall(pair.Key);
            }
        }


        /******** transfer *******************/

    public bool WasCallTransferred(int call_id)
        {
        // Asks the engine with its own call id.
        return phone.WasCallTransferred(call_id);
        }


    /// <summary>
    /// Unknown call_ids are ignored. An address containing @ is passed with destination -1. Any
    /// other address uses destIndex, or the index from getDestIndex when destIndex is -1.
    /// </summary>
    public void TransferCall(String callNumber, String call_id, int destIndex = -1, int acc_id = 0)
        {
        AppCallInfo aci;

        if (ciTable.TryGetValue(call_id, out aci))
	            {
	            if( callNumber.IndexOf("@") >= 0 ) {
					phone.TransferCall( callNumber, aci.id, -1, acc_id ) ;
				} else {
					int dest=destIndex ;
					if( destIndex == -1 ) {
						dest = getDestIndex( acc_id, callNumber ) ;
						}
					phone.TransferCall( callNumber, aci.id, dest, acc_id ) ;
					}
                }
			}

    // Transfers current call to Callee using destination Replaces.
    public void TransferCallReplaces(String call_id, String destination_call_id)
        {
        // Both calls must be in ciTable; the engine gets their engine ids.
        AppCallInfo callee, destination;

        if (ciTable.TryGetValue(call_id, out callee)
                && ciTable.TryGetValue(destination_call_id, out destination))
            {
            phone.TransferCallReplaces(callee.id, destination.id);
            }
        }

    // Counts items in ciTable without counting ENDED state calls.
    public int CountActiveACI()
        {

        // Example: three entries with one ended give 2. A null table gives 0.
        int count = 0;
        if (ciTable != null)
            {
            count = ciTable.Count;
            foreach (var aci_piar in ciTable)
                {
                if (aci_piar.Value.currState.IsEnded)
                    {
                    count--;
                    }
                }
            }
        return count;
        } // CountActiveACI()

	// returns the last call that has not ended
	public AppCallInfo GetLastACI() {
			// Copies the table, then walks the values from last to first in enumeration order and
			// returns the first call that has not ended, or null.
			Dictionary<string, AppCallInfo> tempTable = new Dictionary<string, AppCallInfo>();
			foreach (var aci in ciTable) {
				tempTable.Add( aci.Key, aci.Value ) ;
				}

		AppCallInfo aci2 ;
				if (tempTable != null && tempTable.Count > 0) 
				{
					for (int k = 1; k <= tempTable.Count; k++ ) 
						{
							aci2=tempTable.Values.ElementAt( tempTable.Count - k ) ;
							if (!aci2.currState.IsEnded) 
									{
									return( aci2 );
									}

						} // if->for->if return 

					} // if->if
		return(null) ;
	} // public AppCallInfo GetLastACI() 

    public void sendUpdateAccountBalance()
        {
        phone.sendUpdateAccountBalance();
        }

    #endregion Call State


    #region Chat Methods
    // Adds a listener for new chat messages*/
    public void addConnectChatMessageListener(IViewChatMessage newChatMessage)
        {
        // Duplicate registrations are ignored.
        if (connectChatMessage.Contains(newChatMessage))
            return;
        connectChatMessage.Add(newChatMessage);
        } // public void addConnectChatMessageListener()

    public void clearChatMessageShortListeners()
        {
        chatMessageShortListeners.Clear();
        }
 
    // Adds a listener for new chat messages*/
    public void addChatMessageShortListener(IViewChatMessageShort newChatMessage)
        {
        if (chatMessageShortListeners.Contains(newChatMessage))
            // you cannot register more Listener with the same name.
            return;

        chatMessageShortListeners.Add(newChatMessage);
        } // public void addChatMessageShortListener()

    // Removes a listener*/
    public void removeConnectChatMessageListener(IViewChatMessage newChatMessage)
        {
        if (connectChatMessage.Contains(newChatMessage))
            {
            connectChatMessage.Remove(newChatMessage);
            } // if( connectChatMessage.Contains( newChatMessage ) )
        } // public void removeConnectChatMessageListener()

    // Removes a listener*/
    public void removeChatMessageShortListener(IViewChatMessageShort newChatMessage)
        {
        if (chatMessageShortListeners.Contains(newChatMessage))
            {
            chatMessageShortListeners.Remove(newChatMessage);
            } // if( chatMessageShortListeners.Contains( newChatMessage ) )
        } // public void removeChatMessageShortListener()

    public bool WaitWithRTP
        {
        get { return waitWithRTP; }
        set { waitWithRTP = value; }
        }

    public bool ChatSaveAfterCall
        {
        get { return chatSaveAfterCall; }
        set { chatSaveAfterCall = value; }
        }

    /// <summary>
    /// With chatFullClear the earlier segments are discarded; otherwise the current segment is
    /// appended to them. Example: earlier "yo" and current "hi" become earlier "yohi". The current
    /// buffers are emptied in both cases.
    /// </summary>
    public void ChatRtClear(bool chatFullClear)
        {
        if (chatFullClear)
            {
            chatRtBufferRxForHistory = "";
            chatRtBufferTxForHistory = "";
            }
        else
            {
            chatRtBufferRxForHistory += chatRtBufferRx;
            chatRtBufferTxForHistory += chatRtBufferTx;
            }

        chatRtBufferRx = "";
        chatRtBufferTx = "";

        }

    /// <summary>
    /// Builds the transcript: the "&lt;sender&gt;" label with received text, with \n turned into
    /// \r\n, then a blank line, then "&lt;Me&gt; " with sent text. Example: sender "u", received
    /// "hi\n", sent "ok" give "&lt;u&gt;hi\r\n\r\n\r\n&lt;Me&gt; ok". Only the earlier-segment
    /// buffers are emptied.
    /// </summary>
    public String ChatRtFormatToString()
        {
        String retVal = "";

        if (String.IsNullOrEmpty(chatRtBufferRxForHistory)
            && String.IsNullOrEmpty(chatRtBufferRx)
            && String.IsNullOrEmpty(chatRtBufferTxForHistory)
            && String.IsNullOrEmpty(chatRtBufferTx))
            {
            return "";
            }

        if (!String.IsNullOrEmpty(chatRtAddrFrom))
            {
            retVal = "<" + chatRtAddrFrom + ">" + chatRtBufferRxForHistory.Replace("\n", "\r\n") + chatRtBufferRx.Replace("\n", "\r\n") + "\r\n\r\n";
            }

        retVal = retVal + "<Me> " + chatRtBufferTxForHistory + chatRtBufferTx;

        chatRtBufferRxForHistory = "";
        chatRtBufferTxForHistory = "";

        // A transcript that holds only the empty "Me" label counts as empty.
        if (String.Compare(retVal, "<Me> ") == 0)
            {
            return "";
            }

        return retVal;
        } // ChatRtFormatToString()


    public int GetActiveChatCallId()
        {
        return chatCallId;
        }

    /// <summary>
    /// Characters are dropped when no call carries real-time text.
    /// </summary>
    protected void sendT140IM(String ch)
        {
        int call_id = GetActiveChatCallId(); // It's set in AppCenter.SetActiveChatCallId() from RT notify events.

        if (call_id < 0)
            {
            return;
            } // No carrier, no t.140.

        phone.sendMessageT140(call_id, ch);
        }

    /*
    * Send T.140 Byte Order Mark as first data in stream.
    * Used for "byte coding specification" of encoded text (UTF-8) to support different endians.
    */
    public void sendT140BOM()
        {
        // Nothing is sent when the engine cannot carry text over RTP.
        if (!phone.IsRtRtpChatSupported())
            {
            return;
            }

        byte[] bytes = new byte[3];

        bytes[0] = 0xef;
        bytes[1] = 0xbb;
        bytes[2] = 0xbf;

        // UTF-8 BOM, used only with UTF-8 encoding. Bytes are sent endian safe.     
        sendT140IM(System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length));
        }

    public bool IsRtRtpChatSupported()
        {
        return phone.IsRtRtpChatSupported();
        } // IsRtRtpChatSupported()


    /// <summary>
    /// Only one timer is ever created; later calls while it exists do nothing.
    /// </summary>
    public void RTStartTimer()
        {
        if (rtTimer == null)
            {
            rtTimer = new System.Windows.Forms.Timer();
            rtTimer.Tick += new EventHandler(rtTimer_SendMessage);
            rtTimer.Interval = 500; // set the interval to 0.5 second   
            rtTimer.Enabled = true; // enable the timer  
            rtTimer.Start();// start the timer 
            }
        } // RTStartTimer()

    /// <summary>
    /// Creates one timer that sends the encoding marker every five seconds; later calls do nothing.
    /// </summary>
    public void BOMStartTimer()
        {
        if (bomTimer == null)
            {
            bomTimer = new System.Windows.Forms.Timer();
            bomTimer.Tick += new EventHandler(bomTimer_SendBOMMessage);
            bomTimer.Interval = 5000; // set the interval to 5 second   
            bomTimer.Enabled = true; // enable the timer  
            bomTimer.Start();// start the timer 
            }
        } // BOMStartTimer()

    /// <summary>
    /// A final sendSipIM("") flushes the pending characters before the timer is dropped, so a later
    /// RTStartTimer creates a new one.
    /// </summary>
    public void RTStopTimer()
        {
        if (rtTimer != null)
            {
            rtTimer.Stop();
            rtTimer.Enabled = false; // disable the timer
            sendSipIM("");
            rtTimer = null;
            }
        } // RTStopTimer()


    private void rtTimer_SendMessage(Object sender, EventArgs e)
        {
        // An empty argument sends only what addSipIM queued.
        sendSipIM("");       // send empty SIP IM to refresh real time chat
        } // rtTimer_SendMessage()

    private void bomTimer_SendBOMMessage(Object sender, EventArgs e)
        {
        sendT140BOM();       // send T.140 BOM to set chat encoding 
        } // bomTimer_SendBOMMessage()

    /// <summary>
    /// An active chat call is not replaced by another non-negative id. Example: with 3 active,
    /// setting 5 is ignored, while setting -1 clears it, tells the engine, and sets waitWithRTP
    /// back to true.
    /// </summary>
    public void SetActiveChatCallId(int call_id)
        {
    		if( chatCallId != -1 && call_id >= 0 ) { return ; }

		phone.SetActiveChatCallId(call_id);
        chatCallId = call_id;

        if (call_id < 0)
            {
            waitWithRTP = true; // for receiver will be set after incoming text.
            } // No call -> expect new text.     
        } // SetActiveChatCallId()

    public bool IsRTTActive()
        {
        return (chatCallId >= 0);
        }

    /**
     * Send overall motion detector alert info for the whole call or each of the participants.
     */
    public void SendAlert()
        {
        // The engine is asked once per known call, using that call's engine id.
        foreach (var pair in ciTable)
            {
            AppCallInfo aci = pair.Value;

            phone.sendAlert(aci.id);
            }
        }

    /// <summary>
    /// Sends one typed character. A carriage return travels as \r\n and adds \n to the displayed
    /// text. The chosen mode decides the transport, falling back to the other one when the
    /// preferred one is not supported. SIP characters are only queued; the timer or a later
    /// sendSipIM sends them.
    /// </summary>
    public void ChatRtSendMessage(char ch, String accumulated)
        {
        String chAsString;
        if (ch == '\r')
            {
            chAsString = "\r\n";
            accumulated += "\n"; // to print new line in chat WINDOW.
            } // if ('\r')
        else
            {
            chAsString = ch.ToString();
            } // else 

        // In meeting mode the call carrying the text counts each sent character.
        if (isTMeeting && chatCallId >= 0)
            {
            // Count number of characters in a carrier.
            foreach (var pair in CiTable)
                {
                AppCallInfo appCallInfo = pair.Value;

                if (appCallInfo.id == chatCallId)
                    {
                    appCallInfo.ChatCharactersSent++;
                    }
                }
            }
        chatRtBufferTx = accumulated; // for display

        // RTP text goes out at once through sendT140IM. In RTP mode with only SIP available, the
        // timer is started so that the queued characters get flushed.
        switch (appConf.ChatRtMode)
            {
            case ChatRealTimeModeE.rtcSIP:
                if (phone.IsRtSipChatSupported())
                    {
                    addSipIM(chAsString);
                    }
                else
                    if (phone.IsRtRtpChatSupported())
                    {
                    sendT140IM(chAsString);
                    }
                break;

            case ChatRealTimeModeE.rtcRTP:
                {
                if (phone.IsRtRtpChatSupported())
                    {
                    sendT140IM(chAsString);
                    }
                else
                    if (phone.IsRtSipChatSupported())
                    {
                    Instance.RTStartTimer();
                    addSipIM(chAsString);
                    }
                break;
                } // case rtcRTP
            } // switch mode
  
        }


    // Called from CallNotify_State chain:
    // CallStateDelegate -> processCallState -> respondToState -> AppCenter.CallNotify_State 
    public void UpdateChatData(ref AppCallInfo newACI)
        {
        // Character counts are the lengths of the earlier plus the current buffers, and are set
        // only when a real-time chat type is available.
        newACI.SelectedChatType = GetActiveChat();

        if (newACI.SelectedChatType != ChatRealTimeModeE.rtcDisabled)
            {
            newACI.ChatCharactersReceived = chatRtBufferRxForHistory.Length + chatRtBufferRx.Length;
            newACI.ChatCharactersSent = chatRtBufferTxForHistory.Length + chatRtBufferTx.Length;
            }
        } // UpdateChatData()

    /// <summary>
    /// Preferred mode first, the other mode as fallback, otherwise disabled. Example: SIP
    /// preferred, SIP unsupported and RTP supported gives rtcRTP.
    /// </summary>
    public ChatRealTimeModeE GetActiveChat()
        {
        switch (appConf.ChatRtMode)
            {
            case ChatRealTimeModeE.rtcSIP:
                {
                if (phone.IsRtSipChatSupported())
                    {
                    return ChatRealTimeModeE.rtcSIP;
                    }
                else
                    if (phone.IsRtRtpChatSupported())
                    {
                    return ChatRealTimeModeE.rtcRTP;
                    }
                break;
                }

            case ChatRealTimeModeE.rtcRTP:
                {
                if (phone.IsRtRtpChatSupported())
                    {
                    return ChatRealTimeModeE.rtcRTP;
                    }
                else
                    if (phone.IsRtSipChatSupported())
                    {
                    return ChatRealTimeModeE.rtcSIP;
                    }
                break;
                }
            }
        return ChatRealTimeModeE.rtcDisabled; // Disabled by default
        }


    /// <summary>
    /// False while the engine does not exist.
    /// </summary>
    public Boolean ChatRealTimeEnabled
        {
        get
            {
            if (phone == null)
                {
                return false;
                }
            return phone.IsRtSipChatSupported() || phone.IsRtRtpChatSupported();
            }
        }


    public void addSipIM(String message)
        {
        chatRtOneTimeBufferTx += message;
        }

    /// <summary>
    /// The queued text is sent only when it is non-empty and a chat call exists. The buffer is
    /// emptied in every case, so text queued without a chat call is lost.
    /// </summary>
    public void sendSipIM(String message)
        {
        chatRtOneTimeBufferTx += message;

        int call_id = GetActiveChatCallId();
        if (!String.IsNullOrEmpty(chatRtOneTimeBufferTx)
                && call_id >= 0)
            {
            sendSipIM(chatRtOneTimeBufferTx, call_id);
            }
        chatRtOneTimeBufferTx = "";
        }

    // Used to send sms when call is inactive
    // Slighlty modified code copied from AppCenter.sendSMS
    public void SendSMSOutOfCall(String message, String toWhom, int acc_id = 0)
        {
        // LocalContact uses the account's display name and falls back to its user name. The slot
        // for acc_id must hold a configuration.
        ChatMessage newCmi = new ChatMessage();
        newCmi.MessageText = message;
        newCmi.Incoming = false;
        newCmi.Address = toWhom;
        newCmi.AddressInt = false;
        newCmi.DisplayName = toWhom;
        if (String.IsNullOrEmpty(accConfig[acc_id].displayName))
            {
            newCmi.LocalContact = accConfig[acc_id].userName;
            }
        else
            {
            newCmi.LocalContact = accConfig[acc_id].displayName;
            }
        newCmi.Status = "Pending";

        sendSMS(newCmi, acc_id);
        }


    /// <summary>
    /// The target is the last call in dictionary order, addressed by that call's name; with no
    /// calls nothing is sent.
    /// </summary>
    public void sendSMS(String message, int acc_id = 0)
        {
        String lastCall = "";

        foreach (var pair in ciTable)
            {
            lastCall = pair.Key;
            }

        if (String.IsNullOrEmpty(lastCall))
            {
            // no active call
            return;
            }

        String dispName = ciTable[lastCall].name;

        ChatMessage newCmi = new ChatMessage();
        newCmi.MessageText = message;
        newCmi.Incoming = false;
        newCmi.Address = dispName;
        newCmi.AddressInt = false;
        newCmi.DisplayName = dispName;
        if (String.IsNullOrEmpty(accConfig[acc_id].displayName))
        {
            newCmi.LocalContact = accConfig[acc_id].userName;
        }
        else
        {
            newCmi.LocalContact = accConfig[acc_id].displayName;
        }

        newCmi.Status = "Pending";

        sendSMS(newCmi, acc_id);
        }

    /// <summary>
    /// Always builds an unknown contact with one phone entry labelled Home or Sip, depending on
    /// whether the address is numeric.
    /// </summary>
    public Contact getMessageInitiationContact(ContactExtractor ce)
        {
        Contact newContact = null;

        if (newContact == null)
            {
            newContact = new Contact();
            newContact.Unknown = true;
            newContact.Username = ce.Username;
            newContact.Id = "unknown" + ce.Ident;
            newContact.DisplayName = newContact.Username;

            newContact.Phones.itemAdd(new ContactItemPhone(
                    newContact.Id,
                    ce.IsInt ? "Home" : "Sip", // label
                    0, // fieldmap
                    ce.IsInt ? EnumPhoneType.phTypeTelephone : EnumPhoneType.phTypeSIP, // type
                    ce.Ident, // number
                    true, // eventNotification
                    !ce.IsInt // isSip
                    , 0 // phVal
                    ));
            } // if newContact == null
        return newContact;
        }

    // sends message assumes it was sent
    public void sendSipIM(String message, int callID)
        {
        // Sends text within the call and shows it as Sent without waiting for a result. It is not
        // shown while real-time chat is available.
        phone.sendSipIM(message, callID);
        ChatMessage newCmi = new ChatMessage();
        newCmi.Status = "Sent";
        newCmi.MessageText = message;
        newCmi.Incoming = false;
        newCmi.LocalContact = "Me";
        if (!ChatRealTimeEnabled)
            {
            // don't log text messages when RT is enabled.
            NewChatMessageNotify(ref newCmi);
            } // if (!ChatRealTimeEnabled)

        }

    /// <summary>
    /// The token is incremented before the message is stored, so the token sent by the overload
    /// below matches the key in tempSmsList.
    /// </summary>
    public void sendSMS(ChatMessage newMessage, int acc_id = 0)
        {
        smsToken++;
        tempSmsList.Add(smsToken, newMessage);

        newMessage.Status = "Trying";

        sendSMS(newMessage.MessageText, newMessage.Address, -1, acc_id);
        }


        
    /// <summary>
    /// Sends with the current token without incrementing it. An address containing @ uses
    /// destination -1, other addresses use destIndex or getDestIndex.
    /// </summary>
    public void sendSMS(String message, String toWhom, int destIndex = -1, int acc_id = 0)
        {
		if( toWhom.IndexOf("@") >= 0 ) {
				phone.sendSMS( message, toWhom, -1, smsToken, acc_id ) ;
			} else {
				int dest=destIndex ;
				if( destIndex == -1 ) {
					dest = getDestIndex( acc_id, toWhom ) ;
					}
				phone.sendSMS( message, toWhom, dest, smsToken, acc_id ) ;
				}
		}
        
    /// <summary>
    /// With no target given, the account's own user name is used. The token is incremented but no
    /// message is stored, so ChatMessegeFinishedDelegate ignores the engine's result for it.
    /// </summary>
    public void sendINFO(String message, int acc_id = 0, int destIndex = -1, string toWhom = "")
        {
        if (String.IsNullOrEmpty(toWhom))
            {
            toWhom = getUsername(acc_id);
            }
        smsToken++;

		if( toWhom.IndexOf("@") >= 0 ) {
				phone.sendINFO( message, toWhom, -1, smsToken, acc_id ) ;
			} else {
				int dest=destIndex ;
				if( destIndex == -1 ) {
					dest = getDestIndex( acc_id, toWhom ) ;
					}
				phone.sendINFO( message, toWhom, dest, smsToken, acc_id ) ;
				}
		}
        
    /// <summary>
    /// The engine calls the given action through its DAppInstanceID delegate.
    /// </summary>
    public void setAppInstanceDelegate(Action<int> newDelegate)
        {
        phone.appInstanceIDdelegate = new DAppInstanceID(newDelegate);
        }
    /// <summary>
    /// The engine calls the given action through its DTypingState delegate.
    /// </summary>
    public void setTypingStateDelegate(Action<string, bool> newDelegate)
        {
        phone.typingStateDelegate = new DTypingState(newDelegate);
        }

        // Shows about to be sent SMS in chat window*/
        // used when message is sent otside a call + when 200 ok is received and keyword is matched
    public void ChatMessageShowSending(ChatMessage newMessage)
        {
        // Only shows the message; nothing is sent. A missing or "n/a" status becomes Pending.
        smsToken++;
        if ((String.IsNullOrEmpty(newMessage.Status)) || (newMessage.Status == "n/a"))
            {
            newMessage.Status = "Pending";
            }
        NewChatMessageNotify(ref newMessage);
        }
 
    // Shows about to be sent SMS in chat window*/
    public String ChatMessageShowSending(String message, String toWhom, Contact newCont, int acc_id)
        {
        // Builds a Pending outgoing message for the chat views. The contact passed in wins,
        // otherwise an unknown contact is built from the address. The Id is read before
        // notification and returned so that the caller can match it later.
        ChatMessage newCmiObj = new ChatMessage();
        newCmiObj.MessageText = message;
        newCmiObj.Incoming = false;

        ContactExtractor ce = new ContactExtractor(toWhom);
        Contact co;
        if (newCont != null)
            {
            co = newCont;
            }
        else
            {
            co = getMessageInitiationContact(ce);
            }

        if (String.IsNullOrEmpty(accConfig[acc_id].displayName))
            {
            newCmiObj.LocalContact = accConfig[acc_id].userName;
            }
        else
            {
            newCmiObj.LocalContact = accConfig[acc_id].displayName;
            }

        newCmiObj.Contact = co;
        newCmiObj.Address = ce.Ident;
        newCmiObj.AddressInt = ce.IsInt;
        newCmiObj.DisplayName = co.DisplayName;
        newCmiObj.ContactID = co.Id;
        newCmiObj.Status = "Pending";

        smsToken++;
        String id = newCmiObj.Id;
        NewChatMessageNotify(ref newCmiObj);
        return id;
        }

    // Delegate updates the status of a sent SMS in chat window*/
    public void ChatMessegeFinishedDelegate(String messageId, int myToken, String resultText)
        {
        // Results for tokens not in tempSmsList are ignored. An empty resultText means Sent and
        // any text means Error. The updated message is shown only while real-time chat is
        // unavailable.
        CommonLogger.Debug("AppCente.Chat, ChatMessegeFinishedDelegate(String messageId, int myToken, String resultText): called");

        if (tempSmsList == null || tempSmsList.Count == 0 || !tempSmsList.ContainsKey(myToken))
            {
            return;
            } // sent by other application

        ChatMessage newCmi;
        try
            {
            newCmi = tempSmsList[myToken];
            tempSmsList.Remove(myToken);
            }
        catch (Exception ex)
            {
            CommonLogger.Debug("AppCente.Chat, ChatMessegeFinishedDelegate(String messageId, int myToken, String resultText): error processing myToken", ex);
            return;
            }

        if (String.IsNullOrEmpty(resultText))
            {
            newCmi.Status = "Sent";
            }
        else
            {
            newCmi.Status = "Error";
            }

        if (!ChatRealTimeEnabled)
            {
            // don't log text messages when RT is enabled.
            NewChatMessageNotify(ref newCmi);
            } // if (!ChatRealTimeEnabled)
        CommonLogger.Debug("AppCente.Chat, ChatMessegeFinishedDelegate(String messageId, int myToken, String resultText): finished");
        }

    // Delegate shows recieved SMS in chat window*/
    public void NewChatMessageDelegate(String messageId, String fromWhomFull, String message, String to, String timeInfo)
        {
        // An empty message works as a real-time signal and only clears WaitWithRTP. With real-time
        // chat available, the text goes to the real-time path. Otherwise a New incoming message is
        // built, with a timestamp when timeInfo parses.
        CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate(String messageId, String fromWhomFull, String message, String to, String timeInfo): called");

        // understand message.
        if (String.IsNullOrEmpty(message))
            {
            WaitWithRTP = false; // continue realtime immediately
            CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate(String messageId, String fromWhomFull, String message, String to, String timeInfo): message is empty, exiting");
            return;
            }


        ContactExtractor ce = new ContactExtractor(fromWhomFull);

        if (ChatRealTimeEnabled)
            {
            // if realtime, call anoter function
            CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate(String messageId, String fromWhomFull, String message, String to, String timeInfo): rtp chat enabled, calling NewChatMessageRtDelegate ");
            NewChatMessageRtDelegate(messageId, ce.Ident, message);
            CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate(String messageId, String fromWhomFull, String message, String to, String timeInfo): exiting");
            return;
            }

        Contact newContact = getMessageInitiationContact(ce);

        ChatMessage newCmiObj = new ChatMessage();
        newCmiObj.MessageText = message;
        newCmiObj.Incoming = true;
        newCmiObj.Status = "New";

        DateTime messTime;

        // DateTime.TryParse uses the current culture, and text that cannot be parsed leaves the
        // message's default dates.
        if ((!String.IsNullOrEmpty(timeInfo)) && DateTime.TryParse(timeInfo, out messTime))
            {
            newCmiObj.DateAdded = new DateTime(messTime.Ticks);
            newCmiObj.DateEdited = new DateTime(messTime.Ticks);
            }

        newCmiObj.LocalContact = to;
        newCmiObj.Contact = newContact;
        newCmiObj.Address = ce.Ident;
        newCmiObj.AddressInt = ce.IsInt;
        // The display name comes from the sender address's user name, or "Unknown".
        if (ce.HaveUsername)
            newCmiObj.DisplayName = ce.Username;
        else
            newCmiObj.DisplayName = "Unknown";

        newCmiObj.ContactID = "";

        NewChatMessageNotify(ref newCmiObj);
        CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate(String messageId, String fromWhomFull, String message, String to, String timeInfo): finished");
        } // function NewChatMessageDelegate


    // Used in outside-of-call messegaing to fetch appropiate local user display name
    public void NewChatMessageDelegate2(String messageId, int call_id, String message, String to)
        {
        // Finds the call by engine id and passes its local_info as the sender address. Messages
        // for unknown call ids are dropped.
        CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate2(String messageId, int call_id, String message, String to): called");

        foreach (var pair in ciTable)
            {
            if (call_id == pair.Value.id)
                {
                NewChatMessageDelegate(messageId, pair.Value.local_info, message, to, "");
                CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate2(String messageId, int call_id, String message, String to): messagge processed, exiting");
                return;
                }
            }
        CommonLogger.Debug("AppCente.Chat, NewChatMessageDelegate2(String messageId, int call_id, String message, String to): finished");
        } // NewChatMessageDelegate2 



    // Called from NewChatMessageDelegate only
    protected void NewChatMessageRtDelegate(String messageId, String fromWhom, String message)
        {
        // Applies real-time text to the received buffer under the lock. \r\n becomes \n, lone \r
        // is dropped, and \b removes the last character. Example: buffer "abc" with input "\bd"
        // gives "abd". Every character is counted, the whole buffer is sent as one message, and
        // errors are swallowed.
        lock (chatRtDataLock)
            {
            try
                {
                chatRtAddrFrom = fromWhom;
                message = message.Replace("\r\n", "\n");

                for (int i = 0; i < message.Length; i++)
                    {
                    String ch = message[i].ToString();
                    switch (ch)
                        {
                        case "\r": break;
                        case "\b":
                            {
                            chatRtBufferRx = chatRtBufferRx.Remove(chatRtBufferRx.Length - 1);
                            ReceivedCounterIncrement();
                            break;
                            }
                        case "\n":
                        case "\r\n":
                        case "\t":
                        case "\v":
                            {
                            chatRtBufferRx = chatRtBufferRx + ch;
                            ReceivedCounterIncrement();
                            break;
                            }
                        default:
                            {
                            chatRtBufferRx = chatRtBufferRx + ch;
                            ReceivedCounterIncrement();
                            break;
                            }
                        } // switch
                    }

                ChatMessage newCmi = new ChatMessage();

                newCmi.MessageText = chatRtBufferRx.Replace("\n", "\r\n");
                newCmi.Incoming = true;
                newCmi.Status = "New";
                NewChatMessageNotify(ref newCmi);
                }
            catch (Exception ex)
                {
                } // catch 
                


            } // lock

        } // function NewChatMessageRtDelegate

    private void ReceivedCounterIncrement()
        {
        // Count number of characters in a carrier.
        foreach (var pair in CiTable)
            {
            // Counts one received character on the call carrying the text.
            AppCallInfo appCallInfo = pair.Value;

            if (appCallInfo.id == chatCallId)
                {
                appCallInfo.ChatCharactersReceived++;
                }
            }
        }
        
    // Notify all views that new chat message was sent or recieved*/
    public void NewChatMessageNotify(ref ChatMessage newCMI)
        {
        // Full views are called through TheChatForm, with Invoke when needed; short views are
        // called directly.
        if (connectChatMessage != null)
            {
            foreach (IViewChatMessage aux in connectChatMessage)
                {
                if (aux.TheChatForm.InvokeRequired)
                    {
                    aux.TheChatForm.Invoke(
                        new Action<ChatMessage>(aux.NewChatMessage),
                        new Object[] { newCMI });
                    }
                else
                    {
                    aux.NewChatMessage(newCMI);
                    }
                } // foreach
            } // if( connectChatMessage != null )

        if (chatMessageShortListeners != null)
            {
            foreach (IViewChatMessageShort aux in chatMessageShortListeners)
                {
                aux.NewChatMessage(newCMI);
                }
            }
        } // public void NewChatMessageNotify( ref ChatMessage newCMI )


    /// <summary>
    /// Runs ConfigChanged for each chat view on that view's form thread.
    /// </summary>
    public void ChatConfigChangedTHREAD()
        {
        CommonLogger.Debug("AppCente.Chat, ChatConfigChangedTHREAD(): called");
        if (connectChatMessage == null)
            {
            CommonLogger.Debug("AppCente.Chat, ChatConfigChangedTHREAD(): no connector, exiting");
            return;
            }

        foreach (IViewChatMessage icm in connectChatMessage)
            {
            if (icm.TheChatForm.InvokeRequired)
                {
                icm.TheChatForm.Invoke(
                    new Action<IViewChatMessage>(ChatConfigChanged),
                    new Object[] { icm });
                }
            else
                {
                ChatConfigChanged(icm);
                } // end of TheChatForm.InvokeRequired
            }

        CommonLogger.Debug("AppCente.Chat, ChatConfigChangedTHREAD(): finished");
        } // function ChatConfigChangedTHREAD()

    private void ChatConfigChanged(IViewChatMessage icm)
        {
        icm.ConfigChanged();
        } // private void ChatConfigChanged

    #endregion  // Chat Methods



    #region AppForceClose Methods

    // Adds a listener to sense if we want to close this AppPhone from another GUI widget */
    public void addAppCloseNotifyListener(IViewCloseAppNotify newAppCloseNotify)
    {
        // Replaces any earlier listener.
        appForceCloseListener = newAppCloseNotify ;
	} // public void addAppCloseNotifyListener()


    /// <summary>
    /// Engine callback for a close request, passed on to the close listener.
    /// </summary>
    private void OnCloseApplicationRequestDelegate()
        {
        CommonLogger.Debug("AppCente.CloseApplication, OnCloseApplicationRequestDelegate(): called");

        sendCloseApplicationNotify() ;

        CommonLogger.Debug("AppCente.CloseApplication, OnCloseApplicationRequestDelegate(): finished");
        } // OnCloseApplicationRequestDelegate()

    /// <summary>
    /// The listener's AppCloseNotify runs on its status form thread.
    /// </summary>
    private void sendCloseApplicationNotify()
        {
        if (appForceCloseListener != null)
            {
            if (appForceCloseListener.TheStatusForm.InvokeRequired)
                {
                appForceCloseListener.TheStatusForm.Invoke(
                    new Action(appForceCloseListener.AppCloseNotify));
                }
            else
                {
                appForceCloseListener.AppCloseNotify();
                }
            } // appForceCloseListener != null
        }

    #endregion AppForceClose Methods




    #region Contacts Methods
    /// <summary>
    /// Loads the contacts table, then the groups table.
    /// </summary>
    protected void ReadContactsData() {
        contactsDB.updateContactsTable();
        RefreshGroupData();
        }

    public void RefreshGroupData()
        {
        contactsDB.updateGroupsTable();
        }

    public void CmdMakeCallOnCurrContact() {
            if (!IsLoggedIn)
                return;

            Contact cont = null;
            if (cont == null)
                return;

            ContactItemPhone ph = cont.Phones.Primary;
            if (ph == null)
                return;

            addNewCallInitEntry(ph.Number, cont);
            MakeCall(ph.Number, true); // true = with video
            } // public void CmdMakeCallOnCurrContact( )

    public void CmdAddContact(String user = null)
        {
        } // public void CmdAddContact( )


    public void CmdRemoveCurrContact() {
        } // public void CmdRemoveCurrContact( )


    public void CmdAddGroup() 
        {
        } // public void CmdAddGroup()

    public void CmdRemoveCurrGroup() {
        } // public void CmdRemoveCurrGroup()
        
    /// <summary>
    /// Numeric addresses are looked up as phone numbers, others as SIP addresses.
    /// </summary>
    public string getContactIdForAddr(string Number, bool isInt)
        {
        if (isInt)
            {
            return contactsDB.getContactID_INT(Number);
            }           
        else
            {
            return contactsDB.getContactID_SIP(Number);
            }
        }
    
    /// <summary>
    /// Returns "" when no contact matches the address.
    /// </summary>
    public string getUsernameForAddr(string Number, bool isInt)
        {
        string itemID = getContactIdForAddr(Number, isInt);

        if (String.IsNullOrEmpty(itemID))
            {
            return "";
            }
        else
            {
            return contactsDB.getUsername_ID(itemID);
            }
        }

    /// <summary>
    /// Write-only; the contact event delegates below read it.
    /// </summary>
    public IViewContact ContactChangedConnector
        {
        set { contactChangedConnector = value; }
        }

    // event invoked when something in contacts is added externally
    public void NewContactEventAddDelegate(String newContactEventData)
    {
        // Dropped when no connector is set; otherwise ContactChangedAdd runs on the contact form's
        // thread.
        CommonLogger.Debug("AppCente.Contacts, NewContactEventAddDelegate(String newContactEventData): called");

        if (contactChangedConnector == null)
        {
            CommonLogger.Debug("AppCente.Contacts, NewContactEventAddDelegate(String newContactEventData): no connector, exiting");
            return;
        }

        if (contactChangedConnector.TheContactForm.InvokeRequired)
        {
            contactChangedConnector.TheContactForm.Invoke(
                new Action<String>(contactChangedConnector.ContactChangedAdd),
                new Object[] { newContactEventData });
        }
        else
        {
            contactChangedConnector.ContactChangedAdd(newContactEventData);
        } // end of ContactForm.InvokeRequired

        CommonLogger.Debug("AppCente.Contacts, NewContactEventAddDelegate(String newContactEventData): finished");
    } // NewContactEventAddDelegate()


    // event invoked when something in contacts is removed externally
    public void NewContactEventDelDelegate(String newContactEventData)
    {
        // Same as the add delegate, using ContactChangedDel.
        CommonLogger.Debug("AppCente.Contacts, NewContactEventDelDelegate(String newContactEventData): called");

        if (contactChangedConnector == null)
        {
            CommonLogger.Debug("AppCente.Contacts, NewContactEventDelDelegate(String newContactEventData): no connector, exiting");
            return;
        }

        if (contactChangedConnector.TheContactForm.InvokeRequired)
        {
            contactChangedConnector.TheContactForm.Invoke(
                new Action<String>(contactChangedConnector.ContactChangedDel),
                new Object[] { newContactEventData });
        }
        else
        {
            contactChangedConnector.ContactChangedDel(newContactEventData);
        } // end of ContactForm.InvokeRequired

        CommonLogger.Debug("AppCente.Contacts, NewContactEventDelDelegate(String newContactEventData): finished");
    } // NewContactEventDelDelegate()


    public void RefreshContacts() 
        {
    }

    #endregion Contacts Methods



    #region OtherNotifications Methods
    /// <summary>
    /// Replaces the single notification view.
    /// </summary>
    public void setOtherNotifications( IViewOtherNotifications newOtherNotifications ) {
        otherNotificationsI = newOtherNotifications;
    }


    /// <summary>
    /// Without a notification view nothing happens. Otherwise the alert and the alert-device test
    /// run on the view's form thread.
    /// </summary>
    private void AlertNotifyTHREAD() {
        CommonLogger.Debug("AppCente.Notifications, AlertNotifyTHREAD(): called"); 
        if( otherNotificationsI == null ) {
        	CommonLogger.Debug("AppCente.Notifications, AlertNotifyTHREAD(): no connector, exiting"); 
        	return ; }

        if( otherNotificationsI.TheNotifyForm.InvokeRequired ) {
            otherNotificationsI.TheNotifyForm.Invoke(new Action(AlertNotify));
		}
		else {
			AlertNotify() ;
		} // else -> if( .InvokeRequired )
		CommonLogger.Debug("AppCente.Notifications, AlertNotifyTHREAD(): finished"); 
	} // function AlertNotifyTHREAD()


    private void AlertNotify() {
        if( otherNotificationsI != null) {
            otherNotificationsI.Alert();
		}
        TestAlertDevice();
	} // private void AlertNotify()
        
    /// <summary>
    /// DoLogin calls this before initializing the stack, so the view can get ready.
    /// </summary>
    private void BeforeInitStackNotifyTHREAD() {
        if( otherNotificationsI == null ) {
        	return ; }

        if (otherNotificationsI.TheNotifyForm.InvokeRequired)
            {
            otherNotificationsI.TheNotifyForm.Invoke(
                new Action(BeforeInitStackNotify));
		}
		else {
			BeforeInitStackNotify() ;
		} // else -> if( .InvokeRequired )
	} // function BeforeInitStackNotifyTHREAD()

    private void BeforeInitStackNotify() {
        if( otherNotificationsI != null) {
            otherNotificationsI.BeforeInitStack() ;
		}
	} // private void BeforeInitStackNotify()


    /// <summary>
    /// Passes the end of AVI answering, and whether it was the video port, to the notification view
    /// on its thread.
    /// </summary>
    public void AviAnswerEndedTHREAD( bool videoPort ) {
        if( otherNotificationsI == null ) {
        	return ; }

        if( otherNotificationsI.TheNotifyForm.InvokeRequired ) {
            otherNotificationsI.TheNotifyForm.Invoke(new Action<bool>(AviAnswerEnded), new Object[]{videoPort});
		}
		else {
			AviAnswerEnded(videoPort) ;
		} // else -> if( .InvokeRequired )
	} // function AviAnswerEndedTHREAD()


    public void AviAnswerEnded( bool videoPort ) {
        if( otherNotificationsI != null) {
            otherNotificationsI.AviAnswerEnded(videoPort);
		}
	} // public void AviAnswerEnded()


    /// <summary>
    /// Both branches end in the view's MWINotify, directly or through Invoke.
    /// </summary>
    public void MWIDelegateTHREAD( String ctype, String body ) {
        if( otherNotificationsI == null ) {
        	return ; }

        if( otherNotificationsI.TheNotifyForm.InvokeRequired ) {
            otherNotificationsI.TheNotifyForm.Invoke(new Action<String, String>(otherNotificationsI.MWINotify), new Object[]{ctype, body});
		}
		else {
			MWIDelegate( ctype, body ) ;
		} // else -> if( .InvokeRequired )
	} // function MWIDelegateTHREAD()


    /// <summary>
    /// Passes a changed alert-device list to the notification view.
    /// </summary>
    public void AlertDelegateTHREAD( string list ) 
	{
        if (otherNotificationsI == null)
        {
            return;
        }

        if (otherNotificationsI.TheNotifyForm.InvokeRequired)
        {
            otherNotificationsI.TheNotifyForm.Invoke(new Action<String>(otherNotificationsI.OnAlertDeviceListChange), new Object[] { list });
        }
        else
        {
            OnAlertDeviceListChangeNotify(list);
        } // else -> if( .InvokeRequired )
    } // function AlertDelegateTHREAD()

    
    /// <summary>
    /// Passes a DTMF digit received on a call to the notification view.
    /// </summary>
    public void OnDTMFDelegateTHREAD(int call_id, int dtmf)
    {
         if( otherNotificationsI == null ) {
        	return ; }

        if( otherNotificationsI.TheNotifyForm.InvokeRequired ) {
            otherNotificationsI.TheNotifyForm.Invoke(new Action<int, int>(otherNotificationsI.OnForwardDTMF), new Object[]{call_id, dtmf});
		}
		else {
            OnForwardDTMFNotify(call_id, dtmf);
		} // else -> if( .InvokeRequired )
	}// function OnDTMFDelegateTHREAD()    

    public void MWIDelegate( String ctype, String body ) {
        if( otherNotificationsI != null) {
            otherNotificationsI.MWINotify(ctype, body);
		}
	} // public void MWIDelegate()

    public void OnAlertDeviceListChangeNotify(string list)
    {
        if( otherNotificationsI != null) {
            otherNotificationsI.OnAlertDeviceListChange(list);
		}
    }

    public void OnForwardDTMFNotify(int call_id, int dtmf)
    {
        if (otherNotificationsI != null)
        {
            otherNotificationsI.OnForwardDTMF(call_id, dtmf);
        }
    }

    public void WelcomeVideoListChangedNotify()
    {
        if (otherNotificationsI != null)
            {
            otherNotificationsI.WelcomeVideoListChanged();
            }
    }

	/// <summary>
	/// Full video views. The constructor creates the list, and each notification filters the views
	/// by InterfaceType.
	/// </summary>
	List<IViewConnectVideo> connectVideoListener;
    
    /// <summary>
    /// Starts a long-operation indicator in the notification view, on its thread.
    /// </summary>
    private void LongInfoStartTHREAD( int newId, string newMess, Control newOwner )
    {
        if( otherNotificationsI == null ) {
            return ; }

        if( otherNotificationsI.TheNotifyForm.InvokeRequired ) {
            otherNotificationsI.TheNotifyForm.Invoke(
                new Action<int, String, Control>( otherNotificationsI.LongProcessInfoStart ),
                new Object[] { newId, newMess, newOwner });
            }
            else {
            otherNotificationsI.LongProcessInfoStart( newId, newMess, newOwner ) ;
            } // else -> if( .InvokeRequired )
    } // function void LongInfoStartTHREAD( int newId, string newMess, Control newOwner )


    public void LongInfoStart( int newId, string newMess, Control newOwner ) {
        LongInfoStartTHREAD(  newId,   newMess,  newOwner ) ;
        } // public void LongInfoStart( int newId, string newMess, Control newOwner )

    /// <summary>
    /// Ends the long-operation indicator with the given id.
    /// </summary>
    private void LongInfoEndTHREAD( int newId )
    {
        if( otherNotificationsI == null ) {
            return ; }

        if( otherNotificationsI.TheNotifyForm.InvokeRequired ) {
            otherNotificationsI.TheNotifyForm.Invoke(
                new Action<int>( otherNotificationsI.LongProcessInfoEnd ) ,
                new Object[] { newId } ) ;
            }
            else {
            otherNotificationsI.LongProcessInfoEnd( newId ) ;
            } // else -> if( .InvokeRequired )
    } // function void LongInfoEndTHREAD( int newId )


    public void LongInfoEnd( int newId ) {
        LongInfoEndTHREAD( newId ) ;
        }// public void LongInfoEnd( int newId )


    /// <summary>
    /// The notification view chooses when one is set. Otherwise the account's own state is asked
    /// for a valid acc_id, and -1 is returned when neither applies.
    /// </summary>
    public int getDestIndex( int acc_id, string newAddress ) {
        if( otherNotificationsI != null ) {
            return( otherNotificationsI.GetDestIndex( acc_id, newAddress ) ) ;
		}
		if( acc_id >= 0 && acc_id < appAccInfo.Count() ) {
			return( appAccInfo[acc_id].getDestInd( newAddress ) ) ;
		}
		return( -1 ) ;
	} // function getDestIndex

    #endregion OtherNotifications Methods


    #region phone processing Methods

    internal ClassPhone Phone 
		{
			get { return phone ; }
		} // internal ClassPhone Phone

    public AppConfObj AppConf 
		{
			get { return appConf ; }
		} // public AppConfObj AppConf

    /// <summary>
    /// Creates a new engine and binds every engine callback to this instance's methods. The call
    /// and video callbacks bound here are the direct ones, so they run on the engine's thread.
    /// </summary>
    private void InitializePhone(int debugLevel) {
            phone = new ClassPhone(debugLevel);
            phone.regStateDelegate = new DRegStateDelegate(RegStateDelegate);

            phone.callStateDelegate = new DCallStateDelegate(CallStateDelegate);

            phone.connectVideoDelegate = new DConnectVideoDelegate(ConnectVideoDelegate);
            phone.stopVideoDelegate = new DStopVideoDelegate(StopVideoDelegate);

            phone.localCameraPreviewConfigChangedDelegate = new DLocalCameraPreviewConfigChangedDelegate(LocalCameraPreviewConfigChangedDelegate);
            phone.localCameraPreviewInActiveCallChangedDelegate = new DLocalCameraPreviewInActiveCallChangedDelegate(LocalCameraPreviewInActiveCallChangedDelegate);

            phone.callExistsDelegate = new DcallExistsDelegate(callExistsDelegate);
            phone.callIsInConference = new DcallExistsDelegate(callIsInConference);
            phone.onRxStateDelegate = new DonRxStateDelegate(onRxStateDelegate);
            phone.chatMessageFinished = new DChatMessegeFinished(ChatMessegeFinishedDelegate);
            phone.newChatMessage = new DNewChatMessage(NewChatMessageDelegate);
            phone.newChatMessage2 = new DNewChatMessage2(NewChatMessageDelegate2);
            phone.newVoicemail = new DNewVoicemail(updateHistoryVoicemail);

            phone.newContactEventAdd = new DNewContactEvent(NewContactEventAddDelegate);
            phone.newContactEventDel = new DNewContactEvent(NewContactEventDelDelegate);

            phone.chatConfigChangedDelegate = new DChatConfigChanged(ChatConfigChangedTHREAD);
		    phone.alertNotification = new DAlertNotification( AlertNotifyTHREAD ) ;
		    phone.WavPlayEnded = new DWavPlayEnded( WavPlayEndedD ) ;
		    phone.aviAnswerEnded = new DAviAnswerEnded( AviAnswerEndedTHREAD ) ;
			phone.closeApplication = new DCloseApplication(OnCloseApplicationRequestDelegate);
            phone.mwiDelegate = new DmwiDelegate( MWIDelegateTHREAD ) ;
            phone.alertDelegate = new DAlertDeviceListChangedDelegate(AlertDelegateTHREAD);
            phone.onDTMFCallbackDelegate = new DOnDTMFCallbackDelegate(OnDTMFDelegateTHREAD);



            IsTMeetingApply() ;
			} // private void InitializePhone() 


    /// <summary>
    /// Creates a new engine and new account state objects, and empties the call, conference and
    /// pending-message tables.
    /// </summary>
    public void Reinitialize() {
			// no more deloginPhone which may cause NPE
            InitializePhone(GetDebugLevelFromCommandLineArguments());

            appUserData = new AppUserData();
			for( int i=0 ; i < PJSUA_MAX_ACC ; i++ ) {
				appAccInfo[i] = new AppAccInfo() ;
				}
			String appDataPath = System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					Application.ProductName) ;
			ciTable.Clear() ;
			confTable.Clear() ;
			tempSmsList.Clear() ;
			} // public void Reinitialize() 

    /// <summary>
    /// Logs in with the temporary main account.
    /// </summary>
    public void DoLogin() {
			DoLogin( ref tempAccConfig ) ;
			} // public void DoLogin()

    /// <summary>
    /// The view is warned, the account is filled from the stored profile and its ids are computed
    /// before the stack starts. If the stack fails, every existing account state is set to
    /// unauthorized and views are told; otherwise the account is registered.
    /// </summary>
    public void DoLogin(ref PjsuaAccConfig account)
        {
        BeforeInitStackNotifyTHREAD();

        putUserData(ref account);
        setAccConfig(ref account);
        if (Phone.InitStack() != PJ_SUCCESS)
            {
            for (int i = 0; i < PJSUA_MAX_ACC; i++)
                {
                if (appAccInfo[i] != null)
                    {
                    appAccInfo[i].status = pjsip_status_code.PJSIP_SC_UNAUTHORIZED;
                    appStateNotify(i) ;
                    }
                }
            return;
            }
        else
            {
        AddAccount(ref account);
            }

        } // public void DoLogin(ref PjsuaAccConfig account)

    /// <summary>
    /// Does nothing once the engine is gone.
    /// </summary>
    public void RegisterThread() {
            if (phone != null) {
                phone.RegisterThread() ;
            }
		} // public void RegisterThread( )

    /// <summary>
    /// Turns an AppAccInfo into an engine configuration with one credential. Example mapping:
    /// trpTCP gives tcp, trpPhoenix gives phoenix, and any other value gives udp. Destinations and
    /// TURN servers are copied, and the config and info are stored at the index the engine returns.
    /// </summary>
    public void AddAccountInfo(AppAccInfo account)
        {
        PjsuaAccConfig accC = new PjsuaAccConfig();
        PjsipCredInfo credentials = new PjsipCredInfo();

        accC.AppUser = account.AppUser;
        accC.countryIso = account.countryIso;
        accC.AppPassword = account.AppPassword;
        accC.AppPasswordRem = account.AppPasswordRem;

        accC.cred_info.Add(credentials);
        accC.cred_count++;

        credentials.realm = account.realm;
        credentials.scheme = account.scheme;
        credentials.username = account.username;
        credentials.authorization = account.authorization;
        credentials.data = account.data;

        accC.displayName = account.dispName;
        accC.domain = account.domain;
        accC.domainPort = account.domainPort;
        accC.UserID = account.userID;
        accC.userName = account.username;
        accC.countryIso = account.countryIso;
        accC.rfc5626_instance_id = account.rfc5626_instance_id;
        accC.doRegistation = account.doRegistration;
        accC.use_ice = account.use_ice;
        switch (account.transport)
            {
            case EnumTransportType.trpPhoenix:
                {
                accC.sip_transport = PjsuaTransportType.phoenix;
                break;
                }
            case EnumTransportType.trpTCP:
                {
                accC.sip_transport = PjsuaTransportType.tcp;
                break;
                }
            default:
                {
                accC.sip_transport = PjsuaTransportType.udp;
                break;
                }
            } // switch

        for (int j = 0; j < account.dests.Count; j++)
            {
            accC.AddDest(new PjsuaServerDef(account.dests[j].Server, account.dests[j].Port));
            }
        for (int j = 0; j < account.turns.Count; j++)
            {
            accC.AddTurn(new PjsuaTurnDef(account.turns[j].Server, account.turns[j].Port,
                account.turns[j].Realm, account.turns[j].User, account.turns[j].Password));
            }
        setAccConfig(ref accC);
        int accInd = Phone.AddAccount(accC);
        accConfig[accInd] = accC;
        appAccInfo[accInd] = account;
        }


    /// <summary>
    /// The slot at the returned id must already hold an AppAccInfo, because its status is set to
    /// Trying and views are told.
    /// </summary>
    public int AddAccount(ref PjsuaAccConfig account)
        {
        int retInd = Phone.AddAccount(account);
        accConfig[retInd] = account;
        appAccInfo[retInd].status = pjsip_status_code.PJSIP_SC_TRYING;
        appStateNotify(retInd);
        return retInd;
        }

        #region New call state

    /// <summary>
    /// Reads the engine's tmId for this call into the call info.
    /// </summary>
    public void UpdateTmId(ref AppCallInfo newACI)
        {
        newACI.tmId = phone.GetTmId(newACI.id);
        }
        #endregion New call state

    /// <summary>
    /// Status of account 0 only.
    /// </summary>
    public pjsip_status_code LoginStatus {
            get {
                return appAccInfo[0].status ;
            } // get
			} 


     /// <summary>
     /// True when any account slot reports status 200 OK.
     /// </summary>
     public Boolean IsLoggedIn
        {
        get
            {
            for (int i = 0; i < PJSUA_MAX_ACC; i++)
                {
                if (appAccInfo != null && appAccInfo[i] != null && appAccInfo[i].status == pjsip_status_code.PJSIP_SC_OK)
                    {
                    return (true);
                    }
                } // for
            return false;
            } // get
        } // public Boolean IsLoggedIn


    // has given call holded status
    public Boolean IsCallOnHold (String call_id) {
			// Held by either side counts as on hold. An unknown or null id throws inside the try
			// and gives false.
			try {
					return( 
						ciTable[ call_id ].currState.IsLocalHold || 
						ciTable[ call_id ].currState.IsRemoteHold 
						) ;
				} catch {
					return( false ) ;
					}
			} // public Boolean IsCallOnHold()

    // end all calls 
    public void EndAllCalls()
    {
        // The ids are copied first, so that removals from ciTable made while calls are ending do
        // not disturb the loop.
        if (ciTable.Count > 0)
            {
            List<string> callIds = new List<string>();
            foreach (var pair in ciTable)
                {
                callIds.Add(pair.Key);
                }
            for (int i = 0; i < callIds.Count; i++)
                {
                EndCall(callIds[i]);
                } // for
            }
        } // public void EndAllCalls()

    /// <summary>
    /// Safe to call repeatedly; later calls find the engine already null.
    /// </summary>
    public void PhoneDeinitialize() {
			if( phone != null ) {
				phone.Dispose() ;
				phone = null ;
				}
			} // public void PhoneDeinitialize()
        
        // detects if "transaction" for given number is running, returns true if it is
    public Boolean checkCallExists(String address)
        {
        // Both sides are reduced to the user part between the first ':' and '@'. Example:
        // "sip:user1@host" becomes "user1". A match in either direction counts, so "12" matches
        // "123". A call that the engine confirms gives true; a stale match is removed from
        // ciTable.
        if (ciTable == null)
            return false;

        // parse address

        int startInd = address.IndexOf(":");
        int endInd = address.IndexOf("@");
        if (startInd >= 0 && endInd > 0 && endInd > startInd)
            {
            address = address.Substring(startInd + 1, endInd - startInd - 1);
            }

        String callIDref = "";

        foreach (var pair in ciTable)
            {
            String fullAddr = pair.Value.remote_info;
            // parse address
            startInd = fullAddr.IndexOf(":");
            endInd = fullAddr.IndexOf("@");

            if (startInd >= 0 && endInd > 0 && endInd > startInd)
                {
                fullAddr = fullAddr.Substring(startInd + 1, endInd - startInd - 1);
                }
            if (fullAddr.Contains(address) || address.Contains(fullAddr))
                {

                if (phone.VerifyCallExistence(address))
                    {
                    return true;
                    }
                else
                    {
                    callIDref = pair.Key;
                    } // call is deprecated, we can call again
                }
            }

        if (!String.IsNullOrEmpty(callIDref))
            {
            ciTable.Remove(callIDref);
            }

        return false;
        } // public Boolean checkCallExists(String address)
        
    /// <summary>
    /// A newer choice for the same address replaces the older one.
    /// </summary>
    public void addNewCallInitEntry(String newAddress, Contact newContact)
    {
        ContactExtractor ce = new ContactExtractor(newAddress);

        if( newCallContact.ContainsKey( ce.Ident ) ) {
                newCallContact.Remove( ce.Ident ) ;
            }
        newCallContact.Add( ce.Ident, newContact ) ;
        } // addNewCallInitEntry( string newAddress, Contact newContact )


    // method which may be called to initiate a call
    public void MakeCall(String callNumber, Boolean withVideo, int acc_id = 0, Boolean addToConference = false, int destInd = -1, Boolean suspendRing = false)
        {
        // Does nothing when no account is registered or the trimmed number is empty. Outside
        // meeting mode, a call to an address that already has a live call is not placed again.
        if (!IsLoggedIn)
            {
            return;
            }

        callNumber = callNumber.SafeTrim();
        if (String.IsNullOrEmpty(callNumber))
            {
            return;
            }

        if (!isTMeeting && checkCallExists(callNumber))
            {
            // an equal transaction running
            return;
            }

        // The last dialed address is stored in the settings before dialing.
        AppConf.SetLastCallAddress(callNumber);

        phone.suspendRing = suspendRing; // dirty hack for prevent removed video connection ringing !!! 
        if (callNumber.IndexOf("@") >= 0)
            {
            phone.MakeCall(callNumber, withVideo, addToConference, -1, acc_id);
            }
        else
            {
            int dest = destInd;
            if (destInd == -1)
                {
                dest = getDestIndex(acc_id, callNumber);
                }
            phone.MakeCall(callNumber, withVideo, addToConference, dest, acc_id);
            }

        }

    public void SetDoNotDisturb(Boolean flag)
        {
        phone.SetDoNotDisturb(flag);
        }

    /// <summary>
    /// Ends calls from a copy of the conference list, because ending a call removes it from
    /// confTable.
    /// </summary>
    public void EndConfCall()
        {
        List<String> copied = new List<string>();
        foreach (String cur in confTable)
            {
            copied.Add(cur);
            }

        foreach (String cur2 in copied)
            {
            EndCall(cur2);
            }

        }
        // method which may be called to end a call
    public void EndCall(String call_id, AppCallInfo currCallInfo = null)
        {

        // Uses the stored entry, or the given info when the call is already gone from ciTable. The
        // call leaves the conference first and is marked as ended locally.
        AppCallInfo appCallInfo;
        if (!ciTable.TryGetValue(call_id, out appCallInfo))
            {
            appCallInfo = null;
            }

        if (appCallInfo == null)
            {
            appCallInfo = currCallInfo;
            }

        if(appCallInfo != null)
            {
            if (appCallInfo.currState.IsInConference)
            {
                ConfRemCall(call_id);
            }
            appCallInfo.currState.IsRemoteEnded = false; // from HERE we are doing manual ending
            // make way to stop history processing quickly
            AppCallInfo ninfo = new AppCallInfo();
            // A DISCONNECTED copy with status 200 is processed on a new thread. That thread waits
            // for callStateMutex, so calling EndCall from within processCallState does not
            // re-enter the chain.
            appCallInfo.CopyTo(ref ninfo);
            ninfo.state = pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED;
            ninfo.last_status = 200;
            ninfo.last_status_text = "Call ended";

            new System.Threading.Thread(CallStateDelegate) { Name = "endCall thread" }.Start(ninfo);

            phone.EndCall(appCallInfo.id);

            // In meeting mode the codec priorities are restored after every ended call.
            if (isTMeeting)
                {
                AppConf.ChangeRedCodecPriority(true);
                AppConf.ChangeH263PCodecPriority(true);
                }
            }
            } // public void EndCall()
        

        // puts call on hold*/
    public void CallHold(String call_id)
        {
        // Unknown call_ids are ignored.
        if (ciTable != null)
            {
            AppCallInfo ati;
            if (ciTable.TryGetValue(call_id, out ati))
                {
                phone.Hold(ati.id);
                }
            }
        }

        // puts call on UnHold*/
    public void CallUnHold(String call_id)
        {
        // Unknown call_ids are ignored.
        if (ciTable != null)
            {
            AppCallInfo ati;
            if (ciTable.TryGetValue(call_id, out ati))
                {
                phone.UnHold(ati.id);
                }
            }
        }


    // method which may be called to answer a call
    public void answerCall(AppCallInfo aci, Boolean withVideo)
        {
        // The video choice is stored on the call before the engine answers, together with the
        // call's auto-answer flag.
        if (aci != null)
            {
            aci.currState.IsVideoAllowed = withVideo;
            phone.AnswerCall(aci.id, withVideo, aci.currState.IsAutoAnswered);
            }
        }

    // method which may be called to answer a call
    public void answerCall(String call_id, Boolean withVideo)
        {
        // Null or unknown ids are ignored.
        AppCallInfo aci;
        if (call_id != null && ciTable.TryGetValue(call_id, out aci))
            {
            answerCall(aci, withVideo);
            }
        } // public void answerCall()


    // method which may be called to answer a call
    public void answerCallConditionally(String call_id, Boolean withVideo)
        {
        // With conditions on, other calls are put on hold and the answer waits in the condition
        // worker until they are all held locally. Otherwise the call is answered at once.
        if (conditionsEnabled)
            {
            System.Console.WriteLine("Ading conditional request for answerCall");

            // put all calls on hold to release stream
            HoldAllButOne(call_id);
            addCondition_AnswerCallWhenAllAreOnHold(call_id, withVideo);
            }
        else
            {
            answerCall(call_id, withVideo);
            }


        } // public void answerCallConditionally()


    /// <summary>
    /// Does nothing without an engine, a table or a target. Addresses with @ use destination -1,
    /// others destIndex or getDestIndex.
    /// </summary>
    public void forwardCall(String call_id, String callNumber, int acc_id = 0, int destIndex = -1)
        {
        if (ciTable == null || phone == null || String.IsNullOrEmpty(callNumber))
            {
            return;
            }

        AppCallInfo aci;
        if (ciTable.TryGetValue(call_id, out aci))
            {
            if (callNumber.IndexOf("@") >= 0)
                {
                phone.ForwardCall(aci.id, callNumber, acc_id, -1);
                }
            else
                {
                int dest = destIndex;
                if (destIndex == -1)
                    {
                    dest = getDestIndex(acc_id, callNumber);
                    }
                phone.ForwardCall(aci.id, callNumber, acc_id, dest);
                }
            }

        } // public void forwardCall( ...)



    /// <summary>
    /// The character is cast to sbyte for the engine. Example: '5' is sent as 53.
    /// </summary>
    public void sendDTMF(String call_id, char symbol)
        {
        if (ciTable == null || phone == null)
            {
            return;
            }

        AppCallInfo aci;

        if (ciTable.TryGetValue(call_id, out aci))
            {
            phone.SendDTMF((sbyte)symbol, aci.id);
            }
        } // public void sendDTMF( ...)


    /// <summary>
    /// Marks video as allowed, then asks the engine to start sending it.
    /// </summary>
    public void requestStartVideo(String call_id)
        {
        AppCallInfo aci;

        if (ciTable.TryGetValue(call_id, out aci))
            {
            aci.currState.IsVideoAllowed = true;
            phone.StartVideoTransmition(aci.id) ;
            }
        }


    /// <summary>
    /// Marks video as not allowed, then stops it for the call, passing false because the call has
    /// not ended.
    /// </summary>
    public void requestStopVideo(String call_id)
        {
        AppCallInfo aci;

        if (ciTable.TryGetValue(call_id, out aci))
            {
            aci.currState.IsVideoAllowed = false;
            phone.StopVideo(aci.id, aci.call_id, false);
            }
        }

public void SendDeleteVoicemail(string mess_id)
    {
        phone.sendVoicemailDelete(mess_id);
    } // public void SendDeleteVoicemail(string)

    /// <summary>
    /// A known call passes its incoming flag; otherwise false is passed.
    /// </summary>
    public void PauseOrResumeLocalVideo(string call_id, Boolean paused)
        {
        if (phone == null)
            {
            return;
            }

        AppCallInfo aci;

        if (!string.IsNullOrEmpty(call_id) && ciTable.TryGetValue(call_id, out aci))
            {
            phone.PauseOrResumeLocalVideoTransmit(paused, aci.currState.IsIncoming);
            }
        else
            {
            phone.PauseOrResumeLocalVideoTransmit(paused, false);
            }
        } // public void PauseOrResumeLocalVideo( ...)

    public void NoticeHold(string call_id)
        {
        AppCallInfo aci;
        ciTable.TryGetValue(call_id, out aci);
        }


    // puts all calls that hadn't been holded internally
    public void HoldActiveCalls()
        {

        // Holds every confirmed call that neither side has put on hold.
        AppCallInfo aci;
        foreach (var pair in ciTable)
            {
            aci = pair.Value;
            if (aci.currState.IsConfirmed
                && !aci.currState.IsLocalHold
                && !aci.currState.IsRemoteHold)
                {
                CallHold(aci.call_id);
                }
            } // foreach ciTable
        } // public void HoldActiveCalls()

    /// <summary>
    /// When video is busy, the engine is also asked to close once the video is released.
    /// </summary>
    public Boolean IsVideoBusy()
        {

        Boolean retVal = phone.IsVideoBusy();
        if (retVal)
            {
            phone.CloseWhenVideoReleased();
            }
        return retVal;

        } // public Boolean IsVideoBusy()

    public String GetVideoQuality()
        {
        return phone.getVidQuality();
        }

    public int GetVideoFPS()
        {
        return phone.getVidFPS();
        }

    public string GetVideoBandwidth()
        {
        return ((phone.getVidBandwidthInKbps()) + " Kbps");
        }

    /// <summary>
    /// An empty table gives true, since zero muted equals zero calls.
    /// </summary>
    public Boolean AllCallsMuted()
        {
        if (phone == null)
            return false;

        int activeCount = 0;

        AppCallInfo aci;

        foreach (var pair in ciTable)
            {
            aci = pair.Value;
            if (aci.currState.IsMute)
                {
                activeCount++;
                }
            }
        return (activeCount == ciTable.Count);
        } // AllCallsMuted()

    /// <summary>
    /// Without an engine, or with no calls, the result is true.
    /// </summary>
    public Boolean NoneCallMuted()
        {
        if (phone == null)
            return true;

        int activeCount = 0;

        AppCallInfo aci;

        foreach (var pair in ciTable)
            {
            aci = pair.Value;
            if (!aci.currState.IsMute)
                {
                activeCount++;
                }
            }

        return (activeCount == ciTable.Count);
        }

    /// <summary>
    /// Muting sets the call's playback volume to 0 and unmuting sets 100. The state changes only on
    /// engine success, and views are notified outside meeting mode.
    /// </summary>
    public void setMuteCaller(String call_id, Boolean muted)
        {
        if (phone == null || ciTable.Count < 0 || !ciTable.ContainsKey(call_id))
            {
            return;
            }

        if (phone.SetNewCallVolLevel(ciTable[call_id].id, muted ? 0 : 100) == PJ_SUCCESS)
            {
            AppCallInfo tempAci = ciTable[call_id];
            tempAci.currState.IsMute = muted;
            if (!IsTMeeting)
                {
                callStateNotify(ref tempAci);
                }
            }
        }

    /// <summary>
    /// Changes only calls whose mute state differs, with the same volume rule as the per-call
    /// overload.
    /// </summary>
    public void setMuteCaller(Boolean muted)
        {
        if (phone == null)
            {
            return;
            }

        AppCallInfo tempAci;

        foreach (var pair in ciTable)
            {
            tempAci = pair.Value;
            if (tempAci.currState.IsMute != muted)
                {
                if (phone.SetNewCallVolLevel(tempAci.id, muted ? 0 : 100) == PJ_SUCCESS)
                    {
                    tempAci.currState.IsMute = muted;
                    if (!IsTMeeting)
                        {
                        callStateNotify(ref tempAci);
                        }
                    }
                }
            }
        }


    /// <summary>
    /// The audio codec is read only for a call that has two-way audio; without active video the
    /// video codec is "NONE".
    /// </summary>
    public void GatherCodecsInformations(AppCallInfo newACI)
        {
        if (CheckAudioMediaIfActive(newACI))
            {
            newACI.SelectedAudioCodec = phone.GetActiveAudioCodec(newACI.id);
            }
        newACI.SelectedVideoCodec = newACI.currState.IsActiveVideo
                                            ? phone.GetActiveVideoCodec(newACI.id)
                                            : "NONE";
        }

    /// <summary>
    /// True when any media entry is audio in both directions.
    /// </summary>
    private bool CheckAudioMediaIfActive(AppCallInfo newACI)
        {
        for (int i = 0; i < newACI.media_cnt; i++)
            {

            if (newACI.media[i].type == (int)pjmedia_type.PJMEDIA_TYPE_AUDIO && newACI.media[i].dir == (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING)
                {
                return (true);
                }
            }
        return (false);
        }

    /// <summary>
    /// Needs at least one call. Unmuting restores the configured microphone level.
    /// </summary>
    public void setMuteAll(Boolean muted)
        {
        if (phone == null || CiTable.Count < 1)
            return;

        phone.SetMicLevel(muted ? 0 : AppConf.GetMicLevel());
        }

    public void setDtmfType(int newType)
        {
        if (phone == null)
            {
            return;
            }

        phone.SetDtmfType(newType);
        }

    // sets call vol level
    public void setCallVol(String call_id, int newVol)
        {
        // The stored volume and view notification follow only on engine success; views are not
        // notified in meeting mode.
        if (phone == null || ciTable.Count < 0 || !ciTable.ContainsKey(call_id))
            {
            return;
            }

        if (phone.SetNewCallVolLevel(ciTable[call_id].id, newVol) == PJ_SUCCESS)
            {
            AppCallInfo tempAci = ciTable[call_id];
            tempAci.currState.Volume = newVol;
            if (!IsTMeeting)
                {
                callStateNotify(ref tempAci);
                }
            }
        } // public void setCallVol(String call_id, int newVol)


    /// <summary>
    /// Changes every call's volume without notifying views.
    /// </summary>
    public void setCallVol(int newVol)
        {
        if (phone == null)
            {
            return;
            }

        AppCallInfo tempAci;

        foreach (var pair in ciTable)
            {
            tempAci = pair.Value;
            if (phone.SetNewCallVolLevel(tempAci.id, newVol) == PJ_SUCCESS)
                {
                tempAci.currState.Volume = newVol;
                }
            }
        }  
    


    /// <summary>
    /// Stores the new microphone volume on the call after engine success.
    /// </summary>
    public void setCallMicVol(String call_id, int newVol)
        {
        if (phone == null || ciTable.Count < 0 || !ciTable.ContainsKey(call_id))
            {
            return;
            }

        if (phone.SetNewCallMicLevel(ciTable[call_id].id, newVol) == PJ_SUCCESS)
            {
            ciTable[call_id].currState.MicVolume = newVol;
            AppCallInfo tempAci = ciTable[call_id];
            if (!IsTMeeting)
                {
                callStateNotify(ref tempAci);
                }
            }
        } // public void setCallMicVol(String call_id, int newVol)
        
    public void PlayResource (int res_ind) {
            phone.PlayResource (res_ind) ;
            }


    public void PlayResourceLevel (int newLevel) {
            phone.PlayResourceLevel (newLevel) ;
            }

    /// <summary>
    /// Sets or clears the server-parameters bit. Example: meeting mode adds appRequireServerParams
    /// to the flags, normal mode removes it. Before the instance exists it does nothing.
    /// </summary>
    private void IsTMeetingApply() {
            if( instance == null || instance.phone == null) { return ; }
            if( isTMeeting ) {
                    phone.AppPredefConf = phone.AppPredefConf | EnumAppPredefConf.appRequireServerParams ;
                } else {
                    phone.AppPredefConf = phone.AppPredefConf & ~EnumAppPredefConf.appRequireServerParams ;
                }

            } // private void IsTMeetingApply()


    // start USB alert
    public void StartUSBAlert()
    {
        // Starts the alert device's ringing.
        phone.AlertDeviceOnRing();
    }

    // stop USB alert
    public void StopUSBAlert()
    {
        phone.AlertDeviceOnRingStop();
    }

    public void TestAlertDevice()
    {
        phone.TestAlertDevice();
    }

    public void ChangeSelectedAlertDevice(string description)
    {
        phone.ChangeSelectedAlertDevice(description);
    }

    #endregion phone processing Methods

    #region testing Methods

    /// <summary>
    /// Shows a modal message box, which blocks the calling thread until it is closed.
    /// </summary>
    public void showMessage( string newMessage ) {
		MessageBox.Show( newMessage, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information ) ;
		} // public void showMessage( ...)



 #region Server

    /// <summary>
    /// Creates the listener on the first pass of the loop when the host has any address, or returns
    /// false when it has none. AcceptSocket blocks until one client connects, and the reader and
    /// writer are set only for a connected socket.
    /// </summary>
    private bool StartServer()
        {
        IPAddress[] localIP = Dns.GetHostAddresses(Dns.GetHostName());

        if (localIP.Count() == 0)
            {
            return false;
            }
        else
            {
            // Test each of the interfaces
            for (int i = 0; i < localIP.Count(); i++)
                {
                if (i == 0)
                    {
                    // Use default port 4444 and listen on all interfaces
                    tcpServerListener = new TcpListener(IPAddress.Any, 4444);
                    break;
                    }
                else
                    {
                    if (i == localIP.Count() - 1)
                        return false;
                    }
                }
            }
        tcpServerListener.AllowNatTraversal(true);

        tcpServerListener.Start();
        Console.WriteLine("Server Started");

        // Accepts wait for an acount of the client

        Socket socketForClient = tcpServerListener.AcceptSocket();

        try
            {
            if (socketForClient.Connected)
                {
                // It establishes the communication to the client

                Console.WriteLine("Client connected");

                // Create to variables of type Stream, which will be used 
                // for interchanging of the information

                NetworkStream networkStream =
                    new NetworkStream(socketForClient);
                serverStreamWriter = new StreamWriter(networkStream);
                serverStreamReader = new StreamReader(networkStream);
                }
            }
        catch (Exception e)
            {
            Console.WriteLine(e.StackTrace);
            return false;
            }

        return true;
        }


    /// <summary>
    /// Each line received is shown in a message box, which blocks this thread, and a fixed reply is
    /// written back. Any error stops the listener and waits for a new client.
    /// </summary>
    private void PerformServer()
        {
        if (!StartServer())
            {
            Console.WriteLine("Unable to start server");
            }

        while (true)
            {
            try
                {
                //recieving
                String serverSendMessage = serverStreamReader.ReadLine();

                if (serverSendMessage != null && serverSendMessage != "")
                    {
                    showMessage(serverSendMessage);
                    }

                //sending 
                serverStreamWriter.WriteLine("Recieved and closed");
                serverStreamWriter.Flush();
                }
            catch (Exception e)
                {
                tcpServerListener.Stop();
                if (!StartServer())
                    {
                    Console.WriteLine("Unable to start server");
                    break;
                    }
                Console.WriteLine("Server restarted");
                }
            }

        }


    /// <summary>
    /// Starts the remote access server.
    /// </summary>
    private void StartRemoteAccessServer()
        {

        // A background thread does not keep the process alive at exit.
        serverThread = new Thread(() => { PerformServer(); });
        serverThread.Name = "StartRemoteAccessServer thread";
        serverThread.IsBackground = true;
        serverThread.Start();

        }
    #endregion Server



    /// <summary>
    /// True when a screen saver is enabled, whether or not it is running.
    /// </summary>
    public static bool GetScreenSaverActive()

        {
        bool Enabled = false;
        SystemParametersInfo(SPI_GETSCREENSAVERACTIVE, 0, ref Enabled, 0);
        return Enabled;
        }

    /// <summary>
    /// True while a screen saver is running.
    /// </summary>
    public static bool GetScreenSaverRunning()
        {
        bool Enabled = false;
        SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref Enabled, 0);
        return Enabled;
        }

    /// <summary>
    /// Posts a close request to each visible window on the screen-saver desktop. When that desktop
    /// cannot be opened, the close request goes to the foreground window.
    /// </summary>
    public static void KillScreenSaver()
        {
        IntPtr Desktop = OpenDesktop("Screen-saver", 0, false, (DESKTOP_WRITEOBJECTS | DESKTOP_READOBJECTS));
        if (Desktop != IntPtr.Zero)
            {
            EnumDesktopWindows(Desktop, new EnumDesktopWindowsProc(KillScreenSaverFunc),
                               IntPtr.Zero);
            CloseDesktop(Desktop);
            }
        else
            {
            PostMessage(GetForegroundWindow(), WM_CLOSE, 0, 0);
            }
        }

    /// <summary>
    /// Returning true lets the enumeration continue to every window.
    /// </summary>
    private static bool KillScreenSaverFunc(IntPtr hWnd, IntPtr lParam)
        {
        if (IsWindowVisible(hWnd))
            {
            PostMessage(hWnd, WM_CLOSE, 0, 0);
            }
        return true;
        }
    
    /// <summary>
    /// Only a running screen saver in front of a window other than the main one is closed. The
    /// user32 calls exist only on Windows, so elsewhere there is nothing to close.
    /// </summary>
    public void KillScreenServerIfActive()
        {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
        if (GetScreenSaverActive())
            {

            if (GetScreenSaverRunning() && GetForegroundWindow() != mainWindowPtr)
                {
                KillScreenSaver();
                }
            }
        } // KillScreenServerIfActive()
    #endregion testing    
    #region Users and profiles


    // opens the users database in the main data folder
    protected void InitializeUsersDB()
        {

        // Uses mainDataFolder, so the folders must already be set. userData starts empty, and the
        // appData table is created if it is missing.
        string dbFilePath = System.IO.Path.Combine(mainDataFolder, "users.db");
        userData = new UserDef();
        usersDB = SQLite3Users.getInstance();
        usersDB.setFile(dbFilePath);
        usersDB.Initialize();
        usersDB.initializeTables();
        InitializeAppDataDB();
        }

    // update user profile in database
    public void UpdateUserDbData(UserDef userData)
        {
        // Writes the given profile to the users database.
        usersDB.writeUserDbData(userData);
        }

    /// <summary>
    /// Reads the profile into the database object and mirrors it into userData.
    /// </summary>
    public UserDef getUserDataFromFile(String newUserID)
        {
        usersDB.readUserDbData(newUserID);
        userData = usersDB.UserData;
        return userData;
        }

    // This is function which "loads" data from usersdb. userData is updated by database.
    // we are taking what is returned by getUserDataFromFile
    public void putUserData(ref SipEngine.PjsuaAccConfig account)
        {
        // Fills an account from the profile last read into the users database, using its first
        // credential. Realm and scheme get fixed defaults.
        PjsipCredInfo credentials = account.cred_info.First();
        // Default settings
        setRealm("*", ref credentials);
        setScheme("digest", ref credentials);

        // everything else goes from userdb
        userData = usersDB.UserData;

        // set all other specific handling data
        setAppUser(userData.AppUser, ref account);
        setAppPassword(userData.AppPassword, ref account);
        setAppEmail(userData.AppEmail, ref account);
        setAppCode(userData.AppCode, ref account);
        setAppPasswordRem(userData.AppPasswordRem, ref account);

        // logme in properly on SIP
        setUserID(userData.UserID, ref account);
        setUsername(userData.UserName, ref account, ref credentials);
        setDisplayName(userData.DisplayName, ref account);
        setCountryIso(userData.CountryIso, ref account);
        setAuthorization(userData.Authorization, ref credentials);

        setExpires(userData.Expires, ref account);
        setData(userData.Password, ref credentials);

        // weird ones
        setSipTransport(userData.UseTransport, ref account);
        // Transport and ICE also come from the profile.
        setICE(userData.UseICE, ref account);


        // A profile without a first server leaves the domain fields untouched instead of failing.
        try
        {
            setDomain(userData.Server[0].Server, ref account);
            setDomainPort(userData.Server[0].Port, ref account);
            setDomainEnabled(userData.Server[0].Enabled, ref account);
        } catch {
                // not a big deal because when disabletd server, we must remove all entries
            }
            
        // TURN and proxy lists are cleared before they are rebuilt, so repeated logins do not add
        // entries twice.
        clearTURN( ref account ) ;
        if (userData.Turn != null)
			{
                foreach (ServerDef turn in userData.Turn)
                    {
                        addTURN(turn.Server, turn.Port, turn.Realm, turn.User, turn.Password, ref account);
                    }
			}
        clearProxy( ref account ) ;
		if( userData.Proxy != null ) {
                foreach (ServerDef proxy in userData.Proxy)
                    {
                        addProxy(proxy.Prefix, proxy.Server, proxy.Port, proxy.Suffix, proxy.Enabled
							, ref account ) ;
                    }
			} 
        } // public void putUserData( ref SipEngine.PjsuaAccConfig account )


    // sets data config from phone configuration
    public void getUserDataFromConfig(int acc_id)
        {
            // Uses the temporary account when the slot is empty. The profile is rebuilt from the
            // configuration's first credential, server, TURN and proxy entries and written to the
            // database.
            PjsuaAccConfig configRef = ( null == accConfig[acc_id] ) ? tempAccConfig : accConfig[acc_id] ;
            
        // everything goes FROM sip config
        userData = new UserDef();
        userData.UserID = configRef.UserID ;
        userData.AppUser = configRef.AppUser ;
        userData.AppPassword = configRef.AppPassword ;
        userData.AppPasswordRem = configRef.AppPasswordRem ;
        userData.AppEmail = configRef.AppEmail ;
        userData.AppCode = configRef.AppRegCode ;
        userData.UserName = configRef.userName ;
        userData.DisplayName = configRef.displayName;
        userData.CountryIso = configRef.countryIso;
        userData.Authorization = configRef.cred_info[0].authorization;
        userData.Password = configRef.cred_info[0].data;
        userData.Server = new List<ServerDef>();
        userData.Server.Add(new ServerDef(configRef.domain, configRef.domainPort.ToString(), configRef.domainEnabled ) );
        userData.UseTransport = configRef.sip_transport;
        userData.UseICE = configRef.use_ice;
        userData.Custom1 = configRef.cred_info[0].custom1;
        userData.Custom2 = configRef.cred_info[0].custom2;
        userData.Expires = configRef.expires;
        // The STUN list is saved empty.
        userData.Stun = new List<ServerDef>();
        userData.Turn = new List<ServerDef>();
        for (int i = 0; i < configRef.turn_srv_cnt; i++)
            {
            userData.Turn.Add(
                new ServerDef("", 
                    configRef.turn_srv[i].server, 
                    configRef.turn_srv[i].port,
                    "",
                    configRef.turn_srv[i].realm, 
                    configRef.turn_srv[i].user, 
                    configRef.turn_srv[i].password, 
                true));
            }
        userData.Proxy = new List<ServerDef>();
        for (int i = 0; i < configRef.proxy_srv_cnt; i++)
            {
            userData.Proxy.Add(new ServerDef(configRef.proxy_srv[i].prefix, configRef.proxy_srv[i].server,
                    configRef.proxy_srv[i].port, configRef.proxy_srv[i].suffix, configRef.proxy_srv[i].enabled));
            }
        
        usersDB.writeUserDbData(userData) ;

        } // public void getUserDataFromConfig(int acc_id)


    /// <summary>
    /// True before the users database exists, otherwise whether it was newly created.
    /// </summary>
    public Boolean IsFirstAppRun {
			get {
					if (usersDB == null) {
							return true;
						}
					else {
							return usersDB.IsNewDB;
						}
				}
			} // IsFirstAppRun
        
    /// <summary>
    /// The cached list is refilled in the database's order on every call.
    /// </summary>
    public List<string> getDbUsersList() {
			usersDB.getDbUsersList() ;
			if (dbUsersList == null) {
					dbUsersList = new List<string>() ;
				}
			dbUsersList.Clear() ;
			for (int i = 0 ; i < usersDB.getDbUsersListCount() ; i++ ) {
				dbUsersList.Add( usersDB.getDbUserNameAtInd( i ) );
				}
			return (dbUsersList) ;
			} // public List<string> getDbUsersList( )

    /// <summary>
    /// Deletes the stored user whose id belongs to the account at acc_id.
    /// </summary>
    public void deleteUserFromList(int acc_id = 0)
        {
        string userid = getUserID(acc_id);
        // then reset database -> for new user
        usersDB.deleteUserFromList(userid);
        } // public void deleteUserFromList()

    public void deleteUserFromList(string newUserID) {
        usersDB.deleteUserFromList(newUserID);
		} // public void deleteUserFromList()

    public void SaveUserData(int acc_id = 0)
        {
        getUserDataFromConfig(acc_id);
        UpdateUserDbData(null);
        } // public void SaveUserData()

    public void SaveAppDataLogin()
        {
        AppConf.SaveAppDataLogin();
        }


	/// <summary>
	/// Creates or replaces a SIP profile for UDP with one enabled server, and returns its id.
	/// Example: user "u1" at domain "d1" gives id "u1@d1". Tunnel entries are added only for
	/// non-blank servers, main tunnel first, then backup.
	/// </summary>
	public string CreateOrUpdateDbSipUserProfile(
			string domain, string port, string userName, string pass, string dispName = "",
            string authName = "", 
            string tunnelSrv = "", ushort tunnelPort = 0, 
            string tunnelSipSrv = "", ushort tunnelSipPort = 0, 
            string backTunnelSrv = "", ushort backTunnelPort = 0, 
            string backTunnelSipSrv = "", ushort backTunnelSipPort = 0)
		{
        var prof = new UserDef();
        prof.UserID = userName + "@" + domain;
	    prof.UserName = userName;
		prof.DisplayName = dispName;
        prof.Authorization = authName;
        prof.Password = pass;
        prof.Server = new List<ServerDef>();
        prof.Server.Add(new ServerDef(domain, port, true));
        prof.UseTransport = EnumTransportType.trpUDP;
        prof.Stun = new List<ServerDef>();
        prof.Turn = new List<ServerDef>();
        prof.Proxy = new List<ServerDef>();
        prof.Tunnel = new List<ServerDef>();
        if (!String.IsNullOrWhiteSpace(tunnelSrv))
            {
            prof.Tunnel.Add(new ServerDef(tunnelSrv, tunnelPort.ToString(), true));
            }
        if (!String.IsNullOrWhiteSpace(backTunnelSrv))
            {
            prof.Tunnel.Add(new ServerDef(backTunnelSrv, backTunnelPort.ToString(), true));
            }
        prof.TunnelSip = new List<ServerDef>();
        if (!String.IsNullOrWhiteSpace(tunnelSipSrv))
            {
            prof.TunnelSip.Add(new ServerDef(tunnelSipSrv, tunnelSipPort.ToString(), true));
            }
        if (!String.IsNullOrWhiteSpace(backTunnelSipSrv))
            {
            prof.TunnelSip.Add(new ServerDef(backTunnelSipSrv, backTunnelSipPort.ToString(), true));
            }

		UpdateUserDbData(prof);

     

        return prof.UserID;
        } // public string CreateOrUpdateDbSipUserProfile()

    /// <summary>
    /// Must run before the parameterless setters and DoLogin(), which all use the temporary
    /// account.
    /// </summary>
    public void AllocateTempAccount() {
			tempAccConfig = new PjsuaAccConfig() ;
			tempAccCredentials = new PjsipCredInfo() ;
			tempAccConfig.cred_info.Add (tempAccCredentials) ;
			tempAccConfig.cred_count++ ;
			} // public void AllocateTempAccount() {

    public void AllocateTempOffnetAccount() {
			tempAccOffnetConfig = new PjsuaAccConfig() ;
			tempAccOffnetCredentials = new PjsipCredInfo() ;
			tempAccOffnetConfig.cred_info.Add (tempAccOffnetCredentials) ;
			tempAccOffnetConfig.cred_count++ ;
			} // public void AllocateTempOffnetAccount() {


    // sets this user id used within the ui
    public void setUserID( string newUserID, ref SipEngine.PjsuaAccConfig account ) {
			// Surrounding spaces are removed.
			account.UserID = newUserID.SafeTrim() ;
		} // public void setUserID( string newUserID )

    // sets this user id used within the ui
    public void setUserID( string newUserID ) {
			setUserID( newUserID, ref tempAccConfig ) ;
		} // public void setUserID( string newUserID )


    public void setUserIDOffnet(String newUserID)
        {
        setUserID(newUserID, ref tempAccOffnetConfig);
		} // public void setUserIDOffnet


    /// <summary>
    /// The slot must hold a configuration.
    /// </summary>
    public string getUserID(int acc_id = 0) {
			return( accConfig[acc_id].UserID );
		} // public string getUserID()
    
    // sets user status line
	public void setUserComment( string newUserComment, int acc_id = 0) {
            // The status line is saved with the current UTC time. WriteUserCommentToPhone passes
            // it on to the engine.
            appConf.UserStatusLine = newUserComment;
			appConf.UserStatusLineTime = DateTime.UtcNow;
			appConf.SaveUserStatusLine() ;

		} // public void setUserComment( string newUserComment )

	/// <summary>
	/// Copies the status line, its time and UserALC to the engine without publishing them.
	/// </summary>
	public void WriteUserCommentToPhone() {
			phone.CurrentStatus = appConf.UserStatusLine ;
			phone.CurrentStatusTime = appConf.UserStatusLineTime  ;
			phone.CurrentALC = appConf.UserALC;

			} // public void WriteUserCommentToPhone()

    /// <summary>
    /// Publishes an open presence with the current status line.
    /// </summary>
    public void PublishUserComment(int acc_id = 0) {
        WriteUserCommentToPhone();
        phone.sendPublish(EnumPresenceStatusE.open, acc_id);
        } // public void PublishUserComment()


    /// <summary>
    /// Publishes a closed presence for the account.
    /// </summary>
    public void setUserOffline(int acc_id = 0) {
        phone.sendPublish(EnumPresenceStatusE.closed, acc_id);
        }

	public void setUserAvatarPath( string newAvatarPath ) {
			appUserData.AvatarPath = newAvatarPath ;

			} // public void setUserAvatarPath( string newAvatarPath )

	public void setUserALC( DateTime alc ) {
			appConf.UserALC = alc ;

			} // public void setUserALC( DateTime alc )

	public String getUserAvatarPath() {
			return appUserData.AvatarPath ;
			} // public String getUserAvatarPath()

	public Bitmap getUserAvatar() {
			return appUserData.AvatarBitmap ;
			} // public Bitmap getUserAvatar()

	public Bitmap getUserThumb() {
			return appUserData.ThumbBitmap ;
			} // public Bitmap getUserThumb()


    // sets this user id used within the ui
    public void setAppUser( string newUsername, ref SipEngine.PjsuaAccConfig account ) {
			account.AppUser = newUsername ;
		} // public void setAppUser( string newUsername )

    // sets this user id used within the ui
    public void setAppUser( string newUsername ) {
			setAppUser( newUsername, ref tempAccConfig ) ;
		} // public void setAppUser( string newUsername )

    // sets this user id used within the ui
    public void setAppUserOffnet( string newUsername ) {
			setAppUser( newUsername, ref tempAccOffnetConfig ) ;
		} // public void setAppUserOffnet( string newUsername )

    // gets this user id from the selected acc_id
    public string getAppUser(int acc_id = 0) {
			return accConfig[acc_id].AppUser ;
			} // public string getAppUser()


    public void setAppPassword( string newPassword, ref SipEngine.PjsuaAccConfig account ) {
			account.AppPassword = newPassword ;
		} // public void setAppPassword( string newPassword )

    public void setAppPassword( string newPassword ) {
			setAppPassword( newPassword, ref tempAccConfig ) ;
		} // public void setAppPassword( string newPassword )

    public void setAppPasswordOffnet( string newPassword ) {
			setAppPassword( newPassword, ref tempAccOffnetConfig ) ;
		} // public void setAppPasswordOffnet( string newPassword )

    public string getAppPassword(int acc_id = 0) {
			return accConfig[acc_id].AppPassword ;
			} // public string getAppPassword()

    public void setAppInstance( string app_instance, ref SipEngine.PjsuaAccConfig account ) {
			account.app_instance = app_instance ;
		} // public void setAppInstance( string app_instance )

    public void setAppInstance( string app_instance ) {
			setAppInstance( app_instance, ref tempAccConfig ) ;
		} // public void setAppInstance( string app_instance )

    public void setAppInstanceOffnet( string app_instance ) {
			setAppInstance( app_instance, ref tempAccOffnetConfig ) ;
		} // public void setAppInstanceOffnet( string app_instance )
        

    public void setDoRegistration( bool newRegistartion, ref SipEngine.PjsuaAccConfig account ) {
			account.doRegistation = newRegistartion ;
		} // public void setDoRegistration( bool newRegistartion )

    public void setDoRegistration( bool newRegistartion ) {
			setDoRegistration( newRegistartion, ref tempAccConfig ) ;
		} // public void setDoRegistration( bool newRegistartion )

    public void setDoRegistrationOffnet( bool newRegistartion ) {
			setDoRegistration( newRegistartion, ref tempAccOffnetConfig ) ;
		} // public void setDoRegistrationOffnet( bool newRegistartion )

    public bool getDoRegistration(int acc_id = 0) {
			return accConfig[acc_id].doRegistation ;
			} // public bool getDoRegistration()

    public void setAppPasswordRem( bool newPasswordRem, ref SipEngine.PjsuaAccConfig account ) {
			account.AppPasswordRem = newPasswordRem ;
		} // public void setAppPasswordRem( bool newPasswordRem )

    public void setAppPasswordRem( bool newPasswordRem ) {
			setAppPasswordRem( newPasswordRem, ref tempAccConfig ) ;
		} // public void setAppPasswordRem( bool newPasswordRem )

    public void setAppPasswordRemOffnet( bool newPasswordRem ) {
			setAppPasswordRem( newPasswordRem, ref tempAccOffnetConfig ) ;
		} // public void setAppPasswordRemOffnet( bool newPasswordRem )

    public bool getAppPasswordRem(int acc_id = 0) {
			return accConfig[acc_id].AppPasswordRem ;
			} // public bool getAppPasswordRem()
        
    public void setAppEmail( string newEmail, ref SipEngine.PjsuaAccConfig account ) {
			account.AppEmail = newEmail ;
		} // public void setAppEmail( string newEmail )

    public void setAppEmail( string newEmail ) {
			setAppEmail( newEmail, ref tempAccConfig ) ;
		} // public void setAppEmail( string newEmail )

    public void setCountryIso(string newCountryIso, ref SipEngine.PjsuaAccConfig account)
        {
        account.countryIso = newCountryIso;
        } // public void setCountryIso( string newCountryIso )

    public void setCountryIso(string newCountryIso)
        {
        setCountryIso(newCountryIso, ref tempAccConfig);
        } // public void setCountryIso( string newCountryIso )

    public void setAppEmailOffnet( string newEmail ) {
			setAppEmail( newEmail, ref tempAccOffnetConfig ) ;
		} // public void setAppEmailOffnet( string newEmail )

    public string getAppEmail(int acc_id = 0) {
			return accConfig[acc_id].AppEmail ;
			} // public string getAppEmail()
        
    public void setAppCode( string newCode, ref SipEngine.PjsuaAccConfig account ) {
			account.AppRegCode = newCode ;
		} // public void setAppCode( string newCode )

    public void setAppCode( string newCode ) {
			setAppCode( newCode, ref tempAccConfig ) ;
		} // public void setAppCode( string newCode )

    public void setAppCodeOffnet( string newCode ) {
			setAppCode( newCode, ref tempAccOffnetConfig ) ;
		} // public void setAppCodeOffnet( string newCode )
    // #########################
    // #########################
    // sip login stuff - start
    // #########################
    // #########################

    public void setUsername( string newUsername, ref SipEngine.PjsuaAccConfig account, 
		ref SipEngine.PjsipCredInfo credentials ) {
		// The trimmed name goes to both the account and its credential, which keeps the login name
		// and the authentication user name the same.
		newUsername = newUsername.SafeTrim() ;
			account.userName = newUsername ;
			credentials.username = newUsername ;
		} // public void setUsername( string newUsername, ... )

    public void setUsername( string newUsername ) {
			setUsername( newUsername, ref tempAccConfig, ref tempAccCredentials ) ;
		} // public void setUsername( string newUsername )

    public void setUsernameOffnet( string newUsername ) {
			setUsername( newUsername, ref tempAccOffnetConfig, ref tempAccOffnetCredentials ) ;
		} // public void setUsernameOffnet( string newUsername )

	// gets username in use
	public String getUsername(int acc_id = 0) {
			// Uses the slot, then the temporary account, and otherwise returns "".
			if (accConfig[acc_id] != null) {
					return (accConfig[acc_id].userName) ;
					}
				if (tempAccConfig != null) {
						return (tempAccConfig.userName) ;
						}
				return "" ;
			} // public string getUsername()

	// gets username in use
	public String getUsernameOnnet() {
			return tempAccConfig.userName ;
			} // public string getUsernameOnnet()

    // gets username in use
    public String getUsernameOffnet()
        {
        return tempAccOffnetConfig.userName;
        } // public string getUsernameOffnet()

    public void setRealm( string newRealm, ref SipEngine.PjsipCredInfo credentials ) {
			credentials.realm = newRealm ;
		} // public void setRealm( string newRealm )

    public void setRealm( string newRealm ) {
			setRealm( newRealm, ref tempAccCredentials ) ;
		} // public void setRealm( string newRealm )

    public void setRealmOffnet( string newRealm ) {
			setRealm( newRealm, ref tempAccOffnetCredentials ) ;
		} // public void setRealmOffnet( string newRealm )


    public void setScheme( string newSheme, ref SipEngine.PjsipCredInfo credentials ) {
			credentials.scheme = newSheme ;
		} // public void setScheme( string newSheme )

    public void setScheme( string newSheme ) {
			setScheme( newSheme, ref tempAccCredentials ) ;
		} // public void setScheme( string newSheme )

    public void setSchemeOffnet( string newSheme ) {
			setScheme( newSheme, ref tempAccOffnetCredentials ) ;
		} // public void setSchemeOffnet( string newSheme )

    public void setDataType( int newDataType, ref SipEngine.PjsipCredInfo credentials ) {
			credentials.data_type = newDataType ;
		} // public void setDataType( int newDataType )

    public void setDataType( int newDataType ) {
			setDataType( newDataType, ref tempAccCredentials ) ;
		} // public void setDataType( int newDataType )

    public void setDataTypeOffnet( int newDataType ) {
			setDataType( newDataType, ref tempAccOffnetCredentials ) ;
		} // public void setDataTypeOffnet( int newDataType )

	// gets credentials data in use
	public String getData(int acc_id = 0) {
			// The first credential's secret, from the slot or else the temporary account, or "".
			if (accConfig[acc_id] != null) {
					return (accConfig[acc_id].cred_info.First().data) ;
					}
				if (tempAccConfig != null) {
						return (tempAccConfig.cred_info.First().data) ;
						}
				return "" ;
			} // public string getData()


    public void setData( string newData, ref SipEngine.PjsipCredInfo credentials ) {
			credentials.data = newData ;
		} // public void setData( string newData )

    public void setData( string newData ) {
			setData( newData, ref tempAccCredentials ) ;
		} // public void setData( string newData )

    public void setDataOffnet( string newData ) {
			setData( newData, ref tempAccOffnetCredentials ) ;
		} // public void setDataOffnet( string newData )
        

    // sets this domain used within the ui
    public void setDomain( string newDomain, ref SipEngine.PjsuaAccConfig account ) {
			// Surrounding spaces are removed.
			account.domain = newDomain.SafeTrim() ;
		} // public void setDomain( string newDomain )


    // sets this domain used within the ui
    public void setDomain( string newDomain ) {
			setDomain( newDomain, ref tempAccConfig ) ;
		} // public void setDomain( string newDomain )


    // sets this domain used within the ui
    public void setDomainOffnet( string newDomain ) {
			setDomain( newDomain, ref tempAccOffnetConfig ) ;
		} // public void setDomainOffnet( string newDomain )


	// gets domain in use
	public String getDomain(int acc_id = 0) {
            // The slot must hold a configuration.
            return accConfig[acc_id].domain;
			} // public string getDomain()


    public void setDomainEnabled(bool newDomainEnabled, ref SipEngine.PjsuaAccConfig account)
        {
        account.domainEnabled = newDomainEnabled;
        } // public void setDomainEnabled( bool newDomainEnabled )


    public void setDomainEnabled(bool newDomainEnabled)
        {
        setDomainEnabled(newDomainEnabled, ref tempAccConfig);
        } // public void setDomainEnabled( bool newDomainEnabled )


    public void setDomainEnabledOffnet(bool newDomainEnabled)
        {
        setDomainEnabled(newDomainEnabled, ref tempAccOffnetConfig);
        } // public void setDomainEnabledOffnet( bool newDomainEnabled )


    /// <summary>
    /// Example: " 5070 " becomes 5070. Empty, non-numeric or negative text gives 5060.
    /// </summary>
    public void setDomainPort( string newDomainPort, ref SipEngine.PjsuaAccConfig account ) {
			newDomainPort = newDomainPort.SafeTrim() ;
			int sipPort = -1 ;
			if( newDomainPort != null && newDomainPort.Length > 0 ) {
				try {
					sipPort = Convert.ToInt32 ( newDomainPort ) ;
					} catch {}
				}
			if( sipPort >= 0 ) {
				account.domainPort = sipPort ;
				} else {
					account.domainPort = 5060 ;
					}
		} // public void setDomainPort( string newDomainPort )


    public void setDomainPort( string newDomainPort ) {
			setDomainPort ( newDomainPort, ref tempAccConfig ) ;
		} // public void setDomainPort( string newDomainPort )


    public void setDomainPortOffnet( string newDomainPort ) {
			setDomainPort( newDomainPort, ref tempAccOffnetConfig ) ;
		} // public void setDomainPortOffnet( string newDomainPort )



    #region inner credentials
    public void setAuthorization( string newAuthorization, ref SipEngine.PjsipCredInfo credentials ) {
			credentials.authorization = newAuthorization.SafeTrim() ;
		} // public void setAuthorization( string newAuthorization )


    public void setAuthorization( string newAuthorization ) {
			setAuthorization( newAuthorization, ref tempAccCredentials ) ;
		} // public void setAuthorization( string newAuthorization )


    public void setAuthorizationOffnet( string newAuthorization ) {
			setAuthorization( newAuthorization, ref tempAccOffnetCredentials ) ;
		} // public void setAuthorizationOffnet( string newAuthorization )

    public void setCustom1( object newValue, ref SipEngine.PjsipCredInfo credentials ) {
			credentials.custom1 =  newValue ;
		} // public void setCustom1( object newValue )


    public void setCustom1( object newValue ) {
			setCustom1( newValue, ref tempAccCredentials ) ;
		} // public void setCustom1( object newValue )


    public void setCustom1Offnet( object newValue ) {
			setCustom1( newValue, ref tempAccOffnetCredentials ) ;
		} // public void setCustom1Offnet( object newValue )


    public void setCustom2( object newValue, ref SipEngine.PjsipCredInfo credentials ) {
			credentials.custom2 = newValue ;
		} // public void setCustom2( object newValue )


    public void setCustom2( object newValue ) {
			setCustom2( newValue, ref tempAccCredentials ) ;
		} // public void setCustom2( object newValue )


    public void setCustom2Offnet( object newValue ) {
			setCustom2( newValue, ref tempAccOffnetCredentials ) ;
		} // public void setCustom2Offnet( object newValue )
    #endregion inner credentials


    public void setExpires( int newValue, ref SipEngine.PjsuaAccConfig account ) {
			account.expires = newValue ;
		} // public void setExpires(  newValue )


    public void setExpires( int newValue ) {
			setExpires( newValue, ref tempAccConfig ) ;
		} // public void setExpires(  newValue )


    public void setExpiresOffnet( int newValue ) {
			setExpires( newValue, ref tempAccOffnetConfig ) ;
		} // public void setExpiresOffnet(  newValue )


    public void setRfc5626InstanceId( string newInstanceId, ref SipEngine.PjsuaAccConfig account ) {
			account.rfc5626_instance_id = newInstanceId ;
		} // public void setRfc5626InstanceId( string newInstanceId, )


    public void setRfc5626InstanceId( string newInstanceId ) {
			setRfc5626InstanceId( newInstanceId, ref tempAccConfig ) ;
		} // public void setRfc5626InstanceId( string newInstanceId, )


    public void setRfc5626InstanceIdOffnet( string newInstanceId ) {
			setRfc5626InstanceId( newInstanceId, ref tempAccOffnetConfig ) ;
		} // public void setRfc5626InstanceIdOffnet( string newInstanceId )


	public String getRfc5626InstanceId(int acc_id = 0) {
		if (accConfig[acc_id].displayName != null)
			{
			return (accConfig[acc_id].rfc5626_instance_id) ;
			}
		return "" ;
		} // public string getRfc5626InstanceId()


    public void setDisplayName( string newDisplayName, ref SipEngine.PjsuaAccConfig account ) {
			account.displayName = newDisplayName ;
		} // public void setDisplayName( string newDisplayName )

    
    public void setDisplayName( string newDisplayName ) {
			setDisplayName( newDisplayName, ref tempAccConfig ) ;
		} // public void setDisplayName( string newDisplayName )
        

    public void setDisplayNameOffnet( string newDisplayName ) {
			setDisplayName( newDisplayName, ref tempAccOffnetConfig ) ;
		} // public void setDisplayNameOffnet( string newDisplayName )
        

	// gets display name in use
	public String getDisplayName(int acc_id = 0) {
			// A null display name gives "".
			if( accConfig[acc_id].displayName != null) {
                return (accConfig[acc_id].displayName);
			}
			return "" ;
			} // public string getDisplayName()
        
    /// <summary>
    /// Clears the slot's destinations, or the temporary account's when the slot is empty.
    /// </summary>
    public void clearDest(int acc_id = 0)
        {
        if (accConfig[acc_id] != null)
            {
            accConfig[acc_id].ClearDest();
            return;
            }
        if (tempAccConfig != null)
            {
            tempAccConfig.ClearDest();
            }
        }
     
    public void addDest( String newServer, String newPort, ref SipEngine.PjsuaAccConfig account ) {
			account.AddDest( new SipEngine.PjsuaServerDef( newServer, newPort ) ) ;
		} // public void addDest( string newServer, string newPort )


    public void addDest( String newServer, String newPort ) {
			addDest( newServer, newPort, ref tempAccConfig ) ;
		} // public void addDest( string newServer, string newPort )


    public void addDestOffnet( String newServer, String newPort ) {
			addDest( newServer, newPort, ref tempAccOffnetConfig ) ;
		} // public void addDestOffnet( string newServer, string newPort )


    public void addDest( String newPrefix, String newServer, String newPort, String newSuffix, ref SipEngine.PjsuaAccConfig account ) {
			account.AddDest( new SipEngine.PjsuaServerDef( newPrefix, newServer, newPort, newSuffix ) ) ;
		} // public void addDest( ... )


    public void addDest( String newPrefix, String newServer, String newPort, String newSuffix ) {
			addDest( newPrefix, newServer, newPort, newSuffix, ref tempAccConfig ) ;
		} // public void addDest( ... )


    public void addDestOffnet( String newPrefix, String newServer, String newPort, String newSuffix ) {
			addDest( newPrefix, newServer, newPort, newSuffix, ref tempAccOffnetConfig ) ;
		} // public void addDestOffnet( ... )


    public void clearProxy( ref SipEngine.PjsuaAccConfig account ) {
			account.ClearProxy() ;
		} // public void clearProxy( ref account )


    public void clearProxy() {
			tempAccConfig.ClearProxy() ;
		} // public void clearProxy()


    public void clearProxyOffnet() {
			tempAccOffnetConfig.ClearProxy()  ;
		} // public void clearProxyOffnet()

    private void addProxy( String newServer, String newPort, ref SipEngine.PjsuaAccConfig account ) {
			account.AddProxy( new SipEngine.PjsuaServerDef( newServer, newPort ) ) ;
		} // private void addProxy( string newServer, string newPort )


    public void addProxy( String newServer, String newPort ) {
			addProxy( newServer, newPort, ref tempAccConfig ) ;
		} // public void addProxy( string newServer, string newPort )


    public void addProxyOffnet( String newServer, String newPort ) {
			addProxy( newServer, newPort, ref tempAccOffnetConfig ) ;
		} // public void addProxyOffnet( string newServer, string newPort )


    private void addProxy( String newPrefix, String newServer, String newPort, String newSuffix, ref SipEngine.PjsuaAccConfig account ) {
			account.AddProxy( new SipEngine.PjsuaServerDef( newPrefix, newServer, newPort, newSuffix ) ) ;
		} // private void addProxy( ... )


    public void addProxy( String newPrefix, String newServer, String newPort, String newSuffix ) {
			addProxy( newPrefix, newServer, newPort, newSuffix, ref tempAccConfig ) ;
		} // public void addProxy( ... )


    public void addProxyOffnet( String newPrefix, String newServer, String newPort, String newSuffix ) {
			addProxy( newPrefix, newServer, newPort, newSuffix, ref tempAccOffnetConfig ) ;
		} // public void addProxyOffnet( ... )


    public void clearTurn( ref SipEngine.PjsuaAccConfig account ) {
			account.ClearTurn() ;
		} // public void clearTurn( ref account )


    public void clearTurn() {
			tempAccConfig.ClearTurn() ;
		} // public void clearTurn()


    public void clearTurnOffnet() {
			tempAccOffnetConfig.ClearTurn()  ;
		} // public void clearTurnOffnet()

    public void addTurn( String newServer, String newPort, String newRealm, String newUser, String newPass, ref SipEngine.PjsuaAccConfig account ) {
			account.AddTurn( new SipEngine.PjsuaTurnDef( newServer, newPort, newRealm, newUser, newPass ) ) ;
		} // public void addTurn( ... )


    public void addTurn( String newServer, String newPort, String newRealm, String newUser, String newPass ) {
			addTurn( newServer, newPort, newRealm, newUser, newPass, ref tempAccConfig ) ;
		} // public void addTurn( ... )


    public void addTurnOffnet( String newServer, String newPort, String newRealm, String newUser, String newPass ) {
			addTurn( newServer, newPort, newRealm, newUser, newPass, ref tempAccOffnetConfig ) ;
		} // public void addTurnOffnet( ... )

    

    /// <summary>
    /// Server and port are trimmed; prefix and suffix are kept as given.
    /// </summary>
    private void addProxy( String newPrefix, String newServer, String newPort, String newSuffix, Boolean newEnabled, ref SipEngine.PjsuaAccConfig account ) {
			account.AddProxy( new SipEngine.PjsuaServerDef( newPrefix, 
				newServer.SafeTrim(), newPort.SafeTrim(),
				newSuffix, newEnabled ) ) ;
		} // private void addProxy( ... )


    public void addProxy( String newPrefix, String newServer, String newPort, String newSuffix, Boolean newEnabled ) {
			addProxy( newPrefix, newServer, newPort, newSuffix, newEnabled, ref tempAccConfig ) ;
		} // public void addProxy( ... )


    public void addProxyOffnet( String newPrefix, String newServer, String newPort, String newSuffix, Boolean newEnabled ) {
			addProxy( newPrefix, newServer, newPort, newSuffix, newEnabled, ref tempAccOffnetConfig ) ;
		} // public void addProxyOffnet( ... )


    // sets this ICE used within the ui
    public void setICE(bool newICE, ref SipEngine.PjsuaAccConfig account)
        {
        account.use_ice = newICE;
        } // public void setICE( bool newICE ) ;


    // sets this ICE used within the ui
    public void setICE(bool newICE)
        {
        setICE(newICE, ref tempAccConfig);
        } // public void setICE( bool newICE ) ;


    // sets this ICE used within the ui
    public void setICEOffnet(bool newICE)
        {
        setICE(newICE, ref tempAccOffnetConfig);
        } // public void setICEOffnet( bool newICE ) ;



    // sets the SIP transport used within the ui
    public void setSipTransport( RennoZa.Common.Enumerations.EnumTransportType newSipTransport, ref SipEngine.PjsuaAccConfig account ) {
			account.sip_transport = newSipTransport ;
		} // public void setSipTransport( newSipTransport ) ;


    // sets the SIP transport used within the ui
    public void setSipTransport( RennoZa.Common.Enumerations.EnumTransportType newSipTransport ) {
			setSipTransport( newSipTransport, ref tempAccConfig ) ;
		} // public void setSipTransport( newSipTransport ) ;


    // sets the SIP transport used within the ui
    public void setSipTransportOffnet( RennoZa.Common.Enumerations.EnumTransportType newSipTransport ) {
			setSipTransport( newSipTransport, ref tempAccOffnetConfig  ) ;
		} // public void setSipTransportOffnet( newSipTransport ) ;



    public void clearSTUN(ref SipEngine.PjsuaAccConfig account)
        {
        }


    public void clearSTUN()
        {
        }

    public void clearSTUNOffnet()
        {
        }
        
    /// <summary>
    /// Example: server "srv" with port "1234" gives "srv:1234"; an empty port passes the server
    /// alone. The result is added to the engine's STUN list.
    /// </summary>
    private void addSTUN( String newServer, String newPort, ref SipEngine.PjsuaAccConfig account ) {
			string srvnew = newServer ;
			if (!String.IsNullOrEmpty( newPort )) {
            srvnew = srvnew + ":" + newPort;
				}
			phone.AddStun( srvnew );
		} // private void addSTUN( string newServer, string newPort )

    public void addSTUN( String newServer, String newPort ) {
			addSTUN( newServer, newPort, ref tempAccConfig ) ;
		} // public void addSTUN( string newServer, string newPort )


    public void addSTUNOffnet( String newServer, String newPort ) {
			addSTUN( newServer, newPort, ref tempAccOffnetConfig ) ;
		} // public void addSTUNOffnet( string newServer, string newPort )

	// clears all turn entries
    public void clearTURN(ref SipEngine.PjsuaAccConfig account)
        {
        account.ClearTurn();
        } // public void clearTURN( ref account )


    public void clearTURN()
        {
        tempAccConfig.ClearTurn();
        } // public void clearTURN()


    public void clearTURNOffnet()
        {
        tempAccOffnetConfig.ClearTurn();
        } // public void clearTURNOffnet()


    public void addTURN( String newServer, String newPort, String newRealm, String newUser,String newPassword, ref SipEngine.PjsuaAccConfig account ) {
			account.AddTurn( new SipEngine.PjsuaTurnDef( newServer, newPort, newRealm, newUser, newPassword ) ) ;
		} // public void addTURN( ... )

    public void addTURN( String newServer, String newPort, String newRealm, String newUser,String newPassword ) {
			addTURN( newServer, newPort, newRealm, newUser, newPassword, ref tempAccConfig ) ;
		} // public void addTURN( ... )

    public void addTURNOffnet( String newServer, String newPort, String newRealm, String newUser, String newPassword ) {
			addTURN( newServer, newPort, newRealm, newUser, newPassword, ref tempAccOffnetConfig ) ;
		} // public void addTURNOffnet( ... )
        
	// process config and compute id and redirect_id ang fields. these are necessary for subscription to work
    public void setAccConfig(ref SipEngine.PjsuaAccConfig account)
        {
            // Example: display name "A", user "u" and server "s" give an id of the form "\"A\" <"
            // + the engine's address for u@s + ">". An empty display name leaves out the quoted
            // part. The domain is replaced by the engine's form with the transport added.
            string logName = account.userName ;
            string server = account.domain ;
            String fmtAccId = String.IsNullOrEmpty(account.displayName) ? "" : "\"" + account.displayName + "\" ";
            account.id = fmtAccId + "<" + phone.JoinWholeAddress(logName + "@" + server, account.sip_transport) + ">";
            account.reg_uri = phone.JoinWholeAddress(server, account.sip_transport);
            account.domain = phone.AddTransport(server, account.sip_transport);
        } // public void setAccConfig( ref SipEngine.PjsuaAccConfig account )

    public void setAccConfig()
        {
        setAccConfig(ref tempAccConfig);
        } // public void setAccConfig()


    public void setAccConfigOffnet()
        {
        setAccConfig(ref tempAccOffnetConfig);
        } // public void setAccConfigOffnet()
        
    #endregion Users and profiles


    #region profile processing Methods

    /// <summary>
    /// Duplicate registrations are ignored.
    /// </summary>
    public void addConnectVideoListener( IViewConnectVideo newConnectVideo ) {
			if( connectVideoListener.Contains( newConnectVideo ) )
				return ;
			connectVideoListener.Add(  newConnectVideo ) ;
			} // public void addConnectVideoListener()


    // Removes a listener*/
    public void removeConnectVideoListener(IViewConnectVideo newConnectVideo)
        {
        if (connectVideoListener.Contains(newConnectVideo))
            {
            connectVideoListener.Remove(newConnectVideo);
            } // if( connectVideoListener.Contains( newConnectVideo ) )
        } // public void removeConnectVideoListener()

    public void clearVideoShortListener()
        {
        videoShortListener.Clear();
        } // public void clearVideoShortListener()


    // Adds a listener*/
    public void addVideoShortListener(IViewConnectVideoShort newConnectVideo)
        {
        if (videoShortListener.Contains(newConnectVideo))
            {
            return;
            }
        videoShortListener.Add(newConnectVideo);
        } // public void addVideoShortListener()

    // Removes a listener*/
    public void removeConnectVideoShortListener(IViewConnectVideoShort newConnectVideo)
        {
        if (videoShortListener.Contains(newConnectVideo))
            {
            videoShortListener.Remove(newConnectVideo);
            } // if( videoShortListener.Contains( newConnectVideo ) )
        } // public void removeConnectVideoShortListener()


    #region LocalCameraPreview

    /// <summary>
    /// The threaded form starts the preview on a new thread and returns at once.
    /// </summary>
    public void StartLocalCameraPreview(bool startThread = true)
        {
        if (startThread)
            {
            if (phone != null)
                {
                new Thread(phone.StartVideoPreview) { Name = "START_LOCAL_CAMERA_PREVIEW" }.Start();
                }
            }
        else
            {
            phone.StartVideoPreview();
            }
        } // public void StartLocalCameraPreview()


    public void StopLocalCameraPreview(bool startThread = true)
        {
        if (startThread)
            {
            if (phone != null)
                {
                new Thread(phone.StopVideoPreview) { Name = "STOP_LOCAL_CAMERA_PREVIEW" }.Start();
                }
            }
        else
            {
            phone.StopVideoPreview();
            }
        } // public void StopLocalCameraPreview()


    /// <summary>
    /// Nothing happens when the camera is already selected; otherwise the change runs on a new
    /// thread unless startThread is false.
    /// </summary>
    public void ChangeLocalCameraPreview(int newWebcamID, bool startThread = true)
        {

        if (newWebcamID == phone.GetWebcamID())
            {
            return;
            }

        if (startThread)
            {
            new Thread(ChangeLocalCameraPreviewTHREAD) { Name = "CHANGE_LOCAL_CAMERA_PREVIEW" }.Start(newWebcamID);
            }
        else
            {
            ChangeLocalCameraPreviewTHREAD(newWebcamID);
            }
        } // public void ChangeLocalCameraPreview( int newWebcamID )


    /// <summary>
    /// When logged in, the preview is stopped, the camera id is saved and the preview is restarted
    /// on the new camera. Otherwise only the id is saved.
    /// </summary>
    protected void ChangeLocalCameraPreviewTHREAD(object arg)
        {
        if (phone == null || arg == null || !(arg is int))
            {
            return;
            }

        int newWebcamID = (int)arg;

        if (IsLoggedIn)
            {
            phone.StopVideoPreview();
            appConf.SetWebcamID(newWebcamID);
            phone.StartVideoPreview(newWebcamID, false);
            }
        else
            {
            appConf.SetWebcamID(newWebcamID);
            // we only allow to start local preview when phone is loggged in
            }
        } // ChangeLocalCameraPreviewTHREAD(object arg)


    private void LocalCameraPreviewConfigChangedDelegate(IntPtr prevHandle)
        {
        LocalCameraPreviewConfigChangedAction(prevHandle);
        } // LocalCameraPreviewConfigChangedDelegate( IntPtr prevHandle)

    /// <summary>
    /// Only views of type call or preview are notified, on their own form thread. Short views are
    /// called directly.
    /// </summary>
    private void LocalCameraPreviewConfigChangedAction(IntPtr prevHandle)
        {

        CommonLogger.Debug("AppCente.ConnectVideo, LocalCameraPreviewConfigChanged(System.IntPtr prevHandle): called");
        EnumVidInterfaceType newInterfaceType;
        foreach (IViewConnectVideo icv in connectVideoListener)
            {
            newInterfaceType = icv.InterfaceType;
            if (newInterfaceType != EnumVidInterfaceType.call && newInterfaceType != EnumVidInterfaceType.preview)
                {
                continue;
                }

            if (icv.TheVideoForm != null)
                {
                if (icv.TheVideoForm.InvokeRequired)
                    {
                    icv.TheVideoForm.Invoke(
                        new Action<IntPtr>(icv.LocalCameraPreviewConfigChanged),
                        new Object[] { prevHandle });
                    }
                else
                    {
                    icv.LocalCameraPreviewConfigChanged(prevHandle);
                    }
                } // if( icv.TheVideoForm != null ) {
            } // foreach

        // Notify all short IViewConnectVideoShort implementations.
        foreach (IViewConnectVideoShort videoListener in videoShortListener)
            {
            videoListener.LocalCameraConnectVideo(prevHandle);
            }

        CommonLogger.Debug("AppCente.ConnectVideo, LocalCameraPreviewConfigChanged(System.IntPtr prevHandle): finished");
        } // LocalCameraPreviewConfigChangedAction

    private void LocalCameraPreviewInActiveCallChangedDelegate(IntPtr prevHandle)
        {
        LocalCameraPreviewInActiveCallChangedAction(prevHandle);
        } // LocalCameraPreviewInActiveCallChangedDelegate( IntPtr prevHandle)


    /// <summary>
    /// Same view filter as the config-changed notification, with no short views.
    /// </summary>
    private void LocalCameraPreviewInActiveCallChangedAction(IntPtr prevHandle)
        {

        CommonLogger.Debug("AppCente.ConnectVideo, LocalCameraPreviewInActiveCallChanged(System.IntPtr prevHandle): called");
        EnumVidInterfaceType newInterfaceType;
        foreach (IViewConnectVideo icv in connectVideoListener)
            {
            newInterfaceType = icv.InterfaceType;
            if (newInterfaceType != EnumVidInterfaceType.call && newInterfaceType != EnumVidInterfaceType.preview)
                {
                continue;
                }

            if (icv.TheVideoForm != null)
                {
                if (icv.TheVideoForm.InvokeRequired)
                    {
                    icv.TheVideoForm.Invoke(
                        new Action<IntPtr>(icv.LocalCameraPreviewInActiveCallChanged),
                        new Object[] { prevHandle });
                    }
                else
                    {
                    icv.LocalCameraPreviewInActiveCallChanged(prevHandle);
                    }
                } // if( icv.TheVideoForm != null ) {
            } // foreach

        CommonLogger.Debug("AppCente.ConnectVideo, LocalCameraPreviewInActiveCallChanged(System.IntPtr prevHandle): finished");
        } // LocalCameraPreviewInActiveCallChangedAction

    #endregion LocalCameraPreview

    #region ConnectVideo

    // Delegate method rised by phone engine on call events
    private void ConnectVideoDelegate(String call_id, IntPtr vidHandle, IntPtr prevHandle, List<IntPtr> vidList)
        {
        // Events for calls not in ciTable are ignored. The others are packed with their handles
        // and passed to the views.
        CommonLogger.Debug("AppCente.ConnectVideo, ConnectVideoDelegate(...): called");

        CommonLogger.Debug("AppCente.ConnectVideo, ConnectVideoDelegate(...): vidListCount: " + vidList.Count);
        CommonLogger.Debug("AppCente.ConnectVideo, ConnectVideoDelegate(...): vidHandle: " + vidHandle.ToString() + ", prevHandle: " + prevHandle.ToString() + ", vidList: ");
        foreach (IntPtr ptr in vidList) CommonLogger.Debug(ptr.ToString());

        if (!ciTable.ContainsKey(call_id))
            {
            return; // no such call here
            }

        AppCallInfo aci = ciTable[call_id];

        ConnectVideoData dt = new ConnectVideoData();
        dt.callInfo = aci;
        dt.vidPtr = vidHandle;
        dt.prevPtr = prevHandle;
        dt.vidList = vidList;
        ConnectVideoNotify(dt);
        CommonLogger.Debug("AppCente.ConnectVideo, ConnectVideoDelegate(...): finished");
        } // function ConnectVideoDelegate(...)

     private void ConnectVideoDelegateQueued(String call_id, IntPtr vidHandle, IntPtr prevHandle, List<IntPtr> vidList)
        {
        // Queued variant. The data is packed the same way and handled later by the worker.
        CommonLogger.Debug("AppCente.ConnectVideo, ConnectVideoDelegate(...): called");

        CommonLogger.Debug("AppCente.ConnectVideo, ConnectVideoDelegate(...): vidListCount: " + vidList.Count);
        CommonLogger.Debug("AppCente.ConnectVideo, ConnectVideoDelegate(...): vidHandle: " + vidHandle.ToString() + ", prevHandle: " + prevHandle.ToString() + ", vidList: ");
        foreach (IntPtr ptr in vidList) CommonLogger.Debug(ptr.ToString());

        if (!ciTable.ContainsKey(call_id))
            {
            return; // no such call here
            }

        AppCallInfo aci = ciTable[call_id];

        ConnectVideoData dt = new ConnectVideoData();
        dt.callInfo = aci;
        dt.vidPtr = vidHandle;
        dt.prevPtr = prevHandle;
        dt.vidList = vidList;
        aciQueue.Enqueue(new CallStateQueueDef(CallStateQueueReq.vidConnect,dt));
        startAciThread(true);
        } // function ConnectVideoDelegateQueued(...)

    private void ConnectVideoPostAction(ref AppCallInfo newACI)
        {
        } // ConnectVideoPostAction(ref AppCallInfo newACI)


    public List<IntPtr> GetVidWinList()
        {
        return (Phone.GetVidWinList());
        }


    // Notify all views about video event
    public void ConnectVideoNotify(ConnectVideoData cvd)
        {
        // Only views of type call or callAndConf are notified; views without a form are skipped.
        EnumVidInterfaceType newInterfaceType;
        foreach (IViewConnectVideo icv in connectVideoListener)
            {
            newInterfaceType = icv.InterfaceType;
            if (newInterfaceType != EnumVidInterfaceType.call && newInterfaceType != EnumVidInterfaceType.callAndConf)
                {
                continue;
                } // we are interesting in call-related info only

            if (icv.TheVideoForm != null)
                {
                if (icv.TheVideoForm.InvokeRequired)
                    {
                    icv.TheVideoForm.Invoke(
                        new Action<ConnectVideoData>(icv.ConnectVideo),
                        new Object[] { cvd });
                    }
                else
                    {
                    icv.ConnectVideo(cvd);
                    }
                } // if( TheVideoForm != null ) {
            } // foreach

        EnumVidInterfaceType newInterfaceType2;
        foreach (IViewConnectVideoShort icv2 in videoShortListener)
            {
            newInterfaceType2 = icv2.InterfaceType;
            if (newInterfaceType2 != EnumVidInterfaceType.call && newInterfaceType2 != EnumVidInterfaceType.callAndConf)
                {
                continue;
                } // we are interesting in call-related info only
            icv2.ConnectVideo(cvd);
            }
        ConnectVideoPostAction(ref cvd.callInfo);
        } // ConnectVideoNotify

    private void StopVideoPostAction(ref AppCallInfo newACI)
        {
        newACI.currState.IsActiveVideo = false;
        } // StopVideoPostAction(ref AppCallInfo newACI)

    // Delegate method rised by phone engine on call events - user stops video
    private void StopVideoDelegate(String call_id, List<IntPtr> vidList)
        {
        // Packs the call id and window list and notifies the views directly.
        CommonLogger.Debug("AppCente.ConnectVideo, StopVideoDelegate(String call_id, List<IntPtr> vidList): called");
        DisconnectVideoData dVdata = new DisconnectVideoData();
        dVdata.call_id = call_id;
        dVdata.vidList = vidList;
        StopVideoNotify(dVdata);
        CommonLogger.Debug("AppCente.ConnectVideo, StopVideoDelegate(String call_id, List<IntPtr> vidList): finished");
        } // StopVideoDelegate(String call_id, List<IntPtr> vidList)

     private void StopVideoDelegateQueded(String call_id, List<IntPtr> vidList)
        {
        // Queued variant of StopVideoDelegate.
        CommonLogger.Debug("AppCente.ConnectVideo, StopVideoDelegate(String call_id, List<IntPtr> vidList): called");
        DisconnectVideoData dVdata = new DisconnectVideoData();
        dVdata.call_id = call_id;
        dVdata.vidList = vidList;
        aciQueue.Enqueue(new CallStateQueueDef(CallStateQueueReq.vidDisconnect,dVdata));
        startAciThread(true);
        CommonLogger.Debug("AppCente.ConnectVideo, StopVideoDelegate(String call_id, List<IntPtr> vidList): finished");
        } // StopVideoDelegateQueded(String call_id, List<IntPtr> vidList)

    // Notify all views that video has stopped*/
    public void StopVideoNotify(DisconnectVideoData dcvd)
        {
        // Normal implementations. IViewConnectVideo
        EnumVidInterfaceType newInterfaceType;
        // Views are notified even for call ids not in ciTable; only a known call is then marked as
        // having no active video.
        foreach (IViewConnectVideo icv in connectVideoListener)
            {
            newInterfaceType = icv.InterfaceType;
            if (newInterfaceType != EnumVidInterfaceType.call && newInterfaceType != EnumVidInterfaceType.callAndConf)
                {
                continue;
                } // we are interesting in call-related info only
            if (icv.TheVideoForm != null)
                {
                if (icv.TheVideoForm.InvokeRequired)
                    {
                    icv.TheVideoForm.Invoke(
                        new Action<DisconnectVideoData>(icv.DisconnectVideo),
                        new Object[] { dcvd });
                    }
                else
                    {
                    icv.DisconnectVideo(dcvd);
                    }
                } // if( TheVideoForm != null ) {
            } // foreach

        // Notify all short IViewConnectVideoShort implementations.
        EnumVidInterfaceType newInterfaceType2;
        foreach (IViewConnectVideoShort icvs in videoShortListener)
            {
            newInterfaceType2 = icvs.InterfaceType;
            if (newInterfaceType2 != EnumVidInterfaceType.call && newInterfaceType2 != EnumVidInterfaceType.callAndConf)
                {
                continue;
                } // we are interesting in call-related info only
            icvs.DisconnectVideo(dcvd);
            }

        if (!ciTable.ContainsKey(dcvd.call_id))
            {
            CommonLogger.Debug("AppCente.ConnectVideo, StopVideoDelegate(String call_id, List<IntPtr> vidList): no call datga, exiting");
            return;
            } // no such call notified

        if (ciTable.ContainsKey(dcvd.call_id))
            {
            AppCallInfo aci = ciTable[dcvd.call_id];
            StopVideoPostAction(ref aci);
            }

        } // StopVideoNotify(DisconnectVideoData dcvd)

    #endregion ConnectVideo
    #endregion profile processing Methods

#region Presence processing
    /// <summary>
    /// Duplicate registrations are ignored.
    /// </summary>
    public void addAppStatusListener( IViewAppStatus newAppStatus ) {
			if( appStatusListeners.Contains( newAppStatus ) )
				return ;
			appStatusListeners.Add( newAppStatus ) ;
			} // public void addAppStatusListener()


    public void clearAppStatusShortListeners()
        {
        appStatusShortListeners.Clear();
        } // public void clearAppStatusShortListeners()

    // Adds a listener*/
    public void addAppStatusShortListener(IViewAppStatusShort newAppStatus)
        {
        if (appStatusShortListeners.Contains(newAppStatus))
            return;
        appStatusShortListeners.Add(newAppStatus);
        } // public void addAppStatusShortListener()


    // Delegate method rised by phone engine on registration events
    private void RegStateDelegate(SipEngine.PjsuaAccInfo newPjsuaAccInfo)
        {
        Console.WriteLine("Reg status: " + newPjsuaAccInfo.status_text + ", " + newPjsuaAccInfo.online_status );
        CommonLogger.Debug("AppCenter, RegStateDelegate(PjsuaAccInfo newPjsuaAccInfo): called");
        // The mutex covers only the state copy; views are notified outside it.
        int acc_id = newPjsuaAccInfo.id;
        regStateMut.WaitOne();
        appStatePreAction(newPjsuaAccInfo);
        regStateMut.ReleaseMutex();
        appStateNotify(acc_id);
        appStatePostAction(acc_id);
        CommonLogger.Debug("AppCenter, RegStateDelegate(PjsuaAccInfo newPjsuaAccInfo): finished");
        } // function RegStateDelegate(SipEngine.PjsuaAccInfo newPjsuaAccInfo)

    /// <summary>
    /// Copies the engine's registration data into the account state. When the account URI changed,
    /// the settings are reset to defaults, applied and saved. A missing slot is logged and the
    /// event ignored.
    /// </summary>
    private void appStatePreAction(SipEngine.PjsuaAccInfo newPjsuaAccInfo)
        {
        int acc_id = newPjsuaAccInfo.id;
        String oldLogin = "";
        try
        {
        oldLogin = appAccInfo [acc_id].acc_uri ;
        } catch (Exception ex)
        {
        CommonLogger.Warn("AppCenter.RegState, appStatePreAction: appAccInfo table error.", ex);
        return;
        }    
        RennoZa.App.DataTypes.AppAccInfo.copyPjsuaAccInfo(newPjsuaAccInfo, ref appAccInfo[acc_id]);
        if (oldLogin != appAccInfo[acc_id].acc_uri)
            {
            appAccInfo[acc_id].loginChanged = true;
            }
        if (appAccInfo[acc_id].loginChanged)
            {
            appConf.MakeDefault(IsTMeeting);
            appConf.ApplyAppData();
            SaveAppData();
            appConf.SaveUserStatusLine();
            }

        } // void appStatePreAction( SipEngine.PjsuaAccInfo newPjsuaAccInfo )


    // this one seems to be useless, connection to internet is checked by polling function
    public bool checkServerConnection()
        {
        // True when a fixed web address can be opened; any failure gives false.
        try
            {
            using (var client = new WebClient())
                {
                using (var stream = client.OpenRead("http://www.google.com"))
                    {
                    return true;
                    }
                }
            }
        catch
            {
            return false;
            }
        } // public bool checkServerConnection()




    /// <summary>
    /// notify all views that new registration initiated/arrived*/
    /// </summary>
    /// <param name="acc_id"></param> 
    public void appStateNotify(int acc_id)
        {
        // A missing slot is created as "Not registered". Full views with a form get the state on
        // that form's thread; short views get it directly.
        if (appAccInfo == null)
            {
            CommonLogger.Debug("AppCenter.RegState, appStateNotify(int acc_id): appAccInfo==null");
            }
        else
            {
            CommonLogger.Debug("AppCenter.RegState, appStateNotify(int acc_id): appAccInfocount=" + appAccInfo.Count());
            }

        if (appAccInfo[acc_id] == null)
            {
            appAccInfo[acc_id] = new AppAccInfo();
            appAccInfo[acc_id].online_status_text = "Not registered";
            }
        foreach (IViewAppStatus aux in appStatusListeners)
            {
            if (aux.TheStatusForm != null)
                if (aux.TheStatusForm.InvokeRequired)
                    {
                    aux.TheStatusForm.Invoke(
                        new Action<IAppAccInfo>(aux.AppStatusChanged),
                        new Object[] { appAccInfo[acc_id] });
                    }
                else
                    {
                    aux.AppStatusChanged(appAccInfo[acc_id]);
                    } // if( TheStatusForm != null ) {
            } // foreach

        // Notify all short IViewAppStatusShort implementations.
        foreach (IViewAppStatusShort iras in appStatusShortListeners)
            {
            iras.AppStatusChanged(appAccInfo[acc_id]);
            }
        } // public void appStateNotify( int acc_id )



    private void appStatePostAction(int acc_id)
        {
        // The login-changed flag is cleared after everyone has seen it.
        appAccInfo[acc_id].loginChanged = false;
        } // void appStatePostAction( int acc_id )

    /// <summary>
    /// Returns information related to our connection to internet
    /// </summary>
    public ConnectionCheckData checkInterface(int acc_id = 0)
        {
        // Example: "host;transport=tcp" is trimmed to "host". Success becomes true once the engine
        // has been asked, and HasConnection only when both the server and the interface address
        // are non-zero.
        ConnectionCheckData retv = new ConnectionCheckData();

		string rawDomain = appAccInfo [acc_id].domain ;
		if( String.IsNullOrEmpty( rawDomain ) ) {
        return retv;
        }
		int scpos = rawDomain.IndexOf( ";" ) ;
		if( scpos > 0 ) {
				rawDomain = rawDomain.Substring( 0, scpos ) ;
			} 
		if( String.IsNullOrEmpty( rawDomain ) ) {
        return retv;
        }
    
        if (phone == null)
            {
            return retv;
            }
        
    
        ConnectionData condata = phone.checkInterface( rawDomain ) ;

        retv.Success = true ;
        if (condata.server_addr != 0 && condata.interface_addr != 0)
            {
            retv.HasConnection = true;
            }
        retv.Interface = condata.interface_addr;
        return retv;
		}
        
#endregion Presence processing

	#region Record handling code
	///<summary>
	/// Gets filename for a given call_id. Assumes call with given call_id exits.
	/// </summary>
    public string getRecordingFileName(String call_id, Boolean isVideo)
        {
        // Example: audio call "c1" outside meeting mode gives Recordings\c1.wav. Video or meeting
        // recordings use .mp4. The folder is created when missing.
        string recDir = System.IO.Path.Combine(dataFolder, "Recordings");
        if (!System.IO.Directory.Exists(recDir))
            {
            System.IO.Directory.CreateDirectory(recDir);
            }
        string extension = ((!isVideo) && (!isTMeeting)) ? ".wav" : ".mp4";
        return System.IO.Path.Combine(recDir, call_id + extension);
        }

    /// <summary>
    /// Returns "" when the folder cannot be built or created.
    /// </summary>
    public string GetWelcomeRecFolder()
        {
        try
            {
            string recDir = System.IO.Path.Combine(dataFolder, "Recordings", "Welcome");
            if (!System.IO.Directory.Exists(recDir))
                {
                System.IO.Directory.CreateDirectory(recDir);
                }
            return recDir;
            }
        catch (Exception ex)
            {
            return "";
            }
        } // GetWelcomeRecFolder()

    /// <summary>
    /// Maps each .avi name without extension to its full path, or returns null on any failure.
    /// </summary>
    public Dictionary<string, string> GetWelcomeRecsDict() // container item, filename
        {
        try
            {
            var recDir = System.IO.Directory.EnumerateFiles(GetWelcomeRecFolder(),"*.avi");
            return recDir.ToDictionary(path => System.IO.Path.GetFileNameWithoutExtension(path));
            }
        catch (Exception ex)
            {
            return null;
            }
        } // GetWelcomeRecsDict

    public void SetWelcomeRecDefNameTemplatePrefix(string name)
        {
        fileDefNameTemplPrefix = name;
        }

    /// <summary>
    /// Returns the first free prefix+N, starting at 1. Example: Prefix1 and Prefix3 existing give
    /// Prefix2. Count+1 candidates cover Count files, so one is always free. Failure gives "".
    /// </summary>
    public string GetWelcomeRecDefName()
        {
        try
            {
            Dictionary<string, string> recsList = GetWelcomeRecsDict();
            for (int i =1; i < recsList.Count() + 2; i++)
                {
                string newName = fileDefNameTemplPrefix + i.ToString();
                if (!recsList.ContainsKey(newName))
                    {
                    return (newName);
                    }
                }
            return ""; // nonsense, these lines will never be reached
            }
        catch (Exception ex)
            {
            return "";
            }
        } // GetWelcomeRecDefName()


    /// <summary>
    /// Example: "a.b" becomes folder\a.avi, since ChangeExtension replaces the last extension.
    /// </summary>
    public string GetWelcomeRecFileName(string recName)
        {
        try
            {
            var retvDir = System.IO.Path.Combine (GetWelcomeRecFolder (), recName);
            retvDir = System.IO.Path.ChangeExtension (retvDir, "avi");
            return (retvDir);
            }
        catch (Exception ex)
            {
            return "";
            }
        } // GetWelcomeRecFileName()

    /// <summary>
    /// A failed rename is ignored, and the view is then not notified.
    /// </summary>
    public void ChangeWelcomeRecName(string oldName, string newName )
        {
        try
            {
            System.IO.File.Move (GetWelcomeRecFileName(oldName), GetWelcomeRecFileName(newName));
            WelcomeVideoListChangedNotify ();
            }
        catch (Exception ex)
            {
            }
        } // ChangeWelcomeRecName(string oldName, string newName)


    /// <summary>
    /// A failed delete is ignored, and the view is then not notified.
    /// </summary>
    public void DeleteWelcomeRecName(string filename)
        {
        try
            {
            System.IO.File.Delete (GetWelcomeRecFileName(filename));
            WelcomeVideoListChangedNotify ();
            }
        catch (Exception ex)
            {
            }
        } // DeleteWelcomeRecName(string filename)


    /// <summary>
    /// Only in meeting mode. A name loads that video for answering; an empty name removes the
    /// player.
    /// </summary>
    public void ApplyWelcomeRec(string recName)
        {
        if( ! isTMeeting) { return; }
        if( instance == null || instance.phone == null) { return ; }

        if (!String.IsNullOrEmpty (recName))
            {
            phone.AviAnswerAddFile (GetWelcomeRecFileName (recName));
            }
        else
            {
            phone.DestroyAviPlayerDev ();
            }
        }// ApplyWelcomeRec(string recName)


    /// <summary>
    /// Only in meeting mode with an engine.
    /// </summary>
    public void WelcomeRecAutoAnswerSetActive(Boolean active)
        {
        if (!isTMeeting)
            {
            return;
            }
        if (instance == null || instance.phone == null)
            {
            return;
            }
        phone.AviAnswerSetActive (active);
        }


    // disconects call audio from sound interface (it didn't die forever)
    public void DisconnectAudioFromSink(int call_id)
        {
        // The argument is the engine call id.
        phone.DisconnectAudio(call_id);
	    } // public void DisconnectAudioFromSink( ...)

    /// <summary>
    /// Needs a known call with a contact. The first start creates the template recorder with a file
    /// name and caller details. Each start passes the stored Rec_id, -1 the first time, and keeps
    /// the id the engine returns. Views are notified outside meeting mode.
    /// </summary>
    public void CallRecordStart(String call_id, Boolean isVideo = false, string forceFilename = "", Boolean recordPreview = false)
        {
        AppCallInfo aci;
        if (ciTable.TryGetValue(call_id, out aci) && aci.contact != null)
            {
            if (Recorder == null)
                {
                Recorder = new RennoZa.Common.DataTypes.RecordingDataItem();
                Recorder.Duration = new TimeSpan(0, 0, 0);
                if (String.IsNullOrEmpty(forceFilename))
                    {
                    Recorder.FileName = getRecordingFileName(call_id, isVideo);
                    }
                else
                    {
                    Recorder.FileName = forceFilename;
                    }
                phone.InternalLog(5, "Recorder created - filename = " + Recorder.FileName);
                Recorder.Rec_id = -1;
                Recorder.IsVideo = isVideo;
                Recorder.Contact = aci.contact;
                var ce = new ContactExtractor(aci.remote_info);
                Recorder.Address = ce.Ident;
                Recorder.AddressInt = ce.IsInt;
                Recorder.Username = ce.Username;
                aci.rec = Recorder;
                }
            Recorder.DateEdited = DateTime.Now;
            Recorder.Rec_id = phone.RecordStart(aci.id, Recorder.Rec_id, Recorder.FileName, isVideo, recordPreview);
            Recorder.Is_on = true;

            if (!IsTMeeting)
                {
                callStateNotify(ref aci);
                }
            }
        } // public void CallRecordStart(String call_id) 

    /// <summary>
    /// Have to be called before merging conference
    /// </summary>
    /// <param name="current_call_id"></param>
    public void AddAllConfCallsToRecorder(string current_call_id)
        {
        // Gives every other conference member a recorder copy before the current call joins.
        foreach (var acipair in CiTable)
            {
            // If this is conference call to add to recoeder conference container, we have to add all other conf call to it container for recording.
            // For example, if it 's conference call 2->1 we have to add 1 to exiting container 2.
            if (acipair.Key != current_call_id && acipair.Value.currState.IsInConference)
                {
                CallRecordAdd (acipair.Key);
                } // if
            } // foreach
        } // public void AddAllConfCallsToRecorder(string current_call_id)

    public void CallRecordAdd (string call_id_new)
        {
        // A call without a recorder gets a copy of the template, with zero duration and its own
        // caller details. Nothing changes when there is no template or the call already has a
        // recorder.
        phone.InternalLog (5, "CallRecordAdd - start");
        AppCallInfo aci2;

        if (ciTable.TryGetValue (call_id_new, out aci2))
		    {	
		    phone.InternalLog (5, "Call with id " + call_id_new + "found");
		    // check if old call had a recodring		
		    var oldAci_rec = aci2.rec;
		

		    if (Recorder == null)
			    {
		        // there is no one template recorder. It's normal situation, if call has started before record.
		        return;
		        }
		    if (oldAci_rec == null)
		        {
		        // reference time will be counted from last call - usefull only when saving history                    
		        oldAci_rec = new RecordingDataItem(Recorder);
		        phone.InternalLog (5, " Copy Recorder!");
		        }
		    else
		        {
		        return;
		        }
		    oldAci_rec.Duration = new TimeSpan(0, 0, 0);
		    oldAci_rec.Contact = aci2.contact;
		    ContactExtractor ce2 = new ContactExtractor(aci2.remote_info);
		    oldAci_rec.Address = ce2.Ident;
		    oldAci_rec.AddressInt = ce2.IsInt;
		    oldAci_rec.Username = ce2.Username;
		    aci2.rec = oldAci_rec;
		    }
        } // public void CallRecordAdd (string call_id_new)

    /// <summary>
    /// Starts a video recording without a call and overwrites recFileName even when one is running.
    /// </summary>
    public void NoCallRecordVideoStart(string newFileName)
        {
        recFileName = newFileName;
        phone.RecordStartNoCall(newFileName, true); // true - record video
        }

    public string RecordNewWelcomeVideoStart()
        {
        // Meeting mode always records to the same temporary name; other modes take the next free
        // welcome name.
        if (isTMeeting)
            {
            recFileName = "videoTempFile";
            }
        else
            {
            recFileName = GetWelcomeRecDefName(); // every welcome video has own name

            }
        Phone.RecordStartNoCall(GetWelcomeRecFileName(recFileName), true); // true - record video        
        return recFileName;
        }

    public string RecordNewWelcomeVideoStop()
        {
        // The name is saved before NoCallRecordStop clears it, so it can be returned.
        string recFileName_bac = recFileName;
        NoCallRecordStop();
        return (recFileName_bac);
        }


    /// <summary>
    /// Refuses to start while another no-call recording runs.
    /// </summary>
    public bool NoCallRecordStart(string newFileName)
        {
        if (string.IsNullOrEmpty(recFileName))
            {
            recFileName = newFileName;
            phone.RecordStartNoCall(recFileName, false);
            return (true);
            }
        return (false);
        }

    /// <summary>
    /// Returns false when nothing was recording.
    /// </summary>
    public bool NoCallRecordStop()
        {
        if (!string.IsNullOrEmpty(recFileName))
            {
            recFileName = "";
            phone.RecordStopNoCall();
            return (true);
            }
        return (false);
        }

    /// <summary>
    /// False for an unknown call or one without a recorder, true when already stopped. Duration
    /// grows by the time since DateEdited before the check. Example: A and B share recorder 7;
    /// stopping A finds 1 other user and returns false, and the recording continues.
    /// </summary>
    public Boolean CallRecordStop(String call_id, Boolean disconnect = true)
        {

        phone.InternalLog(5, "CallRecordStop");
        AppCallInfo aci;

        if (!ciTable.TryGetValue(call_id, out aci))
            {
            return (false);
            }

        RecordingDataItem recordingItem = aci.rec;

        if (recordingItem == null)
            {
            return (false);
            }

        if( ! recordingItem.Is_on ) {
            return( true ) ;
            }

        int callsInThis = 0;

        foreach (var pair in CiTable)
            {
            if (pair.Key != call_id && pair.Value.rec != null && pair.Value.rec.Rec_id == recordingItem.Rec_id)
                {
                callsInThis++;
                }
            }
        phone.InternalLog(5, "Calls in this recorder: " + callsInThis);

        recordingItem.Duration += (DateTime.Now - recordingItem.DateEdited);

        if (callsInThis == 0)
            {
            phone.InternalLog(5, "CallRecordStop -> RecordStop");
            phone.RecordStop(aci.id, recordingItem.Rec_id, recordingItem.IsVideo, disconnect);
            recordingItem.Is_on = false;
            } // if (callsInThis == 0)
        else
            {
            return (false);
            }


        // After an audio recording stops, the AVI player device is initialized.
        if (!recordingItem.IsVideo)
            {
            phone.InitAviPlayerDev() ;
            }

     if( !IsTMeeting && ! aci.currState.IsEnded) {
        callStateNotify(ref aci);
   	    }

   	    return (true);
        }// public Boolean CallRecordStop(String call_id) 



    /// <summary>
    /// Marks the recorder as destroyed. updateHistoryCallState then drops the template when the
    /// call ends.
    /// </summary>
    public void CallRecordDestroy(String call_id)
        {
        AppCallInfo aci;
        if (!ciTable.TryGetValue(call_id, out aci))
            {
            return;
            }

        RecordingDataItem recordingItem = aci.rec;

        if (recordingItem == null)
            {
            return;
            }

        try
            {
            phone.RecordDestroy(recordingItem.Rec_id);
            recordingItem.Destroy = true;
            }
        catch (Exception ex)
            {
            CommonLogger.Warn("AppCenter.Recording: CallRecordDestroy error", ex);
            }
        }


    /// <summary>
    /// Plays the call's recording, or the given file, only when the file exists. A negative player
    /// id means nothing started. Exceptions from the started callback are swallowed.
    /// </summary>
    public void WAVfilePlay(String call_id, Action startedD, Action stopedD, string forceFilename = "")
        {

        string fileName = "";
        if (string.IsNullOrEmpty(forceFilename))
            {
            fileName = getRecordingFileName(call_id, false);
            }
        else
            {
            fileName = forceFilename;
            }
        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
            int playerId = phone.WAVfilePlay(fileName);
            if (playerId >= 0)
                {
                WavPlayerData newPlayer = new WavPlayerData();
                newPlayer.Call_id = call_id;
                newPlayer.Player_id = playerId;
                newPlayer.PlayStarted = startedD;
                newPlayer.PlayStopped = stopedD;
                if (playersList == null)
                    {
                    playersList = new List<WavPlayerData>();
                    }
                playersList.Add(newPlayer);
                try
                    {
                    startedD.Invoke();
                    }
                catch { }
                }
            }
        } // WAVfilePlay(String call_id)

    /// <summary>
    /// Calls the stopped callback of the first matching player, swallowing its exceptions, and
    /// removes that player.
    /// </summary>
    public void WavPlayEndedD(int player_id)
        {
        if (playersList == null)
            {
            return;
            }
        Console.WriteLine("play ended: " + player_id);
        for (int i = 0; i < playersList.Count; i++)
            {
            if (playersList[i].Player_id == player_id)
                {
                try
                    {
                    playersList[i].PlayStopped.Invoke();
                    }
                catch { }
                playersList.RemoveAt(i);
                return;
                }
            }
        } // WavPlayEndedD(int player_id)


    /// <summary>
    /// Only asks the engine to stop; the list entry goes when the engine reports the end.
    /// </summary>
    public void WAVFileStop(String call_id)
        {
        if (playersList == null)
            {
            return;
            }
        for (int i = 0; i < playersList.Count; i++)
            {
            if (playersList[i].Call_id == call_id)
                {
                phone.WAVfileStop(playersList[i].Player_id);
                return;
                }
            }
        } // WAVFileStop(String call_id)


    /// <summary>
    /// Replaces the stopped callback of a running player and reports whether one was found.
    /// </summary>
    public bool WavFilePlaying(String call_id, Action newPlayStopped)
        {
        if (playersList == null)
            {
            return false;
            }
        for (int i = 0; i < playersList.Count; i++)
            {
            if (playersList[i].Call_id == call_id)
                {
                playersList[i].PlayStopped = newPlayStopped;
                return true;
                }
            } // for
        return false;
        } // WavFilePlaying(String call_id)

    #endregion Record handling code



	#region Presence handling code
    /// <summary>
    /// Replaces the single full presence view.
    /// </summary>
    public void setPresenceListener( IViewPresence newPresence ) {
			presenceListener = newPresence ;
			} // public void setPresenceListener()


    public void clearPresenceShortListeners()
        {
        presenceShortListeners.Clear();
        }

    public void addPresenceShortListener(IViewPresenceShort newPresence)
        {
        if (presenceShortListeners.Contains(newPresence))
            return;
        presenceShortListeners.Add(newPresence);
        } // public void addPresenceShortListener()


    /// <summary>
    /// Empty lines are ignored. Invoke errors on the presence form are logged, and short views are
    /// still called.
    /// </summary>
    public void onRxStateDelegate(String msgBuf)
        {
        CommonLogger.Debug("AppCente.Presence, onRxStateDelegate(String msgBuf): called");

        if (String.IsNullOrEmpty(msgBuf))
            {
            return;
            }

        if (presenceListener != null)
            {
            IViewPresence pl = presenceListener;
            if (pl.ThePresenceForm != null)
                {
                if (pl.ThePresenceForm.InvokeRequired)
                    {
                    try
                        {
                        pl.ThePresenceForm.Invoke(
                            new Action<String>(pl.GetOnNewPresenceLine),
                            new Object[] { msgBuf });
                        }
                    catch (Exception ex)
                        {
                        CommonLogger.Warn("AppCente.Presence, onRxStateDelegate(String msgBuf): invoking presenceForm error", ex);
                        }
                    }
                else
                    {
                    pl.GetOnNewPresenceLine(msgBuf);
                    }
                } // if( ThePresenceForm != null ) {
            } // if( presenceListener != null ) {


        foreach (IViewPresenceShort pcsaps in presenceShortListeners)
            {
            pcsaps.GetOnNewPresenceLine(msgBuf);
            }
        CommonLogger.Debug("AppCente.Presence, onRxStateDelegate(String msgBuf): finished");
        } // public void onRxStateDelegate(string msgBuf)


    public void sendSubscribe(int acc_id)
        {
        phone.sendSubscribe(acc_id);
        } // public void sendSubscribe( ...)

    public void sendVoicemailUpdate()
        {
        phone.sendVoicemailUpdate();
        }

    #endregion Presence handling code

    #region thread - for asynchronous calls
    /// <summary>
    /// With true, a worker is started unless one is already running; with false, the flag is only
    /// cleared. Both run under lock(this).
    /// </summary>
    private void startAciThread(bool doStart) {
        lock(this) {
            if (doStart == true) {
                if (aciThreadRunning == true) {
                    return;
                }
             // not started 
                aciThreadRunning = true ;

                aciThread = new Thread(aciThreadWork) ;
                aciThread.Start() ;

                } else {
                    aciThreadRunning = false ;
                    }
            } // lock
		} // private void startAciThread(bool doStart) {



    /// <summary>
    /// Drains the shared call-state queue on one worker thread. Each request runs in turn, and the
    /// loop spins in 5 ms steps while threadedProcessing is true; the flag is cleared once the
    /// request is handled, or on the default branch or the catch. When
    /// the queue is found empty, the running flag is cleared so that the next enqueue starts a
    /// fresh worker.
    /// </summary>
    void aciThreadWork() {
        while ( aciQueue.Count>0 )
		    {
        threadedProcessing=true ;
        try {
            CallStateQueueDef currReq = aciQueue.Dequeue();
            Console.WriteLine ( "--" + currReq.reqType);
            switch( currReq.ReqType)
                {
                case CallStateQueueReq.callUpdate:
                    {
                    CallNotifyUpdateAll();
                    break;
                    }
                case CallStateQueueReq.callChange:
                    {
                    // A call change runs the whole processing chain on this worker, under
                    // callStateMutex.
                    CallStateDelegate( currReq.CallData );
                    break;
                    }
                case CallStateQueueReq.vidConnect:
                    {
                    // Video notifications run on this worker, so full views are reached through
                    // Invoke.
                    ConnectVideoNotify( currReq.ConVidData );
                    break;
                    }
                case CallStateQueueReq.vidDisconnect:
                    {
                    StopVideoNotify( currReq.DisVidData );
                    break;
                    }
                default:
                {
                CommonLogger.Warn("AppCenter.CallsThread, aciThreadWotk() called with unsupported parameter: " + currReq.reqType);
                threadedProcessing = false;
                break;
                }

                } // switch
            threadedProcessing = false;
                
            } catch (System.Exception ex ) {
                CommonLogger.Warn("MainForm.ICallState, aciThreadWotk() error!", ex);
                threadedProcessing = false;
                }
                   
            
            while (threadedProcessing) {
                Thread.Sleep (5);
            }
            // Clearing the flag here lets the next enqueue start a new worker after this one
            // leaves the loop.
            if (aciQueue.Count == 0){
                startAciThread (false);
                }
            } // while(aciQueue.Count ...)
        } // aciThreadWork()
#endregion thread - for asynchronous calls

	#region Application store

    /// <summary>
    /// Rows are keyed by UserID and Key in use, but the table has no unique constraint, so
    /// UpdateAppDataField looks for an existing row first.
    /// </summary>
    public void InitializeAppDataDB()
        {
        string cmd = "create table if not exists appData (Ind INTEGER PRIMARY KEY AUTOINCREMENT, UserID TEXT, Key TEXT, Value TEXT);";
        usersDB.executeCommand(cmd);
        }
        
    // update a field in Application Store
    public void UpdateAppDataField(String UserID, String Key, String Value)
        {
        // Updates the matching row, or inserts one when the query finds none. Values are bound as
        // parameters, not pasted into the SQL text.
        Dictionary<String, String> parameters = new Dictionary<string, string>();

        parameters.Add("@par_UserID", UserID);
        parameters.Add("@par_Key", Key);
        parameters.Add("@par_Value", Value);

        String cmd = "select * from appData where UserID = @par_UserID and Key = @par_Key;";
        DataTable dt = usersDB.executeDataQuery(cmd, parameters);
        if (dt == null || dt.Rows.Count == 0)
            {
            cmd = "INSERT INTO appData (UserID, Key, Value) VALUES (@par_UserID, @par_Key, @par_Value);";
            }
        else
            {
            cmd = "UPDATE appData SET Value = @par_Value WHERE UserID = @par_UserID AND Key = @par_Key;";
            }
        usersDB.executeCommand(cmd, parameters);

        } // UpdateAppDataField( UserID, Key, Value )

     // update a field in Application Store, using default user ID
    public void UpdateAppDataField(String Key, String Value)
        {
        // "ProfileMain" is the default user key for shared settings.
        UpdateAppDataField("ProfileMain", Key, Value);
        } // UpdateAppDataField( Key, Value )
        

    /// <summary>
    /// First matching value as text, or String.Empty when there is none.
    /// </summary>
    public String getAppDataField(String UserID, String Key)
        {
        Dictionary<String, String> parameters = new Dictionary<string, string>();
        parameters.Add("@par_UserID", UserID);
        parameters.Add("@par_Key", Key);
        String cmd = "Select Value from appData where UserID = @par_UserID and Key = @par_Key;";
        DataTable dt = usersDB.executeDataQuery(cmd, parameters);
        if (dt.Rows.Count > 0)
            {
            return (dt.Rows[0].ItemArray[0].ToString());
            }
        return (String.Empty);
        } // getAppDataField( UserID, Key )

    public String getAppDataField(String Key)
        {
        return getAppDataField("ProfileMain", Key);
        } // getAppDataField( Key )


    /// <summary>
    /// Deletes every key stored for the user.
    /// </summary>
    public void removeAppData(String UserID)
        {
        Dictionary<String, String> parameters = new Dictionary<string, string>();
        parameters.Add("@par_UserID", UserID);
        String cmd = "delete from appData where UserID = @par_UserID;";
        usersDB.executeCommand(cmd, parameters);
        } // removeAppData( UserID )



        #endregion Application store

    #region import/export
    public void testData()
        {
        }

    /// <summary>
    /// Saves the settings through the settings object.
    /// </summary>
    public void SaveAppData() {
        appConf.SaveAppData();
			} // public void SaveAppData()

    public void ReadAppData() {
        appConf.ReadAppData();
			} // public void ReadAppData()


    /// <summary>
    /// Passes the file path to the per-user settings store's DropData.
    /// </summary>
    public void DropSettings(string filePath)
        {
        appDataDB.DropData(filePath);
        }

    public void DropContacts(string filePath)
        {
        contactsDB.DropData(filePath);
        }

   public void DropCallHistory(string filePath)
        {
        historyDB.DropData(filePath);
        }
    
    /// <summary>
    /// Settings are read again after import so that the running application uses them.
    /// </summary>
    public void ImportSettings(string filePath)
        {
        appDataDB.ImportData(filePath);
        ReadAppData(); // Re-read configuration from DB
        }

    public void ImportContacts(string filePath)
        {
        contactsDB.ImportData(filePath);
        }

    public void ImportCallHistory(string filePath)
        {
        historyDB.ImportData(filePath);
        }
    

    
    #endregion import/export


    #region history processing
    /// <summary>
    /// Replaces the single full history view.
    /// </summary>
    public void setConnectHistory(IViewHistory newHistory)
        {
        historyListener = newHistory;
        } // public void setConnectHistory()


    public void clearHistoryShortListeners()
        {
        historyShortListeners.Clear();
        } // public void clearHistoryShortListeners()

    // Adds a listener*/
    public void addHistoryShortListener(IViewHistoryShort newHistory)
        {
        if (historyShortListeners.Contains(newHistory))
            return;
        historyShortListeners.Add(newHistory);
        } // public void addHistoryShortListener()

    // Updates history for a new rings, calls success
    public void updateHistoryCallState(ref AppCallInfo newACI)
        {
        // Updates the history entry kept in the call state on every notification. Views get it
        // only when the call has ended.
        HistoryDataItem historyItemToBeSaved = newACI.currState.historyEntry;
        
        ContactExtractor contExt = new ContactExtractor(newACI.remote_info);
        historyItemToBeSaved.Contact = newACI.contact;
        historyItemToBeSaved.Id = newACI.call_id;
        historyItemToBeSaved.Address = contExt.Ident;
        historyItemToBeSaved.Domain = contExt.Domain;
        historyItemToBeSaved.AddressInt = contExt.IsInt;
        historyItemToBeSaved.DisplayName = historyItemToBeSaved.Contact.DisplayName;
        historyItemToBeSaved.ContactID = historyItemToBeSaved.Contact.Id;
        // Example: a call that was never in a conference, or was the first in one, stores "True"
        // in Custom1; other conference members store "False".
        bool firstInConferenceOrNotInConf = !newACI.currState.WasInConference || (newACI.currState.WasInConference && newACI.currState.FirstInConference);
        historyItemToBeSaved.Custom1 = firstInConferenceOrNotInConf.ToString();

        // A connect time that was never set stays near year 1, the DateTime default, so the
        // duration is zero.
        if (newACI.Connect_time.Year > 1900)
            {
            // Save duration only if call was successful.
            historyItemToBeSaved.Duration = DateTime.Now - newACI.Connect_time;
            }
        else
            {
            historyItemToBeSaved.Duration = new TimeSpan(0);
            }

        if (newACI.rec != null)
            {
            historyItemToBeSaved.RecDuration = new TimeSpan(newACI.rec.Duration.Ticks);
            // if call is a member of conference, this duration can be incorrect.
            // proper duration will be calculated when conference finished.
            historyItemToBeSaved.RecIsVideo = newACI.rec.IsVideo;
            historyItemToBeSaved.RecFilename = newACI.rec.FileName;
            if (isTMeeting && historyItemToBeSaved.CallType != CallTypeE.missed)
                {
                historyItemToBeSaved.CallType = CallTypeE.recorded;
                }
            }

        // The initial type becomes missed (marked New) for incoming calls and outgoing for
        // outgoing ones.
        if (historyItemToBeSaved.CallType == CallTypeE.startchat)
            {
            if (newACI.currState.IsIncoming)
                {
                historyItemToBeSaved.CallType = CallTypeE.missed;
                historyItemToBeSaved.Details = "New";
                }
            else
                {
                historyItemToBeSaved.CallType = CallTypeE.outgoing;
                }
            }

        // Once connecting or confirmed, a call not answered automatically is recorded as received
        // or dialed.
        if (newACI.currState.IsConnecting || newACI.currState.IsConfirmed)
            {
            // new varaible for propper history processing
            if (!newACI.currState.IsAutoAnswered)
                {
                if (newACI.currState.IsIncoming)
                    {
                    historyItemToBeSaved.CallType = CallTypeE.received;
                    historyItemToBeSaved.Details = "";
                    }
                else
                    {
                    historyItemToBeSaved.CallType = CallTypeE.dialed;
                    }
                }
            }

        if (newACI.currState.IsEnded)
            {
            if (newACI.rec != null && newACI.rec.Destroy)
                {
                // Destroy recorder only if call HAS been recorded.
                Recorder = null;
                // In meeting mode a destroyed recording turns any call type except missed into
                // recorded.
                if (isTMeeting && historyItemToBeSaved.CallType != CallTypeE.missed)
                    {
                    historyItemToBeSaved.CallType = CallTypeE.recorded;
                    }
                }

            if (historyItemToBeSaved.CallType == CallTypeE.missed
                && newACI.currState.IsAutoAnswered && newACI.needAction.reject)
                {
                // here we will drop history entry of rejecting call from still connecting call
                // - it happens when call is made from this aplication w.o. transfer
                return;
                }

            // A missed call sets the missed-call flag in the settings.
            if (historyItemToBeSaved.CallType == CallTypeE.missed)
                {
                appConf.SetHistoryMissedCall (true);
                }

            if (historyListener != null)
                {
                if (historyListener.TheStatusForm.InvokeRequired)
                    {
                    historyListener.TheStatusForm.Invoke(
                        new Action<HistoryDataItem>(historyListener.UpdateHistory),
                        new Object[] { historyItemToBeSaved });
                    }
                else
                    {
                    historyListener.UpdateHistory(historyItemToBeSaved);
                    }
                } // if( historyListener != null ) {

            foreach (IViewHistoryShort ihs in historyShortListeners)
                {
                ihs.UpdateHistory(historyItemToBeSaved);
                }
            } // if( IsEnded )
        } // updateHistoryCallState(AppCallInfo newACI)


    public String joinPartsIntoUri(String displayName, String ident, String server)
        {
        String newUri = "";

        if (!String.IsNullOrEmpty(displayName))
            {
            newUri = "\"" + displayName + "\" ";
            }


        if (!String.IsNullOrEmpty(ident))
            {
            newUri += "<sip:" + ident; // adding <
            }
        else
            {
            newUri += "<";
            }

        if (String.IsNullOrEmpty(server))
            {
            if (userData.Server?.Count > 0)
                {
                newUri += "@" + userData.Server[0].Server + ">";
                }
            else
                {
                newUri += ">";
                }
            }
        else
            {
            newUri += "@" + server + ">";
            }

        return (newUri);
        } // joinPartsIntoUri(String displayName, String ident, String server)

    /// <summary>
    /// Always builds an unknown contact with one phone entry, labelled Home or Sip depending on the
    /// address.
    /// </summary>
    public Contact getVoicemailInitiationContact(ContactExtractor ce)
        {
        Contact newContact = null;
        if (newContact == null)
            {
            newContact = new Contact();
            newContact.Unknown = true;
            newContact.Username = ce.Username;
            newContact.Id = "unknown" + ce.Ident;
            newContact.DisplayName = newContact.Username;

            newContact.Phones.itemAdd(new ContactItemPhone(
                    newContact.Id,
                    ce.IsInt ? "Home" : "Sip", // label
                    0, // fieldmap
                    ce.IsInt ? EnumPhoneType.phTypeTelephone : EnumPhoneType.phTypeSIP, // type
                    ce.Ident, // number
                    true, // eventNotification
                    !ce.IsInt // isSip
                    , 0   // phval
                    ));
            } // if newContact == null
        return newContact;
        }

    // Saves history for voicemail
    public void updateHistoryVoicemail(String id, String caller_ani, String display_name, String message_type, String message_start, String duration)
        {
        // Refreshes the one-call table for this id and takes its first current entry. The caller
        // is filled from that entry when missing, and the contact comes from the finder or is
        // built as unknown. A new entry is made only when none exists. Type "0" means unheard (and
        // the engine is told), "1" heard, "2" deleted, anything else startchat.
        CommonLogger.Debug("AppCente.History, updateHistoryVoicemail(String id, String caller_ani, String display_name, String message_type, String message_start, String duration): called");
        AppVoicemailInfo newAppVoicemailInfo = new AppVoicemailInfo(id, caller_ani, display_name, message_type, message_start, duration);
        SQLite3History.getInstance().oneCallTable_update(id);
        HistoryDataItem historyItemToBeSaved = SQLite3History.getInstance().getHistoryItemAtInd(0, EHistoryTableType.curr);
        if (String.IsNullOrEmpty(caller_ani)
            && historyItemToBeSaved != null
            && !String.IsNullOrEmpty(historyItemToBeSaved.Address))
            {
            caller_ani = historyItemToBeSaved.Address;
            }
        Contact co = null;

        if (mContactFinder != null)
            {
            co = mContactFinder.getContactBySip(caller_ani, true, display_name);
            }
        String callerUri = joinPartsIntoUri(display_name, caller_ani, "");
        ContactExtractor contExt = new ContactExtractor(callerUri);
        if (co == null)
            {
            co = getVoicemailInitiationContact(contExt);
            }

        if (historyItemToBeSaved == null)
            {
            historyItemToBeSaved = new HistoryDataItem();
            historyItemToBeSaved.Address = contExt.Ident;
            historyItemToBeSaved.Domain = contExt.Domain;
            historyItemToBeSaved.AddressInt = contExt.IsInt;
            historyItemToBeSaved.DateAdded = newAppVoicemailInfo.message_start;
            historyItemToBeSaved.Duration = newAppVoicemailInfo.duration;
            historyItemToBeSaved.Id = id;
            }

        historyItemToBeSaved.Contact = co;
        historyItemToBeSaved.DisplayName = co.DisplayName;
        historyItemToBeSaved.ContactID = co.Id;
        switch (message_type)
            {
            case "0":
                {
                historyItemToBeSaved.CallType = CallTypeE.unheard;
                historyItemToBeSaved.Details = "New";
                phone.sendVoicemailSetAsUnheard(historyItemToBeSaved.Id);
                break;
                } // unheard

            case "1":
                {
                historyItemToBeSaved.CallType = CallTypeE.heard;
                break;
                } // heard

            case "2":
                {
                historyItemToBeSaved.CallType = CallTypeE.deleted;
                break;
                } // deleted

            default:
                {
                historyItemToBeSaved.CallType = CallTypeE.startchat;
                break;
                } // default :

            } // switch( message_type )
            
        if (historyListener != null)
            {
            if (historyListener.TheStatusForm.InvokeRequired)
                {
                historyListener.TheStatusForm.Invoke(
                    new Action<HistoryDataItem>(historyListener.UpdateHistory),
                    new Object[] { historyItemToBeSaved });
                }
            else
                {
                historyListener.UpdateHistory(historyItemToBeSaved);
                }
            } // if( historyListener != null ) {

        foreach (IViewHistoryShort ihs in historyShortListeners)
            {
            ihs.UpdateHistory(historyItemToBeSaved);
            }

        CommonLogger.Debug("AppCente.History, updateHistoryVoicemail(String id, String caller_ani, String display_name, String message_type, String message_start, String duration): finished");
        } // updateHistoryVoicemail(String id, String caller_ani, String display_name, String message_type, String message_start, String duration)



    // Saves history for messages
    public void updateHistorySMS(ref ChatMessage newCMI)
        {
        HistoryDataItem newHistoryItem = new HistoryDataItem();
        newHistoryItem.Details = "This is an SMS event, HistoryDataItem type must be more generic or you need more entries in historyengine";
        } // updateHistorySMS(ref ChatMessage newCMI)

    // Saves history for login events
    public void updateHistoryLogin()
        {
        HistoryDataItem newHistoryItem = new HistoryDataItem();
        newHistoryItem.Details = "Login event has been triggerd, HistoryDataItem type must be more generic or you need more entries in historyengine";
        } // updateHistoryLogin()

    public void RefreshCallHistory()
        {
        }

#endregion history processing
    #region conditional


    /// <summary>
    /// Idempotent. A stop asked by DisableConditions is withdrawn first, so a new loop keeps
    /// running. The queue and list are created before the thread starts, because the loop reads
    /// them right away.
    /// </summary>
    public void EnableConditions()
        {
        // Doc above covers the order; a pending stop is withdrawn even when conditions are already
        // on.
        conditionsRequestStop = false;
        if (conditionsEnabled)
            return;

        conditionsEnabled = true;

        condWaitQueue = new Queue<CallConditionDef>();
        condList = new List<CallConditionDef>();
        
        
		condThread = new Thread( startCondThread ) ;
		condThread.Name = "EnableConditions thread";
		condThread.Start() ;


        } // public void EnableConditions()

    public void DisableConditions()
        {
        conditionsRequestStop = true;
        } // public void DisableConditions()

    /// <summary>
    /// Condition worker loop. Every 50 ms it moves queued conditions into the working list, tries
    /// each one and drops those that completed. condWaitQueue is only read here and written by the
    /// addCondition methods on other threads, so both sides lock it. On stop it clears both lists
    /// and allows EnableConditions again.
    /// </summary>
    public void startCondThread()
        {
        while (!conditionsRequestStop)
            {
            lock (condWaitQueue)
                {
                while (condWaitQueue.Count > 0)
                    {
                    condList.Add(condWaitQueue.Dequeue());
                    }
                }

            // Conditions are tried on this thread, so the answer and connect calls they trigger
            // run here.
            foreach (CallConditionDef currCnd in condList)
                {
                processCondition(currCnd);
                }

            // Removal walks backwards so that RemoveAt does not skip entries.
            for (int i = condList.Count - 1; i >= 0; i--)
                {
                if (condList[i].processed)
                    {
                    condList.RemoveAt(i);
                    }
                }

            Thread.Sleep(50);
            }
        conditionsEnabled = false;
        condList.Clear();
        lock (condWaitQueue)
            condWaitQueue.Clear();
        } // startCondThread()
        
    /// <summary>
    /// The hold check passes when every call is on local hold, leaving out the exclusive call
    /// itself. Example: answering A with B held and C not held fails; once C is held, A is
    /// answered. An exception while walking ciTable counts as not ready, and the condition is tried
    /// again on the next pass.
    /// </summary>
    public Boolean processCondition(CallConditionDef ccd)
        {
        Boolean HasToBe;
        switch (ccd.condType)
            {
            case EnumCallConditionType.allCallHolded:
                {
                try
                    {
                    // exclusive is used so that only those calls which are being answered are checked for hold
                    HasToBe = true;
                    foreach (var pair in ciTable)
                        {
                        if (!ccd.isExclusive || pair.Key != ccd.call_id)
                            {
                            if (!pair.Value.currState.IsLocalHold)
                                {
                                HasToBe = false;
                                }
                            }
                        } // foreach 
                    } // try
                catch
                    {
                    return (false);
                    }
                break;
                } // holded

            default:
                {
                HasToBe = true;
                break;
                }
            } // switch

        if (!HasToBe)
            {
            return (false);
            }
        switch (ccd.nextAction)
            {

            case EnumCallConditionAction.answer:
                {
                System.Console.WriteLine("Answering conditionally");
                answerCall(ccd.par1s, ccd.par2b);
                break;
                }

            case EnumCallConditionAction.connect:
                {
                System.Console.WriteLine("Connecting conditionally");
                try
                    {
                    // exclusive is used so that only those calls which are being answered are checked for hold
                    foreach (var pair in ciTable)
                        {
                        // The connection uses the incoming flag of the first call that is not
                        // excluded.
                        if (!ccd.isExclusive || pair.Key != ccd.call_id)
                            {
                            phone.ConnectCall(ccd.par1i, ccd.par2i, pair.Value.currState.IsIncoming);
                            break; // Only 1 call will be selected
                            }
                        } // foreach 
                    } // try
                catch
                    {
                    return (false);
                    }
                break;
                }

            case EnumCallConditionAction.connectVideo:
                {
                System.Console.WriteLine("Connecting conditionally");
                phone.InitVideoWindow(ccd.par1i, false);
                break;
                }
            } // switch
        // Marked so the worker removes it after this pass.
        ccd.processed = true;
        return (true);
        } // processCondition( CallConditionDef ccd )


    /// <summary>
    /// Queues an answer for call_id that waits until every other call is on local hold.
    /// </summary>
    public void addCondition_AnswerCallWhenAllAreOnHold(String call_id, Boolean withVideo)
        {
        CallConditionDef ccd = new CallConditionDef();
        ccd.condType = EnumCallConditionType.allCallHolded;
        ccd.isExclusive = true; // call with this call ID will be excluded from check if it's on hold.
        ccd.nextAction = EnumCallConditionAction.answer;
        ccd.call_id = call_id;
        ccd.par1s = call_id;
        ccd.par2b = withVideo;

        lock (condWaitQueue)
            condWaitQueue.Enqueue(ccd);
        } // public void addCondition_AnswerCallWhenAllAreOnHold

    /// <summary>
    /// Queues connecting engine call _id to conference slot conf_slot once every other call is on
    /// local hold.
    /// </summary>
    public void addCondition_ConnectAudioWhenAllAreOnHold(String call_id, int _id, int conf_slot)
        {
        CallConditionDef ccd = new CallConditionDef();
        ccd.condType = EnumCallConditionType.allCallHolded;
        ccd.isExclusive = true; // call with this call ID will be excluded from check if it's on hold.
        ccd.nextAction = EnumCallConditionAction.connect;
        ccd.call_id = call_id;
        ccd.par1i = _id;
        ccd.par2i = conf_slot;

        lock (condWaitQueue)
            condWaitQueue.Enqueue(ccd);
        } // public void addCondition_ConnectAudioWhenAllAreOnHold


    /// <summary>
    /// Queues starting the video window for engine call _id once every other call is on local hold.
    /// </summary>
    public void addCondition_ConnectVideoWhenAllAreOnHold(String call_id, int _id)
        {

        CallConditionDef ccd = new CallConditionDef();
        ccd.condType = EnumCallConditionType.allCallHolded;
        ccd.isExclusive = true; // call with this call ID will be excluded from check if it's on hold.
        ccd.nextAction = EnumCallConditionAction.connectVideo;
        ccd.call_id = call_id;
        ccd.par1i = _id;

        lock (condWaitQueue)
            condWaitQueue.Enqueue(ccd);
        } // public void addCondition_ConnectVideoWhenAllAreOnHold

    #endregion conditional
    }//public class AppCenter
	} // namespace RennoZa.App
