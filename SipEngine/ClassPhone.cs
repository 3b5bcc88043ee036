/*
 * Handles the SIP engine's side of setup, server commands and media for the app. InitCodecs fills
 * codecDefs with the video formats, and the address helpers build SIP URIs from accConfig. Text
 * messages flow through ThreadMessageProcess: those holding SIPLINK_COMMAND go to
 * on_siplink_command, whose XML-like payloads are cut apart by extractXmlTag and
 * parseOfflineMessages and passed on through the public delegates or mesQueue. Native callbacks
 * hand slow work to new threads or queues guarded by lock on the queue object. The static folder
 * setters must run before InitLogEngine, and ThreadSendMessageInitialize must run before sendSMS,
 * which locks messSendQueue and throws ArgumentNullException while it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
namespace SipEngine {
		public partial class ClassPhone : System.IDisposable {
			
			private void AlertDeviceOpen () {}
			private void AlertDeviceClose () {}
			private void AlertDeviceStartBlinking () {}
			private void AlertDeviceStopBlinking () {}
			public void TestAlertDevice () {}
			public void AlertDeviceOnRing () {}
			public void AlertDeviceOnRingStop () {}
			public void ChangeSelectedAlertDevice (string description) {}
			public void AlertRingLoop () {}
			
			/// <summary>
			/// Builds a new codec table of four codecs (H263, H263-1998, H264, VP8), each with one
			/// entry per resolution; every entry gets a start bitrate and a maximum of twice that,
			/// e.g. QCIF 176000 and 352000. Each call replaces the earlier codecDefs, so changes
			/// made to the old table are lost.
			/// </summary>
			public void InitCodecs(){
    			CodecOneFormat oneFormat;
    			CodecFormats codecFormat;
    
    			int codecH263_1998_qcifBitrate, codecH263_1998_qvgaBitrate, codecH263_1998_cifBitrate, codecH263_1998_vgaBitrate, codecH263_1998_hdBitrate;
    			int codecH263_qcifBitrate, codecH263_cifBitrate ;
    			string vp8ProfileQCIF, vp8ProfileQVGA, vp8ProfileCIF, vp8ProfileVGA, vp8ProfileHD;
    			// All five resolutions use 15 fps; the VP8 entries also send these values as
    			// max-fr.
    			int fpsQCIF = 15		; // 15 FPS
    			int fpsQVGA = 15	;
    			int fpsCIF = 15		;
    			int fpsVGA = 15		;
    			int fpsHD = 15		;
    			// Sent as packetization-mode for every H264 entry.
    			int packetizationMode = 1;
    			// Sent unchanged as max-fs for every VP8 resolution.
    			int maxFs = 3600	;
    
    			codecDefs = new CodecDefs();
    
    			// bitrate
    			codecH263_qcifBitrate = 176000  ;    
    			// The H263 and H263-1998 QCIF rates are equal, and the single CIF rate of 352000
    			// also serves the H263-1998, H264 and VP8 CIF entries.
    			codecH263_1998_qcifBitrate = 176000  ;    
    			codecH263_cifBitrate = 352000   ;   
    
    			codecH263_1998_qvgaBitrate = 320000   ;   
    			codecH263_1998_vgaBitrate = 640000   ;   
    			codecH263_1998_hdBitrate = 1280000  ;    
    
    			// profile
    			vp8ProfileQCIF	= "42000b";
    			// Sent as profile-level-id, one per H264 resolution, in the order QCIF, QVGA, CIF,
    			// VGA, HD.
    			vp8ProfileQVGA	= "42000d";
    			vp8ProfileCIF	= "420014";
    			vp8ProfileVGA	= "42001e";
    			vp8ProfileHD	= "42001f";
    
    			//***** H263
    			codecFormat = new CodecFormats(EnumVideoCod.vcH263, "H263 codec", "H263/34");
    			// Plain H263 offers only QCIF and CIF; the CIF entry also lists QCIF, so a peer
    			// that only takes the smaller size can still match.
    			codecFormat.AddName("H263/34");
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrQCIF,	"QCIF", 176,  144,  codecH263_qcifBitrate, codecH263_qcifBitrate * 2, fpsQCIF);
    			oneFormat.AddPar("QCIF", "1");
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrCIF, "CIF", 352,  288,  codecH263_cifBitrate,  codecH263_cifBitrate * 2, fpsCIF);
    			oneFormat.AddPar("QCIF", "1");
    			oneFormat.AddPar("CIF", "1");
    			codecFormat.updateFormat(oneFormat);
    			codecDefs.updateCodec(codecFormat);
    
    			//***** H263P
    			codecFormat = new CodecFormats(EnumVideoCod.vcH263P, "H263-1998 codec", "H263-1998");
    			// Each larger H263-1998 entry repeats the size parameters of every smaller one,
    			// ending with QCIF.
    			codecFormat.AddName("H263P");
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrQCIF,	"QCIF", 176,  144,  codecH263_1998_qcifBitrate, codecH263_1998_qcifBitrate * 2, fpsQCIF);
    			// MaxBR is MaxBtr over 100 with integer division; if MaxBtr holds the maximum
    			// passed above, QCIF gives 352000 / 100 = 3520.
    			oneFormat.AddPar("MaxBR", Convert.ToString(oneFormat.MaxBtr/100));
    			oneFormat.AddPar("QCIF", "1");
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrQVGA,	"QVGA", 320,  240,  codecH263_1998_qvgaBitrate, codecH263_1998_qvgaBitrate * 2, fpsQVGA);
    			oneFormat.AddPar("MaxBR", Convert.ToString(oneFormat.MaxBtr/100));
    			oneFormat.AddPar("CUSTOM", "320,240,1");
    			oneFormat.AddPar("QCIF", "1");
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrCIF, "CIF", 352,  288,  codecH263_cifBitrate,  codecH263_cifBitrate * 2, fpsCIF);
    			oneFormat.AddPar("MaxBR", Convert.ToString(oneFormat.MaxBtr/100));
    			oneFormat.AddPar("CIF", "1");
    			oneFormat.AddPar("CUSTOM", "320,240,1");
    			oneFormat.AddPar("QCIF", "1");
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrVGA, "VGA", 640,  480,  codecH263_1998_vgaBitrate,  codecH263_1998_vgaBitrate * 2, fpsVGA);
    			oneFormat.AddPar("MaxBR", Convert.ToString(oneFormat.MaxBtr/100));
    			oneFormat.AddPar("CUSTOM", "640,480,2");
    			oneFormat.AddPar("CIF", "1");
    			oneFormat.AddPar("CUSTOM", "320,240,1");
    			oneFormat.AddPar("QCIF", "1");
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrHD, "HD", 1280, 720,  codecH263_1998_hdBitrate,  codecH263_1998_hdBitrate * 2, fpsHD);
    			oneFormat.AddPar("MaxBR", Convert.ToString(oneFormat.MaxBtr/100));
    			oneFormat.AddPar("CUSTOM", "1280,720,2");
    			oneFormat.AddPar("CUSTOM", "640,480,2");
    			oneFormat.AddPar("CIF", "1");
    			oneFormat.AddPar("CUSTOM", "320,240,1");
    	
    			oneFormat.AddPar("QCIF", "1");
    			codecFormat.updateFormat(oneFormat);
    			codecDefs.updateCodec(codecFormat);
    
    			//***** H264
    			codecFormat = new CodecFormats(EnumVideoCod.vcH264, "H264 codec", "H264");
    			// H264 takes its bitrates from the H263 variables: 176000 for QCIF up to 1280000
    			// for HD.
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrQCIF,	"QCIF", 176,  144,  codecH263_qcifBitrate, 	  codecH263_qcifBitrate * 2, fpsQCIF);
    			oneFormat.AddPar("profile-level-id",  Convert.ToString(vp8ProfileQCIF));
    			oneFormat.AddPar("packetization-mode",  Convert.ToString(packetizationMode));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrQVGA,	"QVGA", 320,  240,  codecH263_1998_qvgaBitrate, codecH263_1998_qvgaBitrate * 2, fpsQVGA);
    			oneFormat.AddPar("profile-level-id",  Convert.ToString(vp8ProfileQVGA));
    			oneFormat.AddPar("packetization-mode",  Convert.ToString(packetizationMode));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrCIF, "CIF", 352,  288,  codecH263_cifBitrate,  codecH263_cifBitrate * 2, fpsCIF);
    			oneFormat.AddPar("profile-level-id",  Convert.ToString(vp8ProfileCIF));
    			oneFormat.AddPar("packetization-mode",  Convert.ToString(packetizationMode));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrVGA, "VGA", 640,  480,  codecH263_1998_vgaBitrate,  codecH263_1998_vgaBitrate * 2, fpsVGA);
    			oneFormat.AddPar("profile-level-id",  Convert.ToString(vp8ProfileVGA));
    			oneFormat.AddPar("packetization-mode",  Convert.ToString(packetizationMode));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrHD, "HD", 1280, 720,  codecH263_1998_hdBitrate,  codecH263_1998_hdBitrate * 2, fpsHD);
    			oneFormat.AddPar("profile-level-id",  Convert.ToString(vp8ProfileHD));
    			oneFormat.AddPar("packetization-mode",  Convert.ToString(packetizationMode));
    			codecFormat.updateFormat(oneFormat);
    			codecDefs.updateCodec(codecFormat);
    
    			//***** VP8
    			codecFormat = new CodecFormats(EnumVideoCod.vcVP8,	"VP8 codec", "VP8");
    			// VP8 uses the same bitrate ladder as H264, differing only in its parameters.
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrQCIF,	"QCIF", 176,  144,  codecH263_qcifBitrate, 	  codecH263_qcifBitrate * 2, fpsQCIF);
    			oneFormat.AddPar("max-fr",  Convert.ToString(fpsQCIF));
    			oneFormat.AddPar("max-fs",  Convert.ToString(maxFs));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrQVGA,	"QVGA", 320,  240,  codecH263_1998_qvgaBitrate, codecH263_1998_qvgaBitrate * 2, fpsQVGA);
    			oneFormat.AddPar("max-fr",  Convert.ToString(fpsQVGA));
    			oneFormat.AddPar("max-fs",  Convert.ToString(maxFs));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrCIF, "CIF", 352,  288,  codecH263_cifBitrate,  codecH263_cifBitrate * 2, fpsCIF);
    			oneFormat.AddPar("max-fr",  Convert.ToString(fpsCIF));
    			oneFormat.AddPar("max-fs",  Convert.ToString(maxFs));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrVGA, "VGA", 640,  480,  codecH263_1998_vgaBitrate,  codecH263_1998_vgaBitrate * 2, fpsVGA);
    			oneFormat.AddPar("max-fr",  Convert.ToString(fpsVGA));
    			oneFormat.AddPar("max-fs",  Convert.ToString(maxFs));
    			codecFormat.updateFormat(oneFormat);
    			oneFormat = new CodecOneFormat(EnumVideoRes.vrHD, "HD", 1280, 720,  codecH263_1998_hdBitrate,  codecH263_1998_hdBitrate * 2, fpsHD);
    			oneFormat.AddPar("max-fr",  Convert.ToString(fpsHD));
    			oneFormat.AddPar("max-fs",  Convert.ToString(maxFs));
    			codecFormat.updateFormat(oneFormat);
    			codecDefs.updateCodec(codecFormat);
    
			}
			
			#region Singleton implementation
			/// <summary>
			/// instance() returns this field as it stands and never creates an object, so callers
			/// get null until it is assigned.
			/// </summary>
			private static ClassPhone theInstance;
			private PjsuaAccConfig[] accConfig;
			private PjsuaSoundConfig soundConfig;
			private bool vidEnabled_ = false;
			private bool pjsuaCreated = false;
			private IntPtr prevWndHandler = IntPtr.Zero;
			/// <summary>
			/// Static, so every ClassPhone shares one video-busy lock and flag.
			/// </summary>
			private static Mutex isVideoBusyMutex = new Mutex();
			private static bool isVideoBusy = false;
			
			public IntPtr getPrevWndHandler(){ return prevWndHandler;}
			
			public int getMaxCalls(){
				// A fixed limit of 20, whatever the configuration.
				int maxCalls = 20;
			    return maxCalls;
			}
			public static ClassPhone instance() {
			    return theInstance;
			}
			public int InitTunnel(PjsuaAccConfig account) {
			    return 0;
			}
			public void DeinitTunnel(int acc_id) {
			    try
			    {
			    }
			    catch (Exception)
			    {
			    }
			}
			
			public int UnregisterThread()
			{
			    int aux_res = 0;
				
			    return aux_res;
			}
			
			/// <summary>
			/// Writes fixed int values at fixed byte offsets inside the native account config, so
			/// it depends on that struct's exact memory layout; cfg must point to a valid, writable
			/// config.
			/// </summary>
			public unsafe void EnableIce(pjsua_acc_config* cfg) {
				*(int*)((byte*)cfg + 1140) = 1;
				*(int*)((byte*)cfg + 1136) = 1;
				*(int*)((byte*)cfg + 1144) = 8;
				*(int*)((byte*)cfg + 1164) = 0;
				*(int*)((byte*)cfg + 1148) = 1;
			}
			/// <summary>
			/// Adds loose routing and the transport name for TCP and TLS only; "srv" with TLS
			/// becomes "srv;lr;transport=tls", while UDP and any other type leave the text
			/// unchanged.
			/// </summary>
			public string AddTransport(string newServer, PjsuaTransportType type)
			{
			    string ret;
			    switch (type)
			    {
			        case PjsuaTransportType.PJSUA_TRANSPORT_TCP:
			            ret = newServer + ";lr;transport=tcp";
			            break;
			        case PjsuaTransportType.PJSUA_TRANSPORT_TLS:
			            ret = newServer + ";lr;transport=tls";
			            break;
			        default:
			            ret = newServer;
			            break;
			    }
			    return ret;
			}
			public void AddStun(string stun)
			{
			    // stun_srv has no initializer, so the list must be created before the first call.
			    stun_srv.Add(stun);
			}
			
			public void RefreshAccount(
				int acc_id,
				bool state
			) {
				// -1 means no account, and the call then does nothing; otherwise one flag drives
				// both registration and online status, so true registers and shows online.
				if (acc_id!=-1)
			    {
			        InternalLog (5, "Refreshing account " + acc_id);
						NativeMethods.pjsua_acc_set_registration(acc_id, state==true ? (int)(pj_constants_.PJ_TRUE) : (int)(pj_constants_.PJ_FALSE));
						NativeMethods.pjsua_acc_set_online_status(acc_id, state==true ? (int)(pj_constants_.PJ_TRUE) : (int)(pj_constants_.PJ_FALSE));
			    }
			}
			public void SetAccountAsDefault(
				int acc_id
			) {
				// Ignores -1 like RefreshAccount.
				if (acc_id!=-1)
			    {
			         NativeMethods.pjsua_acc_set_default(acc_id);
			    }
			}
			
			public bool GenerateRingtone()
			{
			    // Reads soundConfig as it stands; nothing here refreshes it.
			    return soundConfig.generate_ringtone;
			}
			unsafe public int TransferCallReplaces(int call_id, int destination_call_id) {
			    InternalLog(6, "Transfer xfer call " + call_id + " with call " + destination_call_id);
			    // Returns the native status, where 0 is success.
			    return NativeMethods.pjsua_call_xfer_replaces(call_id, destination_call_id, 1, 0);
			}
			
			public string JoinWholeAddress(string newAddress, PjsuaTransportType type)
			{
			    // Adds the "sip:" scheme: "100@srv" over TCP gives "sip:100@srv;lr;transport=tcp".
			    return "sip:" + AddTransport(newAddress, type);
			}
			
			public string JoinWholeDestAddress(string newAddress, int destIndex, int acc_id)
			{
			    string ret = null;
			    PjsuaServerDef dest = null;
			    // A destIndex outside dest_srv, including -1, falls back to the account domain;
			    // acc_id itself is not checked and must index accConfig.
			    if (destIndex < 0 || destIndex >= accConfig[acc_id].dest_srv.Count)
			    {
			        ret = accConfig[acc_id].domain;
			    }
			    else
			    {
			        dest = accConfig[acc_id].dest_srv[destIndex];
			        ret = dest.server;
			        // The port is appended only when set: server "srv" and port "5080" give
			        // "srv:5080".
			        if (!String.IsNullOrEmpty(dest.port))
			        {
			            ret += ":" + dest.port;
			        }
			    }
			    // Full example: newAddress "100", server "srv:5080" and TCP give
			    // "<sip:100@srv:5080;lr;transport=tcp>".
			    ret = "<" + JoinWholeAddress(newAddress + "@" + ret, accConfig[acc_id].sip_transport) + ">";
			    return ret;
			}
			public bool IsVideoBusy()
			{
			    // Read without the mutex, so it may change right after it returns.
			    return isVideoBusy;
			}
			
			private static int logLevel;
			
			public void CloseWhenVideoReleased()
			{
			    // Defers shutdown: closeApplication runs at the next SetIsVideoBusyFlag(false).
			    closeWhenVideoReleased = true;
			}
			
			/// <summary>
			/// true blocks until the mutex is free and then holds it; false clears the flag and
			/// releases. A Mutex must be released by the thread that took it, so both calls belong
			/// on the same thread, or ReleaseMutex throws.
			/// </summary>
			public void SetIsVideoBusyFlag(bool isBusy)
			{
			    if (isBusy)
			    {
			        isVideoBusyMutex.WaitOne();
			        isVideoBusy = true;
			    }
			    else
			    {
			        isVideoBusy = false;
			        isVideoBusyMutex.ReleaseMutex();
			    }
			
			    // Runs after the release, so the close path does not wait on the video mutex.
			    if (closeWhenVideoReleased && !isBusy && closeApplication != null)
			    {
			        closeApplication();
			    }
			}
			
			private bool isLoggedIn = false;
			/// <summary>
			/// Set by ThreadMessageProcess to the id of the last command message; the ACCOUNT STATE
			/// branch copies it into updateRequestSent.
			/// </summary>
			public string message_call_id;
			public CodecDefs codecDefs;
			private bool closeWhenVideoReleased;
			public List<IntPtr> last_vid_list = new List<IntPtr>();
			/// <summary>
			/// Guards last_vid_list.
			/// </summary>
			public Mutex last_vid_list_mutex = new Mutex();
			public bool suspendRing = false;
			
			public static bool haveInstance = false;
			
			/// <summary>
			/// CurrentStatus, CurrentStatusTime and CurrentALC are what noteString sends.
			/// </summary>
			public string CurrentStatus;
			public DateTime CurrentStatusTime;
			public DateTime CurrentALC;
			public string recordNoCallFileName;
			public bool recordWithVideo;
			public bool isRecordingNoCall;
			public string updateRequestSent;
			public bool rlmi_presence_is_active;
			public bool rlmi_presence_keep_active;
			public Thread mesThread;
			/// <summary>
			/// mesQueue, messSendQueue and notifyQueue are each locked on themselves whenever an
			/// item is added.
			/// </summary>
			public Queue<thread_sms_message> mesQueue;
			public Thread messSendThread;
			public Queue<thread_sms_send_message> messSendQueue;
			public Thread notifyThread;
			public Queue<string> notifyQueue;
			
			/**
			 * This function is called to start the thread that records audio and video
			 * into a file without establishing a call (Device Diagnostics Video).
			**/
			public void RecordStartNoCall(string fileName, bool is_video)
			{
			    // A new thread for each call; the file name and video flag go through fields that
			    // RecordStartNoCallThread reads, so a second start overwrites the first one's
			    // settings.
			    Thread recordThread = null;
			    recordNoCallFileName = fileName;
			    recordWithVideo = is_video;
			    recordThread = new Thread(RecordStartNoCallThread);
			    recordThread.Name = "RecordStartNoCall thread";
			    recordThread.Start();
			}
			/**
			 * This function is called to stop the thread that records audio and video
			 * into a file without establishing a call (Device Diagnostics Video).
			**/
			public void RecordStopNoCall()
			{
			    // Only clears the flag; it does not wait for the recording thread to finish.
			    isRecordingNoCall = false;
			}
			
			public void sendUpdateSMS()
			{
					// Requests travel as text messages to the server; replies come back as
					// SIPLINK_COMMAND messages handled in on_siplink_command.
					sendMESSAGE("SIPLINK_COMMAND : Get SMS messages");
			}
			
			public void sendVoicemailUpdate()
			{
					sendMESSAGE("SIPLINK_COMMAND : Get VoiceMail messages");
			}
			
			public void sendVoicemailSetAsUnheard(string mess_id)
			{
				string sendstr = null;
				
				// message_type 1 marks the message unheard; mess_id is placed in the text with no
				// escaping.
				sendstr = "SIPLINK_COMMAND : Set VoiceMail message type : <id>" + mess_id + 
								"</id><message_type>1</message_type>";
				sendMESSAGE(sendstr);
				
			}
			public void sendVoicemailDelete(string mess_id)
			{
				string sendstr = null;
				
				// Same command form as sendVoicemailSetAsUnheard, with the id alone.
				sendstr = "SIPLINK_COMMAND : Delete VoiceMail message : <id>" + mess_id + 
								"</id>";
				sendMESSAGE(sendstr);
				
			}
			
			public void sendUpdateAccountBalance()
			{
					sendMESSAGE("SIPLINK_COMMAND : Get account");
			}
			
			public string noteString()
			{
				string statusText, statusTime, avatarTime;
				
				// Both times use yyyy-MM-dd HH:mm:ss, e.g. "2020-01-02 13:04:05"; the status text
				// goes in without escaping.
				avatarTime = CurrentALC.ToString("yyyy-MM-dd HH:mm:ss");
				statusText = CurrentStatus;
				statusTime = CurrentStatusTime.ToString("yyyy-MM-dd HH:mm:ss");
				
				return "<alc>" + avatarTime + "</alc>" + "<text>" + statusText + "</text>" + "<timestamp>" + statusTime + "</timestamp>";
			}
			
			/// <summary>
			/// Clears an int at a fixed offset of the native timer entry before refreshing
			/// presence, so it relies on that struct's layout.
			/// </summary>
			unsafe public void rlmi_pres_timer_callback(pj_timer_heap_t* timer_heap, pj_timer_entry* entry)
			{
			    *(int*)((byte*)entry + 4) = 0;
			    rlmi_pres_update_presence();
			}
			
			/// <summary>
			/// Passes acc_id to onRegStateDelegateCaller on a new thread each time, so the native
			/// callback returns at once and several updates may run together.
			/// </summary>
			public void on_reg_state(int acc_id) {
				Thread regStateThread = null;
			    regStateThread = new Thread(onRegStateDelegateCaller);
			    regStateThread.Name = "on_reg_state Thread";
			    regStateThread.Start(acc_id);
			}
			/// <summary>
			/// Finds the first open tag and the first close tag after searching the whole line:
			/// line "&lt;a&gt;x&lt;/a&gt;rest" with tag "a" gives inner "x" and suffix "rest". A
			/// second tag of the same name nested inside ends the match early. On false, neither
			/// ref argument is changed.
			/// </summary>
			private bool extractXmlTag(string line, string tag, ref string inner_line, ref string suffix, bool escape){
				string openTag = null, closeTag = null;
				int start, finish;
				
				if(String.IsNullOrEmpty(line)){
					return false;
				}

				
				openTag = "<" + tag + ">";
				closeTag = "</" + tag + ">";
				
				start = line.IndexOf(openTag);
				finish = line.IndexOf(closeTag);
				
				// Fails when the open tag is missing, the close tag is missing (IndexOf gives -1)
				// or the close tag comes first.
				if(start<0 || finish<=start || finish>=line.Length){
					return false;
				}
				
				inner_line = line.Substring(start+openTag.Length, finish-start-openTag.Length);
				
				// Entities are decoded only when escape is set and the text is longer than three
				// characters.
				if(escape && inner_line.Length>3){
					inner_line = inner_line.Replace("&quot;", "\"");
					inner_line = inner_line.Replace("&amp;", "&");
					inner_line = inner_line.Replace("&apos;", "'");
					inner_line = inner_line.Replace("&lt;", "<");
					inner_line = inner_line.Replace("&gt;", ">");
				}
				
				// An empty suffix ends the caller's loop at its next test.
				if(finish+closeTag.Length<line.Length){
					suffix = line.Substring(finish+closeTag.Length);
				}else{
					suffix = "";
				}
				
				return true;
				
			}
			unsafe public void on_call_rx_offer(int call_id, pjmedia_sdp_session* offer, void* reserved, pjsip_status_code* code, pjsua_call_setting* opt) {
			         // Only logs; the offer and code are left as the library set them.
			         InternalLog(5, "on_call_rx_offer");
			}

			private List<string> stun_srv;

			unsafe public int on_playfile_done(pjmedia_port* port, void* usr_data)
			{
			    wavPlayerEof_Data *playerData;
			    playerData = (wavPlayerEof_Data*)(usr_data);
			    // Players with ids from wav_count up to but not including wav_count +
			    // wav_in_loop_count loop: with 5 and 2, ids 5 and 6 are rewound and stay
			    // connected. Through the uint cast a negative id counts as huge and goes to the
			    // other branch.
			    if (((uint)(*playerData).player_id >= soundConfig.wav_count) && ((uint)(*playerData).player_id < (soundConfig.wav_count + soundConfig.wav_in_loop_count)))
			    {
						NativeMethods.pjsua_player_set_pos((*playerData).player_id, 0);
			        return 0;
			    }
			    else
			    {
						// Other players are cut off from slot 0 and rewound, ready to play again.
						NativeMethods.pjsua_conf_disconnect((*playerData).conference_id, 0);
						NativeMethods.pjsua_player_set_pos((*playerData).player_id, 0);
			        return 0;
			    }
			}
			
			private static string logFileName;
			
			private static string AppFolder;
			private static string DataFolder;
			
			private static string MainDataFolder;
			private static string LogDataFolder;
			
			unsafe public void call_on_dtmf_callback(int call_id, int dtmf) {
			    int ci;
			    string dtmfTemp = dtmf.ToString();
			    ci = call_id;
			    // The digit is logged as its int value and handed on unchanged.
			    InternalLog(3, "Incoming DTMF on call (" + ci + "): " + dtmfTemp);
			    if (onDTMFCallbackDelegate != null)
			    {
			        onDTMFCallbackDelegate(call_id, dtmf);
			    }
			}
			
			unsafe public void on_incoming_subscribe(int acc_id, pjsua_srv_pres* srv_pres, int buddy_id, pj_str_t* from, pjsip_rx_data* rdata, pjsip_status_code* code, pj_str_t* reason, pjsua_msg_data* msg_data) {
			}
			
			/// <summary>
			/// command_line is the text after the first colon of the message. Markers are compared
			/// in upper case and tested in order, so only the first that matches is handled.
			/// </summary>
			public void on_siplink_command(thread_sms_message mes, string command_line)
			{
			    voicemail_message vmes = null;
			    thread_sms_message smes;
			    string tag = null;
					sms_message msg;
					string[] formatStrings;
					int i;
					List<sms_message> listSMSMessages;
					
			    string from_uri;
          String p="";
          System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
					
			    if (command_line.ToUpper().IndexOf("VOICEMAIL MESSAGES") >= 0)
			    {
			        // Drops up to the next colon; the payload must start with '<' at index 3 or
			        // later, or nothing is done.
			        command_line = command_line.Substring(command_line.IndexOf(":") + 1).Trim();
			        int pos2 = command_line.IndexOf("<", 3);
			        if (pos2 < 0)
			        {
			            return;
			        }
			        command_line = command_line.Substring(pos2);
			        tag = "";
			        String body = command_line;
			
			        // iterate XML
			        while (extractXmlTag(body, "voicemail_message", ref tag, ref body, false) == true)
			        {
			            vmes = new voicemail_message();
			            p = "";
			            // All six fields must be present; a message missing any is skipped without
			            // notice.
			            if (extractXmlTag(tag, "id", ref vmes.id, ref p, true) &&
			            extractXmlTag(tag, "caller_ani", ref vmes.caller_ani, ref p, true) &&
			            extractXmlTag(tag, "display_name", ref vmes.display_name, ref p, true) &&
			            extractXmlTag(tag, "message_type", ref vmes.message_type, ref p, true) &&
			            extractXmlTag(tag, "message_start", ref vmes.message_start, ref p, true) &&
			            extractXmlTag(tag, "duration", ref vmes.duration, ref p, true))
			            {
			                DateTime messageDate = new DateTime();
			                System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.None;
			                invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
			                // Two-digit, US-style and ISO forms are accepted; anything else keeps
			                // its raw text.
			                formatStrings = new string[] { "yy-MM-dd HH:mm:ss", "MM/dd/yyyy hh:mm:ss tt", "yyyy-MM-dd HH:mm:ss" };
			                if (System.DateTime.TryParseExact(vmes.message_start, formatStrings, invariantCulture, styles, out messageDate))
			                {
			                    // TryParseExact with DateTimeStyles.None gives an unspecified
			                    // kind, which ToLocalTime treats as UTC; the result is rewritten
			                    // in the current culture.
			                    messageDate = messageDate.ToLocalTime();
			                    vmes.message_start = messageDate.ToString();
			                }
			                else
			                {
			                    Console.WriteLine("Parser didn't recognize this type of data format");
			                }
			
			                // Without a caller, only the id and type are reported and the other
			                // fields are sent empty.
			                if (!string.IsNullOrEmpty(vmes.caller_ani))
			                {
			                    if (newVoicemail != null)
			                    {
			                        newVoicemail(vmes.id, vmes.caller_ani, vmes.display_name, vmes.message_type, vmes.message_start, vmes.duration);
			                    }
			                }
			                else
			                {
			                    if (newVoicemail != null)
			                    {
			                        newVoicemail(vmes.id, "", "", vmes.message_type, "", "");
			                    }
			                }
			            }
			        }
			    }
			    else if (command_line.ToUpper().IndexOf("SMS MESSAGES") >= 0)
			    {
						// Each SMS is queued as an ordinary incoming chat message, and only while
						// newChatMessage is set.
						listSMSMessages = parseOfflineMessages(command_line);
						
						for(i=0; i<listSMSMessages.Count; i++){
								
							msg = listSMSMessages[i];
							if (newChatMessage != null){

								// Substring(4) drops the first four characters of account 0's
								// reg_uri: display name "D", number "555" and reg_uri "sip:srv"
								// give "\"D\" <sip:555@srv>".
								from_uri = "\"" + msg.display_name +"\" <sip:"+msg.from_number+"@"+accConfig[0].reg_uri.Substring(4)+">";
								
								smes = new thread_sms_message();
								smes.contact = mes.contact;
								smes.id = mes.id;
								smes.from = from_uri;
								smes.body = msg.sms_text;
								
								DateTime messageDate1 = new DateTime();
								// Parsed in the current culture and made local; failing that, the
								// raw text is kept.
								if(System.DateTime.TryParse(msg.delivery_time, out messageDate1)){
									messageDate1 = messageDate1.ToLocalTime();
									smes.time = messageDate1.ToString();
								}else{
									smes.time = msg.delivery_time;
								}

								lock (mesQueue)
									mesQueue.Enqueue(smes);

							}
							
						}

			    }else if (command_line.ToUpper().IndexOf("CONTACTS ADD") >= 0)
			    {
						// "CONTACTS ADD :" is 14 characters, so +15 also skips the one after the
						// colon. If " :" does not follow the marker, IndexOf gives -1 and the cut
						// starts at index 14.
						command_line = command_line.Substring(command_line.ToUpper().IndexOf("CONTACTS ADD :")+15).Trim();
						if(newContactEventAdd != null){
							newContactEventAdd(command_line);
						}
			    }else if (command_line.ToUpper().IndexOf("CONTACTS DEL") >= 0)
			    {
						// Same cut as for CONTACTS ADD, with the same 14-character marker.
						command_line = command_line.Substring(command_line.ToUpper().IndexOf("CONTACTS DEL :")+15).Trim();
						
						if(newContactEventDel != null){
							newContactEventDel(command_line);
						}
			    }else if (command_line.ToUpper().IndexOf("ACCOUNT STATE") >= 0)
			    {
			    	String s;
			    	// "ACCOUNT STATE :" is 15 characters, so here +15 skips exactly the marker.
			    	s = command_line.Substring(command_line.ToUpper().IndexOf("ACCOUNT STATE :")+15).Trim();
						// Records which command message answered the account request; it has no
						// other effect here.
						if(String.Compare(message_call_id, updateRequestSent)!=0){
							updateRequestSent = message_call_id;
						}	
						
						if(newAccountBalance != null){
							newAccountBalance(s);
						}
			    }
			}
			unsafe public int on_tx_request(pjsip_tx_data* tdata) {
			    // Returns 0 and leaves the outgoing data untouched.
			    return 0;
			}
			/// <summary>
			/// Accepts a NOTIFY only when its content type reads "multipart" and its body is not
			/// empty; the body is queued for the notify thread, which ThreadNotifyProcess passes to
			/// onRxStateDelegate.
			/// </summary>
			unsafe public void pres_evsub_on_rx_notify(pjsip_evsub* sub, pjsip_rx_data* rdata, int* p_st_code, pj_str_t** p_st_text, pjsip_hdr* res_hdr, pjsip_msg_body** p_body) {
			
			    string pBody;
			    pjsip_ctype_hdr* body;
			    string content;
			
			    pBody = null;
			    InternalLog(5, "pres_even_on_rx_notify started");
			
			    if (onRxStateDelegate == null)
			    {
			        InternalLog(5, "No onRxStateDelegate callback assinged, exiting");
			        return;
			    }
			    // The body and its length are read at fixed offsets in the native receive data, so
			    // this relies on that struct's layout.
			    body = (pjsip_ctype_hdr*)(*(int*)((byte*)rdata + 4300));
			    if (body != null)
			    {
			        content = new string((sbyte*)(*(int*)((byte*)body + 32)), 0, *(int*)((byte*)body + 36), Encoding.UTF8);
			        if (String.IsNullOrEmpty(content) || content != "multipart")
			        {
			            InternalLog(3, "Invalid content header");
			            return;
			        }
			        else
			        {
			            pBody = new string((sbyte*)(*(int*)((byte*)rdata + 4252)), 0, *(int*)((byte*)rdata + 4256), Encoding.UTF8);
			            if (String.IsNullOrEmpty(pBody))
			            {
			                InternalLog(5, "Presence string empty, exiting");
			                return;
			            }
			            else
			            {
			                InternalLog(5, pBody);
			                // A missing or stopped notify thread is replaced together with a new,
			                // empty queue.
			                if (notifyThread == null || notifyThread.ThreadState == System.Threading.ThreadState.Stopped)
			                {
			                    notifyQueue = new Queue<string>();
			                    notifyThread = new System.Threading.Thread(ThreadNotifyStart);
			                    notifyThread.Name = "notifyThread thread";
			                    notifyThread.Start();
			                }
			                lock (notifyQueue)
			                    notifyQueue.Enqueue(pBody);
			            }
			        }
			 
			    }
			
			}
			public void ThreadMessageProcess(thread_sms_message mes)
			{
			    string dup_from;
			    string dup_to;
			
			    dup_from = null;
			    dup_to = null;
			
			        InternalLog(5, mes.body);
			
			        // Any body containing SIPLINK_COMMAND counts as a command: "SIPLINK_COMMAND :
			        // VoiceMail messages : <x>" is cut here to "VoiceMail messages : <x>".
			        // mes.body must not be null.
			        if (mes.body.IndexOf("SIPLINK_COMMAND") >= 0)
			        {
			            message_call_id = mes.id;
			            mes.body = mes.body.Substring(mes.body.IndexOf(":") + 1).Trim();
			            on_siplink_command(mes, mes.body);
			        }
			        else
			        {
			
			            // duplicate strings
			            dup_from = mes.from;
			            // Chat messages pass from and to through unchanged.
			            dup_to = mes.to;
			
			            // incoming chat message event
			            if (newChatMessage != null)
			            {
			                newChatMessage(mes.id, dup_from, mes.body, dup_to, mes.time);
			            }
			        }
			
			}
			
			public void ThreadSendMessageInitialize()
			{
			    // Calling it again replaces the queue and starts another thread.
			    messSendQueue = new Queue<thread_sms_send_message>();
			    messSendThread = new Thread(ThreadSendMessageStart);
			    messSendThread.Name = "mesSendThread thread";
			    messSendThread.Start();
			}
			
			/// <summary>
			/// Expects one sms_messages wrapper holding sms_message entries; text before the first
			/// '&lt;' is dropped. The result is empty, never null, when the wrapper is missing.
			/// </summary>
			public List<sms_message> parseOfflineMessages(string mess_line)
			{
				sms_message msg = null;
				String tag = null;
				String body = null;
				String body2 = null;
				
				
				List<sms_message> ret = new List<sms_message>();
				
				int offset;
				offset = mess_line.IndexOf("<");
				if(offset>=0){
					mess_line = mess_line.Substring(offset);
				}
				
				tag = "";
				body = mess_line;
				body2 = null;
				// iterate XML
				if(extractXmlTag(body, "sms_messages", ref body, ref tag, false) == false){
					return ret;
				}
				
				while (extractXmlTag(body, "sms_message", ref tag, ref body, false) == true)
				{
						msg = new sms_message();
						body2 = "";
						// A message lacking any of the six fields is left out of the list.
						if(extractXmlTag(tag, "id_sms", ref msg.id_sms, ref body2, true) &&
							extractXmlTag(tag, "display_name", ref msg.display_name, ref body2, true) &&
							extractXmlTag(tag, "from_number", ref msg.from_number, ref body2, true) &&
							extractXmlTag(tag, "to_number", ref msg.to_number, ref body2, true) &&
							extractXmlTag(tag, "delivery_time", ref msg.delivery_time, ref body2, true) &&
							extractXmlTag(tag, "sms_text", ref msg.sms_text, ref body2, true) ){
								ret.Add(msg);
						}
						
				}
				
				return ret;
			}

			public void ThreadNotifyProcess(string newLine)
			{
			    // Runs on the notify thread, not on the native callback thread.
			    if (onRxStateDelegate != null)
			    {
			        onRxStateDelegate(newLine);
			    }
			}
			
			public void OnT140MessageRecv(string message, int call_id)
			{
			    if (newChatMessage2 != null)
			    {
			        // The id is always the literal "ID"; call_id tells which call sent the text.
			        newChatMessage2("ID", call_id, message, "");
			    }
			}
			private void DestroyResources() {
			    DestroyStack();
			}
			
			
			
			
			public int GetDebugLevel(){
				return logLevel;
			}
			
			public void sendSMS(string message, string uri, int destIndex, int myToken, int acc_id){
				thread_sms_send_message sendMe = null;
				
				// The message is only queued; the send thread picks it up later.
				sendMe = new thread_sms_send_message();
				
				sendMe.message = message;
				sendMe.uri = uri;
				sendMe.destIndex = destIndex;
				sendMe.myToken = myToken;
				sendMe.acc_id = acc_id;
				
				lock (messSendQueue)
					messSendQueue.Enqueue(sendMe);
				
			}
			public void sendMessageT140(int call_id, string message){
				int status = status = 1;
				if (0 != status) {
					InternalLog(5,"Unable to send chat message");
				}
			}
			
			/// <summary>
			/// Mute sets the call's mic level to 0 and unmute to 100, so an earlier custom level is
			/// not restored.
			/// </summary>
			public int MuteCall(int call_id, bool mute) {
			    int ret;
			    if (mute)
			    {
			        ret = SetNewCallMicLevel(call_id, 0);
			    }
			    else
			    {
			        ret = SetNewCallMicLevel(call_id, 100);
			    }
			    return ret;
			}
			
			
			public void InitLogEngine(int level)
			{
			    string temp = null;
			    string filename = null;
			    // Levels above 7 become 0, which turns logging off; 7 keeps logLevel 7 but sets
			    // native level 0.
			    if (level > 7)
			    {
			        level = 0;
			    }
			    if (level == 7)
			    {
			        NativeMethods.pj_log_set_level(0);
			    }
			    else
			    {
			        NativeMethods.pj_log_set_level(level);
			    }
			    logLevel = level;
			    // At level 0 no log file name is made.
			    if (level == 0)
			    {
			        return;
			    }
			
			    DateTime d = DateTime.Now;
			    // The name comes from DateTime.Now in the current culture with separators swapped:
			    // a time like "1:05:09 PM" becomes "1_05_09_PM".
			    temp = d.ToString();
			
			    temp = temp.Replace('\\', '_').Replace('/', '_');
			    filename = "logfile_" + temp + ".txt";
			    filename = filename.Replace(' ', '_');
			    filename = filename.Replace('-', '_');
			    filename = filename.Replace(':', '_');
			    // LogDataFolder must be set first, since Path.Combine throws on null.
			    logFileName = Path.Combine(LogDataFolder, filename);
			}
			
			public void InternalLog(int level, string message)
			{
			        try
			        {
			            // Empty messages are dropped and any error while logging is swallowed.
			            if (!string.IsNullOrEmpty(message))
			            {
			                log_to_logcat(level, message);
			            }
			        }
			        catch (Exception)
			        {
			        }
			}
			
			public static void setAppFolder(string newAppFolder)
			{
			    // These folders are static, shared by every instance, and must be set before
			    // InitLogEngine.
			    AppFolder = newAppFolder;
			}
			
			public static void setMainDataFolder(string newMainDataFolder)
			{
			    MainDataFolder = newMainDataFolder;
			}
			
			public static void setLogDataFolder(string newLogDataFolder)
			{
			    LogDataFolder = newLogDataFolder;
			}
			
			public static void setDataFolder(string newDataFolder)
			{
			    DataFolder = newDataFolder;
			}
			
			
			
			public void HoldSoundStart(int call_id) {
			    // wav_id at hold_ind is the hold player; -1 means none is loaded, and then nothing
			    // plays.
			    if (soundConfig.wav_id[soundConfig.hold_ind] != -1)
			    {
			        int slot = NativeMethods.pjsua_player_get_conf_port(soundConfig.wav_id[soundConfig.hold_ind]);
			        NativeMethods.pjsua_conf_connect(slot, 0);
			    }
			}
			
			
			
			public void HoldSoundStop(int call_id) {
			    if (soundConfig.wav_id[soundConfig.hold_ind] != -1)
			    {
			        int rx_id = soundConfig.wav_id[soundConfig.hold_ind];
			        int slot = NativeMethods.pjsua_player_get_conf_port(rx_id);
			        NativeMethods.pjsua_conf_disconnect(slot, 0);
			        // Rewinds so the next hold starts from the beginning.
			        NativeMethods.pjsua_player_set_pos(soundConfig.wav_id[soundConfig.hold_ind], 0);
			    }
			}
			
			
			
			public void BusyStart(int call_id) {
			}
			
			public void BusyStop(int call_id) {
			}
			
			public void WAVfileStop(int player_Id) {
			    // Disconnects from slot 0 before destroying the player; WavPlayEnded fires only
			    // when destroy returns 0.
			    int slot = NativeMethods.pjsua_player_get_conf_port(player_Id);
			    NativeMethods.pjsua_conf_disconnect(slot, 0);
			    if (NativeMethods.pjsua_player_destroy(player_Id) == 0)
			    {
			        if (WavPlayEnded != null)
			        {
			            WavPlayEnded(player_Id);
			        }
			    }
			}
			public bool publishSent;


			/// <summary>
			/// args must be a native block from the player setup; it is freed after WavPlayEnded
			/// returns, so neither the pointer nor the data may be kept.
			/// </summary>
			unsafe public void on_wavplayerEof_callback(pjmedia_port* media_port, void* args)
			{
			    wavPlayerEof_Data* playerData = (wavPlayerEof_Data*)args;
			   NativeMethods.pjsua_conf_disconnect((*playerData).conference_id, 0);
			    if (WavPlayEnded != null)
			    {
			        WavPlayEnded((*playerData).player_id);
			    }
			    NativeMethods.free(playerData);
			}
			
			public int on_pager2_counter;
			
			/// <summary>
			/// Codigo from delegates
			/// </summary>
			public DRegStateDelegate regStateDelegate;
			/// <summary>
			/// Set by the host; most uses here test a delegate for null before calling it.
			/// </summary>
			public DCallStateDelegate callStateDelegate;
			public DonRxStateDelegate onRxStateDelegate;
			public DcallExistsDelegate callExistsDelegate;
			public DcallExistsDelegate callIsInConference;
			public DConnectVideoDelegate connectVideoDelegate;
			public DLocalCameraPreviewConfigChangedDelegate localCameraPreviewConfigChangedDelegate;
			public DLocalCameraPreviewInActiveCallChangedDelegate localCameraPreviewInActiveCallChangedDelegate;
			public DStopVideoDelegate stopVideoDelegate;
			public DChatMessegeFinished chatMessageFinished;
			public DNewChatMessage newChatMessage;
			public DNewChatMessage2 newChatMessage2;
			public DNewVoicemail newVoicemail;
			public DNewAccoountBalance newAccountBalance;
			public DNewContactEvent newContactEventAdd;
			public DNewContactEvent newContactEventDel;
			public DChatConfigChanged chatConfigChangedDelegate;
			public DAlertNotification alertNotification;
			public DCloseApplication closeApplication;
			public DmwiDelegate mwiDelegate;
			public DAlertDeviceListChangedDelegate alertDelegate;
			public DOnDTMFCallbackDelegate onDTMFCallbackDelegate;
			public DAppInstanceID appInstanceIDdelegate;
			public DTypingState typingStateDelegate;
			public DWavPlayEnded WavPlayEnded;
			public DAviAnswerEnded aviAnswerEnded;
			#endregion
			
			public void OnAviPlayerDoneThread(object video_port){
				// The argument must be a boxed bool or the cast throws; the object parameter fits
				// ParameterizedThreadStart.
				bool local = (bool)video_port;
			    aviAnswerEnded(local);
			}
			
			#region IDispose implementation
			protected virtual void Dispose(bool disposing) {
				// Native resources are torn down only when disposing is true.
				if (disposing) {
					this.DestroyResources();
				}
			}
			
			public void Dispose() {
				this.Dispose(true);
				// Suppresses finalization once resources are gone.
				System.GC.SuppressFinalize(this);
			}
			#endregion
        }// endclass
    }// endnamespace
