/*
 * Holds the application's audio, video, chat and user settings in memory, loads and saves them
 * through the AppCenter's appDataDB, and forwards changes to the AppCenter's Phone engine. The
 * usual order is MakeDefault, then ReadAppData to lay stored values over the defaults, then
 * ApplyAppData once the engine exists to push everything into it. Setters store the value first
 * and reach the engine only when Phone is set and the user is logged in. Codec and device lists
 * are cached after each engine query, so the ID lookups depend on an earlier Enum or Get call.
 * SaveAppData writes the fields back in one locked transaction.
 */
using System;
using System.Collections.Generic;
using RennoZa.Common.SQLite3;
using System.Windows.Forms;
using RennoZa.Common.Logger;
using RennoZa.Common;

namespace RennoZa.App.DataTypes
{
    public class AppConfObj
	{

		#region App Configuration
		/// <summary>
		/// Decoded caches of the engine's last reported codec and device lists. The ID lookup and
		/// selection methods search these, so they stay null until the matching Get or Enum method
		/// runs.
		/// </summary>
		protected List<IntStrData> videoCodecsList;
		protected List<IntStrData> audioCodecsList;
		protected List<IntStrData> webcamsList;
		protected List<IntStrData> audioMicList;
		protected List<IntStrData> audioOutList;
		private bool rememberPassword;
		private string autoLogin;
		private float vol_level;
		private float mic_level;
		/// <summary>
		/// Encoded codec list strings as read from the engine or the database; SaveAppData persists
		/// these strings, not the decoded lists.
		/// </summary>
		private string vid_codecs_list;
		private string aud_codecs_list;
		/// <summary>
		/// Devices are selected by name and resolved to IDs against a fresh enumeration; "-1" is
		/// stored when ID -1 is chosen.
		/// </summary>
		private string vid_selected;
		private string mic_selected;
		private string aud_selected;
		private string vid_quality;
		private int vid_fps;
		private string vid_bandwidth;
		private Enums.ChatRealTimeModeE chatRtMode;
		private string userStatusLine;
		private DateTime userStatusLineTime;
		private DateTime userALC;
		private bool historyMissedCall;
		private bool areStatisticsEnabled;
		private string lastCallAddress;
		private string userCustomData;
		private AppCenter appC;

		public AppConfObj(AppCenter appC)
		{
			// Every member dereferences appC, so a null is rejected here instead of failing later.
			if (appC == null)
			{
				throw new NullReferenceException("AppCenter type argument is null");
			}
			this.appC = appC;
		}

		/// <summary>
		/// Codec name used with T140RedCodecName when ChatRtMode sets the real-time text codec
		/// priorities.
		/// </summary>
		public string T140CodecName {
			get {
				return "T140/1000/1";
			}
		}

		public string T140RedCodecName {
			get {
				return "red/1000/1";
			}
		}

		public bool RememberPassword {
			get {
				return rememberPassword;
			}
			set {
				rememberPassword = value;
			}
		}

		public string AutoLogin {
			get {
				return autoLogin;
			}
			set {
				autoLogin = value;
			}
		}

		/// <summary>
		/// The level is always kept so SaveAppData and ApplyAppData see it. It reaches the engine
		/// only when Phone exists and the user is logged in; otherwise ApplyAppData pushes it
		/// later.
		/// </summary>
		public void SetVolLevel(float newLevel)
		{
			vol_level = newLevel;
			if (appC.Phone != null && appC.IsLoggedIn)
				appC.Phone.SetVolLevel(newLevel);
		}

		public float GetVolLevel()
		{
			return vol_level;
		}
		
		public void SetMicLevel(float newLevel)
		{
			mic_level = newLevel;
			if (appC.Phone != null && appC.IsLoggedIn)
				appC.Phone.SetMicLevel(newLevel);
		}

		public float GetMicLevel()
		{
			return mic_level;
		}

		/// <summary>
		/// Queries the engine and caches both the raw string in vid_codecs_list and its decoded
		/// list, so a later SaveAppData stores the engine's current priorities.
		/// </summary>
		public List<IntStrData> GetVideoCodecs()
		{
			vid_codecs_list = appC.Phone.GetVidCodecsList();
			return videoCodecsList = IntStrProcessor.Decode(vid_codecs_list);
		}

		/// <summary>
		/// Decodes vid_codecs_list and sends each entry to the engine, with its Name as the codec
		/// and its ID as the priority. It then re-reads the list so the cache matches what the
		/// engine holds.
		/// </summary>
		public void SetVidCodecsPriority(string codecsPriorities)
		{	
			videoCodecsList = IntStrProcessor.Decode(vid_codecs_list);
			for (int i = 0; i < videoCodecsList.Count; i++)
			{
				appC.Phone.SetVidCodecPriority(videoCodecsList[i].Name, videoCodecsList[i].ID);
			}
			GetVideoCodecs();
		}
		
		/// <summary>
		/// Re-reading after the change keeps vid_codecs_list current for SaveAppData.
		/// </summary>
		public void SetVidCodecPriority(string codecID, int newPriority)
		{
			appC.Phone.SetVidCodecPriority(codecID, newPriority);
			GetVideoCodecs();
		}

		public List<IntStrData> GetAudioCodecs()
		{
			aud_codecs_list = appC.Phone.GetAudioCodecsListWithoutT140();
			return audioCodecsList = IntStrProcessor.Decode(aud_codecs_list);
		}

		/// <summary>
		/// Same flow as SetVidCodecsPriority, over aud_codecs_list. The refresh uses the engine's
		/// WithoutT140 list, and T140 priorities are set through ChatRtMode instead.
		/// </summary>
		public void SetAudioCodecsPriority(string codecsPriorities)
		{
			audioCodecsList = IntStrProcessor.Decode(aud_codecs_list);
			for (int i = 0; i < audioCodecsList.Count; i++)
			{
				appC.Phone.SetAudioCodecPriority(audioCodecsList[i].Name, audioCodecsList[i].ID);
			}
			GetAudioCodecs();
		}
		
		/// <summary>
		/// Unlike the video variant, this does not refresh aud_codecs_list. GetAudioCodecs has to
		/// run before saving for the change to be stored.
		/// </summary>
		public void SetAudioCodecPriority(string codecID, int newPriority)
		{
			appC.Phone.SetAudioCodecPriority(codecID, newPriority);
		}

		/// <summary>
		/// Logs the raw engine string before decoding, then caches the decoded list for GetWebcamID
		/// and SetWebcamID.
		/// </summary>
		public List<IntStrData> EnumVideoDevices()
		{
		    CommonLogger.Debug("AppConfObj, EnumVideoDevices: called");
			var videoDevices=appC.Phone.EnumVideoDevices();
		    CommonLogger.Debug("AppConfObj, EnumVideoDevices: " + videoDevices);
		    return webcamsList = IntStrProcessor.Decode(videoDevices);
		}

        /// <summary>
        /// Runs a WMI query for Win32_SoundDevice and writes every property name and value of each
        /// device to standard output; nothing is stored or returned.
        /// </summary>
        public void windowsSoundDevices()
        {
            System.Management.ManagementObjectSearcher mgmtSearcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice");
            System.Management.ManagementObjectCollection mobjCol = mgmtSearcher.Get();

            foreach (System.Management.ManagementObject wmi_HD in mobjCol)
            {
                foreach (System.Management.PropertyData info in wmi_HD.Properties)
                {
                    Console.Out.WriteLine(String.Format("{0}:{1}", info.Name, info.Value));
                }
            }
        }

		/// <summary>
		/// Returns -1 when no devices are cached, the ID of the entry whose name equals
		/// vid_selected, or 0 when none matches.
		/// </summary>
		public int GetWebcamID()
		{
			if (webcamsList == null || webcamsList.Count == 0)
			{				
				return -1;
			}
			else
			{
				for (int i = 0; i < webcamsList.Count; i++)
				{
					if (vid_selected == webcamsList[i].Name)
					{
						return webcamsList[i].ID;
					}
				}
				return 0;
			}
		}
		
		/// <summary>
		/// A non -1 ID needs webcamsList to be filled first, because the search reads it directly.
		/// If no entry matches, vid_selected keeps its previous name, while the engine still
		/// receives newWebcamID.
		/// </summary>
		public void SetWebcamID(int newWebcamID)
		{
            bool vidIdFound = false;
            if (newWebcamID == -1)
            {
                vid_selected = "-1";
            }
            else
            {
                //Try to find out newWebcamId in capture devices
                for (int i = 0; i < webcamsList.Count; i++)
                {
                    //Original Id found
                    if (webcamsList[i].ID == newWebcamID)
                    {
                        vid_selected = webcamsList[i].Name;
                        vidIdFound = true;
                        break;
                    }
                }
                // Add newWebcamID as possibly Id of rendered provided by eglView.c in pjsip library
                // which maps capture Id from webcamsList to rendered Id with offset 1
                if (!vidIdFound && appC.IsTMeeting)
                {
                    for (int i = 0; i < webcamsList.Count; i++)
                    {
                        //Original Id + 1 found
                        if (webcamsList[i].ID + 1 == newWebcamID)
                        {
                            vid_selected = webcamsList[i].Name;
                            vidIdFound = true;
                            break;
                        }
                    }
                }
            }
			if (appC.Phone != null)
			{
				// In VelvaDex mode the engine receives the ID even when not logged in.
				if (appC.IsTMeeting || appC.IsLoggedIn)
					appC.Phone.SetWebcamID(newWebcamID);
			}                
		}

		/// <summary>
		/// Re-enumerates before the lookup so the name is resolved against the current device list.
		/// The resolved ID, which may be -1 or 0, is sent without the login check the ID setters
		/// use, so Phone must already exist.
		/// </summary>
		public void SetWebcam(string newVideoSelected)
		{
			vid_selected = newVideoSelected;
			EnumVideoDevices();
			appC.Phone.SetWebcamID(GetWebcamID());
		}

		public List<IntStrData> EnumAudioMicDevices()
		{
			return audioMicList = IntStrProcessor.Decode(appC.Phone.EnumAudioInDevices());
		}

		/// <summary>
		/// Unlike GetWebcamID, an empty but non-null list gives 0 rather than -1; here -1 only
		/// means no enumeration has run yet.
		/// </summary>
		public int GetAudioInID()
		{
			if (audioMicList == null)
			{
				return -1;
			}
			else
			{
				for (int i = 0; i < audioMicList.Count; i++)
				{
					if (mic_selected == audioMicList[i].Name)
					{
						return audioMicList[i].ID;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Same name-to-ID flow as SetWebcam, applied to the microphone.
		/// </summary>
		public void SetAudioIn(string newMicSelected)
		{
			mic_selected = newMicSelected;
			EnumAudioMicDevices();
			appC.Phone.SetAudioInID(GetAudioInID());
		}
		
		/// <summary>
		/// The search needs audioMicList filled by EnumAudioMicDevices. An unknown ID leaves
		/// mic_selected unchanged but is still forwarded when logged in.
		/// </summary>
		public void SetAudioInID(int newAudioInID)
		{
            if (newAudioInID == -1)
            {
                mic_selected = "-1";
            }
            else
            {
                for (int i = 0; i < audioMicList.Count; i++)
                {
                    if (audioMicList[i].ID == newAudioInID)
                    {
                        mic_selected = audioMicList[i].Name;
                        break;
                    }
                }
            }
			if (appC.Phone != null && appC.IsLoggedIn)
            {
                appC.Phone.SetAudioInID(newAudioInID);
            }
		}

		public List<IntStrData> EnumAudioOutDevices()
		{
			return audioOutList = IntStrProcessor.Decode(appC.Phone.EnumAudioOutDevices());
		}

		public int GetAudioOutID()
		{
			if (audioOutList == null)
			{				
				return -1;
			}
			else
			{
				for (int i = 0; i < audioOutList.Count; i++)
				{
					if (aud_selected == audioOutList[i].Name)
					{
						return audioOutList[i].ID;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Output-device counterpart of SetAudioIn.
		/// </summary>
		public void SetAudioOut(string newAudSelected)
		{
			aud_selected = newAudSelected;
			EnumAudioOutDevices();
			appC.Phone.SetAudioOutID(GetAudioOutID());
		}
		
		/// <summary>
		/// Needs audioOutList filled by EnumAudioOutDevices; an unknown ID leaves aud_selected
		/// unchanged.
		/// </summary>
		public void SetAudioOutID(int newAudioOutID)
		{			
            if (newAudioOutID == -1)
            {
                aud_selected = "-1";
            }
            else
            {
                for (int i = 0; i < audioOutList.Count; i++)
                {
                    if (audioOutList[i].ID == newAudioOutID)
                    {
                        aud_selected = audioOutList[i].Name;
                        break;
                    }
                }
            }
			if (appC.Phone != null && appC.IsLoggedIn)
			{
				appC.Phone.SetAudioOutID(newAudioOutID);
			}
		}
		
		public void SetVideoQuality(string newVideoQuality)
		{
			vid_quality = newVideoQuality;
			if (appC.Phone != null && appC.IsLoggedIn)
				appC.Phone.setVidQuality(newVideoQuality);
		}

		public void SetVideoFPS(int newVideoFPS)
		{
			vid_fps = newVideoFPS;
			if (appC.Phone != null && appC.IsLoggedIn)
				appC.Phone.setVidFPS(newVideoFPS);
		}
		
		public void SetVideoBandwidth(string newVideoBandwidth)
		{
			vid_bandwidth = newVideoBandwidth;
			if (appC.Phone != null && appC.IsLoggedIn) {
				// The stored form is a number, a space and a unit. Only the number before the
				// first space is parsed and scaled by 1000, so "512 Kbps" sends 512000. A value
				// with no space makes Substring throw, and an unparsable number sends nothing.
				newVideoBandwidth = newVideoBandwidth.Substring(0, newVideoBandwidth.IndexOf(' '));
				int intBandwidth;
				if (Int32.TryParse(newVideoBandwidth, out intBandwidth))
					appC.Phone.setVidBandwidth(intBandwidth * 1000);
			}
		}

		/// <summary>
		/// Writes the indicator to the database at once rather than waiting for SaveAppData.
		/// </summary>
		public void SetHistoryMissedCall(bool missed)
		{
			historyMissedCall = missed;
			SaveMissedCallHistoryIndicator();
		}

		public bool GetHistoryMissedCall()
		{
			return historyMissedCall;
		}

		public void SetLastCallAddress(string address)
		{
			lastCallAddress = address;
			SaveLastCallAddress();
		}

		public string GetLastCallAddress()
		{
			return lastCallAddress;
		}

		public Enums.ChatRealTimeModeE ChatRtMode {
			get {
				return chatRtMode;
			}
			set {
				// When logged in, the mode goes to the engine and the two T140 codecs get
				// priorities 126 and 127, or 0 when disabled. The field is set either way, so
				// ApplyAppData can push it later.
				if (appC.Phone != null && appC.IsLoggedIn)
				{
					appC.Phone.SetRtChatMode(value);
					appC.Phone.SetAudioCodecPriority(T140CodecName, (value != Enums.ChatRealTimeModeE.rtcDisabled) ? 126 : 0);
					appC.Phone.SetAudioCodecPriority(T140RedCodecName, (value != Enums.ChatRealTimeModeE.rtcDisabled) ? 127 : 0);
				}
				chatRtMode = value;
			}
		}

		public void ChangeRedCodecPriority(bool enable)
		{
			// The red codec gets 127 only when enabled and real-time chat is not disabled; every
			// other case gives 0.
			appC.Phone.SetAudioCodecPriority(T140RedCodecName, enable ? ((chatRtMode != Enums.ChatRealTimeModeE.rtcDisabled) ? 127 : 0) : 0);
		}

		public void ChangeH263PCodecPriority(bool enable)
		{
			// Priority 125 when enabled, 0 otherwise.
			appC.Phone.SetVidCodecPriority("H263-1998", enable ? 125 : 0);
		}

		public bool AreStatisticsEnabled {
			get {
				return areStatisticsEnabled;
			}
		}

		public string UserStatusLine {
			get {
				return userStatusLine;
			}
			set {
				// Values longer than 100 characters keep their first 100; null or empty becomes
				// "".
				if (!String.IsNullOrEmpty(value))
				{
					if (value.Length > 100)
					{
						userStatusLine = value.Substring(0, 100);
					}
					else
					{
						userStatusLine = value;
					}
				}
				else {
					userStatusLine = "";
				}
			}
		}

		public DateTime UserStatusLineTime {
			get {
				return userStatusLineTime;
			}
			set {
				userStatusLineTime = value;
			}
		}

		public DateTime UserALC {
			get {
				return userALC;
			}
			set {
				userALC = value;
			}
		}

		public string UserCustomData {
			get {
				return userCustomData;
			}
			set {
				userCustomData = value;
			}
		}
		
		/// <summary>
		/// Resets the core fields to built-in values; ReadAppData later keeps them wherever a
		/// stored field is empty. VelvaDex starts with SIP real-time chat, other modes with it
		/// disabled. The year-1 dates are the same marker ReadAppData uses when no time is stored.
		/// </summary>
		public void MakeDefault(bool isVelvaDex) {
			rememberPassword = false;
			autoLogin = "";
			vol_level = 0.5f;
			mic_level = 0.5f;
			vid_codecs_list = "";
			aud_codecs_list = "";
			vid_selected = "";
			mic_selected = "";
			aud_selected = "";
			if (isVelvaDex)
			{
				chatRtMode = Enums.ChatRealTimeModeE.rtcSIP;
			}
			else 
			{
				chatRtMode = Enums.ChatRealTimeModeE.rtcDisabled;
			}
			userStatusLine = "Happy me.";
			userStatusLineTime = new DateTime(1, 1, 1);
			userALC = new DateTime(1, 1, 1);
			userCustomData = "";
		}

		public void SaveAppData()
		{
			// The lock and transaction group every write into one unit. The helper methods called
			// inside also run while the lock is held, between BeginTransaction and Commit.
			lock (appC.appDataDB)
			{
				appC.appDataDB.BeginTransaction();
				appC.appDataDB.UpdateAppDataField("AudioCodecsList", aud_codecs_list);				
				appC.appDataDB.UpdateAppDataField("AudioDeviceSelected", aud_selected);
				appC.appDataDB.UpdateAppDataField("MicrophoneLevel", mic_level.ToString());
				appC.appDataDB.UpdateAppDataField("MicrophoneSelected", mic_selected);
				appC.appDataDB.UpdateAppDataField("VideoCodecsList", vid_codecs_list);				
				appC.appDataDB.UpdateAppDataField("VideoQuality", vid_quality);
				appC.appDataDB.UpdateAppDataField("VideoFPS", vid_fps.ToString());
				appC.appDataDB.UpdateAppDataField("VideoBandwidth", vid_bandwidth);
				appC.appDataDB.UpdateAppDataField("VideoDeviceSelected", vid_selected);
				appC.appDataDB.UpdateAppDataField("VolumeLevel", vol_level.ToString());
				appC.appDataDB.UpdateAppDataField("ChatRtMode", chatRtMode.ToString());
				SaveMissedCallHistoryIndicator();
				SaveLastCallAddress();
				SaveUserStatusLine();
				SaveUserALC();
				appC.appDataDB.UpdateAppDataField("UserCustomData", userCustomData);
				appC.appDataDB.Commit();
			}
		}

		public void SaveMissedCallHistoryIndicator()
		{
			appC.appDataDB.UpdateAppDataField("HistoryMissedCall", historyMissedCall.ToString());
		}

		public void SaveLastCallAddress()
		{
			appC.appDataDB.UpdateAppDataField("LastCallAddress", lastCallAddress);
		}

		/// <summary>
		/// Pushes every stored setting into the engine, so Phone must be set. Levels go straight to
		/// the engine without the login check, and codec lists are applied then re-read. Devices
		/// are resolved by name through fresh enumerations. Assigning ChatRtMode to itself runs its
		/// setter, which sets the mode and the T140 priorities. The video settings go through
		/// setters that need a login.
		/// </summary>
		public void ApplyAppData() {
			appC.Phone.SetMicLevel(mic_level);
			appC.Phone.SetVolLevel(vol_level);			
			SetAudioCodecsPriority(aud_codecs_list);
			SetVidCodecsPriority(vid_codecs_list);
			SetWebcam(vid_selected);
			SetAudioIn(mic_selected);
			SetAudioOut(aud_selected);
			ChatRtMode = chatRtMode;
			SetVideoQuality(vid_quality);
			SetVideoFPS(vid_fps);
			SetVideoBandwidth(vid_bandwidth);
		}

		/// <summary>
		/// Lays stored fields over the current values. For most fields an empty string keeps
		/// whatever MakeDefault or an earlier read set, while codec lists, video quality, FPS and
		/// bandwidth fall back to built-in defaults.
		/// </summary>
		public void ReadAppData()
		{
			String param = appC.appDataDB.getAppDataField("AudioCodecsList");
			// An empty field means no value was stored, so the built-in defaults are used; the
			// VelvaDex and non-VelvaDex default lists differ only in G722's priority.
			if (param != "") {			
				aud_codecs_list = param;
			}
			else {
				if (appC.IsTMeeting)
				{
					aud_codecs_list = "118:GSM;119:PCMU;120:PCMA;122:G722;121:AMR;117:G729;121:G723;121:opus;122:SILK/8000/1;123:SILK/12000/1;124:SILK/16000/1;125:SILK/24000/1";
				}
				else 
				{
					aud_codecs_list = "118:GSM;119:PCMU;120:PCMA;126:G722;121:AMR;117:G729;121:G723;121:opus;122:SILK/8000/1;123:SILK/12000/1;124:SILK/16000/1;125:SILK/24000/1";
				}
			}
			param = appC.appDataDB.getAppDataField("AudioDeviceSelected");
			if (param != "") {			
				aud_selected = param;
			}
			param = appC.appDataDB.getAppDataField("MicrophoneLevel");
			if (param != "") {
				mic_level = (float)System.Convert.ToDouble(param);
			}
			param = appC.appDataDB.getAppDataField("MicrophoneSelected");
			if (param != "") {			
				mic_selected = param;
			}
			param = appC.appDataDB.getAppDataField("VideoCodecsList");
			if (param != "") {
				vid_codecs_list = param;
			} else {
				vid_codecs_list = "126:H264;125:H263-1998;124:VP8;123:H263";
			}
			vid_quality = "CIF";
			param = appC.appDataDB.getAppDataField("VideoQuality");
			if (param != "") {
				vid_quality = param;
			}
			param = appC.appDataDB.getAppDataField("VideoFPS");
			vid_fps = 15;
			// Empty and "0" keep 15. A non-numeric value ends as 0, because TryParse writes 0 to
			// its out argument on failure.
			if (param != "" && param != "0") {
				int.TryParse(param, out vid_fps);
			}
			vid_bandwidth = "512 Kbps";
			param = appC.appDataDB.getAppDataField("VideoBandwidth");
			int intBandwidth;
			String strBandwidth;
			// Only a parsable number before the first space is accepted, and values above 2048 are
			// capped: "4096 Kbps" becomes "2048 Kbps". A bad number leaves "512 Kbps", and a
			// non-empty value with no space makes Substring throw.
			if (!String.IsNullOrEmpty(param)) {
				strBandwidth = param.Substring(0, param.IndexOf(' '));
				if (Int32.TryParse(strBandwidth, out intBandwidth)) {
					if (intBandwidth > 2048) {
						vid_bandwidth = "2048 Kbps";
					}
					else {
						vid_bandwidth = param;
					}
				}
			}
			param = appC.appDataDB.getAppDataField("HistoryMissedCall");
			// Empty, "0" or "false" in any letter case means false; any other text means true.
			if (param == "" || param == "0" || param.ToUpper() == "FALSE") {
				historyMissedCall = false;
			}
			else {
				historyMissedCall = true;
			}
			// Same rule as above, with the flag read from the SingleInstanceEnabled field.
			param = appC.appDataDB.getAppDataField("SingleInstanceEnabled");
			if(param == "" || param == "0" || param.ToUpper() == "FALSE") {
				areStatisticsEnabled = false;
			} else {
				areStatisticsEnabled = true;
			}
			lastCallAddress = appC.appDataDB.getAppDataField("LastCallAddress");

			param = appC.appDataDB.getAppDataField("VideoDeviceSelected");
			if (param != "") {
				vid_selected = param;
			}
			param = appC.appDataDB.getAppDataField("VolumeLevel");
			if (param != "") {
				vol_level = (float)System.Convert.ToDouble(param);
			}
			param = appC.appDataDB.getAppDataField("UserStatusLine");
			if (!String.IsNullOrEmpty(param)) {
				if (param.Length > 100)
				{
					userStatusLine = param.Substring(0, 100);
				}
				else {
					userStatusLine = param;
				}

			} 
			else {
				userStatusLine = "";
			}
			// A stored time is decoded. Without one, a non-empty status line is stamped with the
			// current time and an empty one gets the year-1 marker.
			String timeParam = appC.appDataDB.getAppDataField("UserStatusLineTime");
			if (!String.IsNullOrEmpty(timeParam))
			{
				userStatusLineTime = SQLite3Base.decodeToDateTime(appC.appDataDB.getAppDataField("UserStatusLineTime"));
			}
			else {
				if (String.IsNullOrEmpty(userStatusLine))
				{
					userStatusLineTime = new DateTime(1, 1, 1);
				}
				else {
					userStatusLineTime = DateTime.Now;
				}
			}
			String ALCParam = appC.appDataDB.getAppDataField("UserALC");
			if (!String.IsNullOrEmpty(ALCParam))
			{
				userALC = SQLite3Base.decodeToDateTime(ALCParam);				
			} else {
				userALC = new DateTime(1, 1, 1);
			}
			// An unknown name makes Enum.Parse throw; the exception is swallowed and chatRtMode
			// keeps its prior value.
			try
			{
				param = appC.appDataDB.getAppDataField("ChatRtMode");
				if (param != "")
				{
					chatRtMode = (Enums.ChatRealTimeModeE)Enum.Parse(typeof(Enums.ChatRealTimeModeE), param);
				}
			}
			catch (Exception)
			{
			}
			param = appC.appDataDB.getAppDataField("UserCustomData");
			if (param != "") {
				userCustomData = param;
			}
		}

		/// <summary>
		/// Goes through AppCenter's own UpdateAppDataField rather than appDataDB directly;
		/// ReadAppDataLogin reads the value back the same way.
		/// </summary>
		public void SaveAppDataLogin()
		{
			((AppCenter)appC).UpdateAppDataField("AutoLogin", autoLogin);
		}

		/// <summary>
		/// The time is written in SQLite3Base's sortable form, which ReadAppData turns back with
		/// decodeToDateTime.
		/// </summary>
		public void SaveUserStatusLine()
		{
			appC.appDataDB.UpdateAppDataField("UserStatusLine", userStatusLine);
			appC.appDataDB.UpdateAppDataField("UserStatusLineTime", SQLite3Base.convertDateTimeToSort(userStatusLineTime));
		}

		public void SaveUserALC()
		{
			appC.appDataDB.UpdateAppDataField("UserALC", SQLite3Base.convertDateTimeToSort(userALC));
		}

		public void SaveDateSyncedTo(DateTime date)
		{
			// Compares with the stored string first, so the database is written only when the
			// sortable date changes.
			String converted = SQLite3Base.convertDateTimeToSort(date);
			String param = appC.appDataDB.getAppDataField("DateSyncedTo");
			if (!param.Equals(converted)) {
				appC.appDataDB.UpdateAppDataField("DateSyncedTo", converted);
			}
		}

		public void SaveDateSyncedFrom(DateTime date)
		{
			String converted = SQLite3Base.convertDateTimeToSort(date);
			String param = appC.appDataDB.getAppDataField("DateSyncedFrom");
			if (!param.Equals(converted)) {
				appC.appDataDB.UpdateAppDataField("DateSyncedFrom", converted);
			}
		}

		public void ReadAppDataLogin()
		{
			autoLogin = appC.getAppDataField("AutoLogin");
		}

		/// <summary>
		/// Forwards to the engine; Phone must be set.
		/// </summary>
		public bool IsAviAnswerActive(){
			return appC.Phone.IsAviAnswerActive();
		}
		#endregion
	}
}
