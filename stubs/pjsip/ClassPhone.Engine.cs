// Stand-in for the engine half of SipEngine.ClassPhone (the other half is
// SipEngine/ClassPhone.cs): the members RennoZa.App calls, written over the pjsip
// stand-in (NativeMethods.cs). Calls, registrations and sent requests behave as described there;
// events the network brings in the real engine (MESSAGE, NOTIFY, message waiting, DTMF) come only
// through the delegate fields and queues (mesQueue, notifyQueue, mwiDelegate,
// onDTMFCallbackDelegate...), raised by whoever stands for the network, who brings an incoming call
// through IncomingCall.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RennoZa.App.Enums;

namespace SipEngine {
		public partial class ClassPhone {

			private const int PJ_SUCCESS = (int)pj_constants_.PJ_SUCCESS;
			private const int QUEUE_POLL_MS = 20;
			private const int RLMI_REFRESH_MS = 300000;
			private const int DTMF_SIP_INFO = 1;

			/** What the engine keeps of a call placed or answered here (pjsua call user data). */
			private class CallData
			{
			    public bool addToConference;
			    public bool video;
			    public bool reported;
			    public bool transferred;
			}

			private static readonly object logLock = new object();
			private pjsua_callback callbacks;
			private volatile bool destroyed;
			private int dtmfType;
			private bool doNotDisturb;
			private ChatRealTimeModeE rtChatMode = ChatRealTimeModeE.rtcDisabled;
			private int activeChatCallId = -1;
			private int ringSlot = -1;
			private int ringbackSlot = -1;
			private HashSet<int> ringCalls = new HashSet<int>();
			private HashSet<int> ringbackCalls = new HashSet<int>();
			private int audioInID = -1;
			private int audioOutID = -2;
			private int webcamID = 0;
			private bool previewActive;
			private bool localVideoPaused;
			private string vidQuality = "CIF";
			private int vidFPS = 15;
			private int vidBandwidth;
			private string aviAnswerFile;
			private bool aviAnswerActive;
			private bool aviPlayerDev;
			private IntPtr rlmiTimer = IntPtr.Zero;
			private int rlmiAccId;

			public EnumAppPredefConf AppPredefConf { get; set; }

			#region Construction and stack
			public ClassPhone(int debugLevel) {
			    theInstance = this;
			    haveInstance = true;
			    logLevel = debugLevel;
			    stun_srv = new List<string>();
			    soundConfig = new PjsuaSoundConfig();
			    // No resource sounds: the one looping slot (hold music) has no player.
			    soundConfig.wav_in_loop_count = 1;
			    soundConfig.wav_id = new int[] { -1 };
			    soundConfig.hold_ind = 0;
			    accConfig = new PjsuaAccConfig[NativeMethods.PJSUA_MAX_ACC];
			    InitCodecs();
			    vidBandwidth = codecDefs.getCodec(EnumVideoCod.vcH264).getFormat(vidQuality).AvgBtr;

			    mesQueue = new Queue<thread_sms_message>();
			    mesThread = new Thread(ThreadMessageStart);
			    mesThread.Name = "mesThread thread";
			    mesThread.IsBackground = true;
			    mesThread.Start();
			    ThreadSendMessageInitialize();
			    messSendThread.IsBackground = true;
			}

			/// <summary>
			/// Creates and starts the engine once (0 = ok); later calls find it running. Logging
			/// starts here, when the application has set the log folder.
			/// </summary>
			public unsafe int InitStack() {
			    int status;
			    if (pjsuaCreated)
			    {
			        return PJ_SUCCESS;
			    }
			    InitLogEngine(logLevel);
			    status = NativeMethods.pjsua_create();
			    if (status != PJ_SUCCESS)
			    {
			        return status;
			    }
			    callbacks = new pjsua_callback();
			    callbacks.on_reg_state = on_reg_state;
			    callbacks.on_call_state = on_call_state;
			    callbacks.on_call_media_state = on_call_media_state;
			    callbacks.on_call_rx_offer = on_call_rx_offer;
			    callbacks.on_dtmf_digit = call_on_dtmf_callback;
			    callbacks.on_incoming_subscribe = on_incoming_subscribe;
			    callbacks.on_request_status = on_request_status;
			    status = NativeMethods.pjsua_init(callbacks, logLevel);
			    if (status == PJ_SUCCESS)
			    {
			        status = NativeMethods.pjsip_endpt_register_module(on_tx_request);
			    }
			    if (status == PJ_SUCCESS)
			    {
			        status = NativeMethods.pjsua_start();
			    }
			    if (status != PJ_SUCCESS)
			    {
			        InternalLog(1, "Unable to start the engine: " + status);
			        NativeMethods.pjsua_destroy();
			        return status;
			    }
			    ringSlot = NativeMethods.pjsua_conf_add_tonegen();
			    ringbackSlot = NativeMethods.pjsua_conf_add_tonegen();
			    NativeMethods.pjsua_set_snd_dev(audioInID, audioOutID);
			    pjsuaCreated = true;
			    InternalLog(3, "Engine started, STUN servers: " + String.Join(", ", stun_srv.ToArray()));
			    return PJ_SUCCESS;
			}

			private unsafe void DestroyStack() {
			    destroyed = true;
			    if (rlmiTimer != IntPtr.Zero)
			    {
			        NativeMethods.pjsip_endpt_cancel_timer((pj_timer_entry*)rlmiTimer);
			        NativeMethods.free(rlmiTimer.ToPointer());
			        rlmiTimer = IntPtr.Zero;
			    }
			    if (pjsuaCreated)
			    {
			        NativeMethods.pjsua_destroy();
			        pjsuaCreated = false;
			    }
			    haveInstance = false;
			}

			public void RegisterThread() {
			    NativeMethods.pj_thread_register();
			}

			private void log_to_logcat(int level, string message) {
			    if (level > logLevel || String.IsNullOrEmpty(logFileName))
			    {
			        return;
			    }
			    lock (logLock)
			    {
			        File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
			    }
			}
			#endregion

			#region Accounts and presence
			/// <summary>
			/// Adds the account to the engine and returns its slot (-1 on failure). With
			/// doRegistation the registration result comes later through regStateDelegate.
			/// </summary>
			public unsafe int AddAccount(PjsuaAccConfig account) {
			    int acc_id;
			    pjsua_acc_config cfg;
			    NativeMethods.pjsua_acc_config_default(&cfg);
			    if (account.use_ice)
			    {
			        EnableIce(&cfg);
			    }
			    if (account.use_tunnel)
			    {
			        InitTunnel(account);
			    }
			    int status = NativeMethods.pjsua_acc_add(&cfg, account.id, account.reg_uri, account.doRegistation, account.expires, out acc_id);
			    if (status != PJ_SUCCESS)
			    {
			        InternalLog(1, "Unable to add account " + account.id + ": " + status);
			        return -1;
			    }
			    accConfig[acc_id] = account;
			    InternalLog(3, "Account " + acc_id + " added: " + account.id);
			    return acc_id;
			}

			public void RemoveAccount(int acc_id) {
			    DeinitTunnel(acc_id);
			    NativeMethods.pjsua_acc_del(acc_id);
			    accConfig[acc_id] = null;
			}

			private void onRegStateDelegateCaller(object acc) {
			    int acc_id = (int)acc;
			    pjsua_acc_info ai;
			    RegisterThread();
			    if (NativeMethods.pjsua_acc_get_info(acc_id, out ai) != PJ_SUCCESS)
			    {
			        return;
			    }
			    PjsuaAccInfo info = new PjsuaAccInfo();
			    info.id = ai.id;
			    info.is_default = (ai.is_default != 0);
			    info.acc_uri = ai.acc_uri;
			    info.has_registration = (ai.has_registration != 0);
			    info.expires = ai.expires;
			    info.status = (int)ai.status;
			    info.reg_last_err = ai.reg_last_err;
			    info.status_text = ai.status_text;
			    info.online_status = (ai.online_status != 0);
			    info.online_status_text = ai.online_status_text;
			    isLoggedIn = (ai.status == pjsip_status_code.PJSIP_SC_OK && ai.expires > 0);
			    InternalLog(3, "Registration of account " + acc_id + ": " + info.status + " " + info.status_text);
			    if (regStateDelegate != null)
			    {
			        regStateDelegate(info);
			    }
			}

			public void sendPublish(EnumPresenceStatusE status, int acc_id) {
			    int ret = NativeMethods.pjsua_acc_set_online_status2(acc_id, (status == EnumPresenceStatusE.open) ? 1 : 0, noteString());
			    publishSent = (ret == PJ_SUCCESS);
			}

			/** Subscribes to the presence list of the account; the subscription is refreshed by a timer. */
			public void sendSubscribe(int acc_id) {
			    if (acc_id < 0 || acc_id >= accConfig.Length || accConfig[acc_id] == null)
			    {
			        return;
			    }
			    rlmiAccId = acc_id;
			    rlmi_presence_keep_active = true;
			    rlmi_pres_update_presence();
			}

			private unsafe void rlmi_pres_update_presence() {
			    PjsuaAccConfig acc = accConfig[rlmiAccId];
			    if (!rlmi_presence_keep_active || acc == null
			        || NativeMethods.pjsua_pres_subscribe(rlmiAccId, acc.id, pres_evsub_on_rx_notify) != PJ_SUCCESS)
			    {
			        rlmi_presence_is_active = false;
			        return;
			    }
			    rlmi_presence_is_active = true;
			    if (rlmiTimer == IntPtr.Zero)
			    {
			        rlmiTimer = (IntPtr)NativeMethods.malloc((uint)sizeof(pj_timer_entry));
			        *(pj_timer_entry*)rlmiTimer = new pj_timer_entry();
			    }
			    NativeMethods.pjsip_endpt_cancel_timer((pj_timer_entry*)rlmiTimer);
			    NativeMethods.pjsip_endpt_schedule_timer((pj_timer_entry*)rlmiTimer, RLMI_REFRESH_MS, rlmi_pres_timer_callback);
			}

			/// <summary>
			/// The server's IPv4 address and the local interface that routes to it (no packet is
			/// sent); zeros where unknown.
			/// </summary>
			public ConnectionData checkInterface(string domain) {
			    ConnectionData ret = new ConnectionData();
			    IPAddress server = null;
			    int colon = domain.IndexOf(':');
			    if (colon > 0 && domain.IndexOf(':', colon + 1) < 0)
			    {
			        domain = domain.Substring(0, colon);
			    }
			    if (!IPAddress.TryParse(domain, out server))
			    {
			        try
			        {
			            foreach (IPAddress a in Dns.GetHostAddresses(domain))
			            {
			                if (a.AddressFamily == AddressFamily.InterNetwork)
			                {
			                    server = a;
			                    break;
			                }
			            }
			        }
			        catch (SocketException)
			        {
			        }
			    }
			    if (server == null || server.AddressFamily != AddressFamily.InterNetwork)
			    {
			        return ret;
			    }
			    ret.server_addr = BitConverter.ToUInt32(server.GetAddressBytes(), 0);
			    using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			    {
			        try
			        {
			            s.Connect(server, 5060);
			            ret.interface_addr = BitConverter.ToUInt32(((IPEndPoint)s.LocalEndPoint).Address.GetAddressBytes(), 0);
			        }
			        catch (SocketException)
			        {
			        }
			    }
			    return ret;
			}
			#endregion

			#region Calls
			/// <summary>
			/// Dials a number (through the account's destination destIndex) or a SIP address;
			/// returns the call id or -1. The call's states come through callStateDelegate.
			/// </summary>
			public int MakeCall(string number, bool video, bool addToConference, int destIndex, int acc_id) {
			    int call_id = -1;
			    string dest = JoinWholeUri(number, destIndex, acc_id);
			    CallData data = new CallData();
			    data.addToConference = addToConference;
			    data.video = video;
			    int status = (dest == null) ? NativeMethods.PJ_EINVAL : NativeMethods.pjsua_call_make_call(acc_id, dest, video, data, out call_id);
			    if (status != PJ_SUCCESS)
			    {
			        InternalLog(1, "Unable to call " + number + ": " + status);
			        return -1;
			    }
			    InternalLog(3, "Calling " + dest + " (call " + call_id + ")");
			    return call_id;
			}

			/** Builds the request URI: a SIP URI as it is, user@host with the account's transport, a number through JoinWholeDestAddress. */
			private string JoinWholeUri(string address, int destIndex, int acc_id) {
			    if (String.IsNullOrEmpty(address) || acc_id < 0 || acc_id >= accConfig.Length || accConfig[acc_id] == null)
			    {
			        return null;
			    }
			    if (address.StartsWith("<") || address.StartsWith("sip:") || address.StartsWith("sips:"))
			    {
			        return address;
			    }
			    if (address.IndexOf("@") >= 0)
			    {
			        return "<" + JoinWholeAddress(address, accConfig[acc_id].sip_transport) + ">";
			    }
			    return JoinWholeDestAddress(address, destIndex, acc_id);
			}

			public unsafe void on_call_state(int call_id, pjsip_event* e) {
			    ReportCall(call_id, true);
			}

			public void on_call_media_state(int call_id) {
			    ReportCall(call_id, false);
			}

			/// <summary>
			/// Passes the engine's call info on: the first report of a call is isNew, a state
			/// change carries reqCallState, a media change reqMediaState.
			/// </summary>
			private void ReportCall(int call_id, bool callState) {
			    pjsua_call_info ci;
			    if (NativeMethods.pjsua_call_get_info(call_id, out ci) != PJ_SUCCESS)
			    {
			        return;
			    }
			    CallData data = NativeMethods.pjsua_call_get_user_data(call_id) as CallData;
			    if (data == null)
			    {
			        data = new CallData();
			    }
			    bool isNew = !data.reported;
			    data.reported = true;
			    PjsuaCallInfo pci = PjsuaCallInfo.getNewPjsuaCallInfo(ci, isNew, data.addToConference, data.video);
			    pci.reqCallState = callState;
			    pci.reqMediaState = !callState;
			    pci.reqIncoming = isNew && ci.role == 1;
			    pci.isIncomingWithVideo = (ci.role == 1 && ci.rem_vid_cnt > 0);
			    pci.audioCodecActive = GetActiveAudioCodec(call_id);
			    pci.videoCodecActive = GetActiveVideoCodec(call_id);
			    InternalLog(5, pci.ToString());
			    if (callStateDelegate != null)
			    {
			        callStateDelegate(pci);
			    }
			}

			/// <summary>
			/// Stands for the network: a call from from_uri to the account arrives; it is reported
			/// (INCOMING, isNew) through callStateDelegate and then answered or ended as any call.
			/// Returns the call id or -1.
			/// </summary>
			public int IncomingCall(string from_uri, int acc_id, bool video) {
			    int call_id;
			    CallData data = new CallData();
			    data.video = video;
			    return (NativeMethods.pjsua_call_incoming(acc_id, from_uri, video, data, out call_id) == PJ_SUCCESS) ? call_id : -1;
			}

			public void AnswerCall(int call_id, bool video, bool auto) {
			    CallData data = NativeMethods.pjsua_call_get_user_data(call_id) as CallData;
			    if (data != null)
			    {
			        data.video = video;
			    }
			    int status = NativeMethods.pjsua_call_answer(call_id, 200, video);
			    if (status != PJ_SUCCESS)
			    {
			        InternalLog(1, "Unable to answer call " + call_id + ": " + status);
			    }
			    else if (auto && IsAviAnswerActive())
			    {
			        // The welcome recording has no picture or sound here: it ends at once.
			        new Thread(OnAviPlayerDoneThread) { Name = "AviPlayerDone thread" }.Start(false);
			    }
			}

			/** Sends 180 Ringing for a call received here. */
			public int AnswerRinging(int call_id) {
			    return NativeMethods.pjsua_call_answer(call_id, 180, false);
			}

			/** Connects the call's audio both ways with the bridge slot (0 = sound device). */
			public int ConnectCall(int call_id, int slot, bool incoming) {
			    // In this stub the incoming flag is ignored: the call's port and the slot are
			    // linked both ways in the same manner whichever side placed the call.
			    int port = NativeMethods.pjsua_call_get_conf_port(call_id);
			    if (port < 0)
			    {
			        return NativeMethods.PJ_EINVALIDOP;
			    }
			    int status = NativeMethods.pjsua_conf_connect(port, slot);
			    if (status == PJ_SUCCESS)
			    {
			        status = NativeMethods.pjsua_conf_connect(slot, port);
			    }
			    return status;
			}

			public void DisconnectAudio(int call_id) {
			    int port = NativeMethods.pjsua_call_get_conf_port(call_id);
			    if (port >= 0)
			    {
			        NativeMethods.pjsua_conf_disconnect(port, 0);
			        NativeMethods.pjsua_conf_disconnect(0, port);
			    }
			}

			public int EndCall(int call_id) {
			    return NativeMethods.pjsua_call_hangup(call_id, 0);
			}

			public int Hold(int call_id) {
			    return NativeMethods.pjsua_call_set_hold(call_id);
			}

			public int UnHold(int call_id) {
			    return NativeMethods.pjsua_call_reinvite(call_id, 1);
			}

			/** Redirects a call still ringing here (302), or transfers one already answered. */
			public int ForwardCall(int call_id, string number, int acc_id, int destIndex) {
			    string dest = JoinWholeUri(number, destIndex, acc_id);
			    if (dest == null)
			    {
			        return NativeMethods.PJ_EINVAL;
			    }
			    int status = NativeMethods.pjsua_call_answer(call_id, 302, false);
			    if (status == NativeMethods.PJ_EINVALIDOP)
			    {
			        status = NativeMethods.pjsua_call_xfer(call_id, dest);
			    }
			    MarkTransferred(call_id, status);
			    return status;
			}

			public int TransferCall(string number, int call_id, int destIndex, int acc_id) {
			    string dest = JoinWholeUri(number, destIndex, acc_id);
			    int status = (dest == null) ? NativeMethods.PJ_EINVAL : NativeMethods.pjsua_call_xfer(call_id, dest);
			    MarkTransferred(call_id, status);
			    return status;
			}

			private void MarkTransferred(int call_id, int status) {
			    CallData data = NativeMethods.pjsua_call_get_user_data(call_id) as CallData;
			    if (status == PJ_SUCCESS && data != null)
			    {
			        data.transferred = true;
			    }
			}

			public bool WasCallTransferred(int call_id) {
			    CallData data = NativeMethods.pjsua_call_get_user_data(call_id) as CallData;
			    return (data != null && data.transferred);
			}

			/** True while the engine has a live call whose remote URI holds the address. */
			public bool VerifyCallExistence(string address) {
			    foreach (int call_id in NativeMethods.pjsua_enum_calls())
			    {
			        pjsua_call_info ci;
			        if (NativeMethods.pjsua_call_get_info(call_id, out ci) == PJ_SUCCESS
			            && ci.remote_info != null && ci.remote_info.Contains(address))
			        {
			            return true;
			        }
			    }
			    return false;
			}

			/** DTMF as RTP events (RFC 2833), or as SIP INFO when that type is set. */
			public void SendDTMF(sbyte digit, int call_id) {
			    string d = ((char)digit).ToString();
			    int status = (dtmfType == DTMF_SIP_INFO)
			        ? NativeMethods.pjsua_call_send_request(call_id, "INFO", "Signal=" + d + "\r\nDuration=160\r\n")
			        : NativeMethods.pjsua_call_dial_dtmf(call_id, d);
			    if (status != PJ_SUCCESS)
			    {
			        InternalLog(3, "Unable to send DTMF " + d + " on call " + call_id + ": " + status);
			    }
			}

			public void SetDtmfType(int newType) {
			    dtmfType = newType;
			}

			public void SetDoNotDisturb(bool flag) {
			    doNotDisturb = flag;
			}

			public string GetActiveAudioCodec(int call_id) {
			    return NativeMethods.pjsua_call_get_stream_codec(call_id, pjmedia_type.PJMEDIA_TYPE_AUDIO);
			}

			public string GetActiveVideoCodec(int call_id) {
			    return NativeMethods.pjsua_call_get_stream_codec(call_id, pjmedia_type.PJMEDIA_TYPE_VIDEO);
			}

			/** The meeting id the remote party sends in its headers; the stand-in peer sends none. */
			public string GetTmId(int call_id) {
			    return "0";
			}
			#endregion

			#region Tones, conference and levels
			public void RingStart(int call_id) {
			    StartTone(ringSlot, ringCalls, call_id);
			}

			public void RingStop(int call_id) {
			    StopTone(ringSlot, ringCalls, call_id);
			}

			public void RingbackStart(int call_id) {
			    StartTone(ringbackSlot, ringbackCalls, call_id);
			}

			public void RingbackStop(int call_id) {
			    StopTone(ringbackSlot, ringbackCalls, call_id);
			}

			/** The tone sounds (is connected to the sound device) while any call wants it; suspendRing keeps it silent. */
			private void StartTone(int slot, HashSet<int> calls, int call_id) {
			    if (suspendRing || slot < 0)
			    {
			        return;
			    }
			    lock (calls)
			    {
			        if (calls.Add(call_id) && calls.Count == 1)
			        {
			            NativeMethods.pjsua_conf_connect(slot, 0);
			        }
			    }
			}

			private void StopTone(int slot, HashSet<int> calls, int call_id) {
			    lock (calls)
			    {
			        if (calls.Remove(call_id) && calls.Count == 0)
			        {
			            NativeMethods.pjsua_conf_disconnect(slot, 0);
			        }
			    }
			}

			/** Joins the call's audio with every other call of the list, both ways. */
			public bool ConnectToConf(List<int> calls, int call_id, bool audioOnly) {
			    // audioOnly is ignored in this stub; the call's port is linked with every other
			    // call of the list the same way either way.
			    return LinkWithCalls(calls, call_id, NativeMethods.pjsua_conf_connect);
			}

			public bool DisconnectFromConf(List<int> calls, int call_id) {
			    return LinkWithCalls(calls, call_id, NativeMethods.pjsua_conf_disconnect);
			}

			/** Applies the bridge operation between the call and every other call of the list, both ways. */
			private static bool LinkWithCalls(List<int> calls, int call_id, Func<int, int, int> link) {
			    int port = NativeMethods.pjsua_call_get_conf_port(call_id);
			    if (port < 0)
			    {
			        return false;
			    }
			    foreach (int other in calls)
			    {
			        int otherPort = NativeMethods.pjsua_call_get_conf_port(other);
			        if (other != call_id && otherPort >= 0)
			        {
			            link(port, otherPort);
			            link(otherPort, port);
			        }
			    }
			    return true;
			}

			/** Level (0..100) of what is heard from the call. */
			public int SetNewCallVolLevel(int call_id, int level) {
			    int port = NativeMethods.pjsua_call_get_conf_port(call_id);
			    return (port < 0) ? NativeMethods.PJ_EINVALIDOP : NativeMethods.pjsua_conf_adjust_rx_level(port, level / 100f);
			}

			/** Level (0..100) of what the call hears from here; 0 mutes it. */
			public int SetNewCallMicLevel(int call_id, int level) {
			    int port = NativeMethods.pjsua_call_get_conf_port(call_id);
			    return (port < 0) ? NativeMethods.PJ_EINVALIDOP : NativeMethods.pjsua_conf_adjust_tx_level(port, level / 100f);
			}

			public void SetMicLevel(float level) {
			    NativeMethods.pjsua_conf_adjust_rx_level(0, level / 100f);
			}

			public void SetVolLevel(float level) {
			    NativeMethods.pjsua_conf_adjust_tx_level(0, level / 100f);
			}

			/** Plays a resource sound (soundConfig.wav_id) from its start; -1 slots have no sound. */
			public void PlayResource(int res_ind) {
			    if (res_ind < 0 || res_ind >= soundConfig.wav_id.Length || soundConfig.wav_id[res_ind] == -1)
			    {
			        return;
			    }
			    NativeMethods.pjsua_player_set_pos(soundConfig.wav_id[res_ind], 0);
			    NativeMethods.pjsua_conf_connect(NativeMethods.pjsua_player_get_conf_port(soundConfig.wav_id[res_ind]), 0);
			}

			public void PlayResourceLevel(int level) {
			    foreach (int player_id in soundConfig.wav_id)
			    {
			        if (player_id != -1)
			        {
			            NativeMethods.pjsua_conf_adjust_rx_level(NativeMethods.pjsua_player_get_conf_port(player_id), level / 100f);
			        }
			    }
			}
			#endregion

			#region Codecs and devices
			public string GetVidCodecsList() {
			    return JoinCodecs(NativeMethods.pjsua_vid_enum_codecs(), false);
			}

			/** "priority:codec;" for every audio codec but the text ones (T140 and its redundancy). */
			public string GetAudioCodecsListWithoutT140() {
			    return JoinCodecs(NativeMethods.pjsua_enum_codecs(), true);
			}

			private static string JoinCodecs(pjsua_codec_info[] list, bool withoutText) {
			    StringBuilder sb = new StringBuilder();
			    foreach (pjsua_codec_info ci in list)
			    {
			        if (!withoutText || !NativeMethods.IsTextCodec(ci.codec_id))
			        {
			            sb.Append(ci.priority).Append(':').Append(ci.codec_id).Append(';');
			        }
			    }
			    return sb.ToString();
			}

			public void SetVidCodecPriority(string codec, int priority) {
			    NativeMethods.pjsua_vid_codec_set_priority(codec, priority);
			}

			public void SetAudioCodecPriority(string codec, int priority) {
			    NativeMethods.pjsua_codec_set_priority(codec, priority);
			}

			private static string JoinDevices(string[] names) {
			    StringBuilder sb = new StringBuilder();
			    for (int i = 0; i < names.Length; i++)
			    {
			        sb.Append(i).Append(':').Append(names[i]).Append(';');
			    }
			    return sb.ToString();
			}

			public string EnumVideoDevices() {
			    return JoinDevices(NativeMethods.pjsua_vid_enum_devs());
			}

			public string EnumAudioInDevices() {
			    return JoinDevices(NativeMethods.pjsua_enum_aud_devs());
			}

			public string EnumAudioOutDevices() {
			    return JoinDevices(NativeMethods.pjsua_enum_aud_devs());
			}

			public void SetAudioInID(int newID) {
			    if (NativeMethods.pjsua_set_snd_dev(newID, audioOutID) == PJ_SUCCESS)
			    {
			        audioInID = newID;
			    }
			}

			public void SetAudioOutID(int newID) {
			    if (NativeMethods.pjsua_set_snd_dev(audioInID, newID) == PJ_SUCCESS)
			    {
			        audioOutID = newID;
			    }
			}
			#endregion

			#region Video
			/** Opens the window of the call's incoming video (0 = ok); no stand-in call carries video. */
			public int InitVideoWindow(int call_id, bool incoming) {
			    // The incoming flag is ignored in this stub; only the video-enabled setting and
			    // whether the engine knows a window for the call decide the result.
			    return (vidEnabled_ && NativeMethods.pjsua_call_get_vid_win(call_id) >= 0) ? PJ_SUCCESS : NativeMethods.PJ_ENOTFOUND;
			}

			public int StopVideo(int call_id, string callId, bool ended) {
			    // In this stub ended is ignored and the result is always PJ_SUCCESS; the only
			    // effect is the stopVideoDelegate call, made only when the call has a video
			    // window.
			    if (NativeMethods.pjsua_call_get_vid_win(call_id) >= 0 && stopVideoDelegate != null)
			    {
			        stopVideoDelegate(callId, GetVidWinList());
			    }
			    return PJ_SUCCESS;
			}

			/** Offers video to the remote party (re-INVITE); the answer comes as a media event. */
			public void StartVideoTransmition(int call_id) {
			    NativeMethods.pjsua_call_set_vid_strm(call_id);
			}

			public void PauseOrResumeLocalVideoTransmit(bool paused, bool incoming) {
			    // This stub only stores the paused flag; incoming is ignored and no stream of any
			    // call is touched here.
			    localVideoPaused = paused;
			}

			public void StartVideoPreview() {
			    StartVideoPreview(webcamID, true);
			}

			/** Starts the camera preview; a preview window, when there is one, is announced by localCameraPreviewConfigChangedDelegate. */
			public void StartVideoPreview(int dev_id, bool notify) {
			    if (NativeMethods.pjsua_vid_preview_start(dev_id) != PJ_SUCCESS)
			    {
			        return;
			    }
			    webcamID = dev_id;
			    previewActive = true;
			    if (NativeMethods.pjsua_vid_preview_get_win(dev_id) >= 0 && notify && localCameraPreviewConfigChangedDelegate != null)
			    {
			        localCameraPreviewConfigChangedDelegate(prevWndHandler);
			    }
			}

			public void StopVideoPreview() {
			    if (previewActive)
			    {
			        NativeMethods.pjsua_vid_preview_stop(webcamID);
			        previewActive = false;
			    }
			}

			public List<IntPtr> GetVidWinList() {
			    last_vid_list_mutex.WaitOne();
			    List<IntPtr> ret = new List<IntPtr>(last_vid_list);
			    last_vid_list_mutex.ReleaseMutex();
			    return ret;
			}

			public int GetWebcamID() {
			    return webcamID;
			}

			public void SetWebcamID(int newID) {
			    if (previewActive && newID != webcamID)
			    {
			        StopVideoPreview();
			        StartVideoPreview(newID, true);
			    }
			    webcamID = newID;
			}

			public string getVidQuality() {
			    return vidQuality;
			}

			public void setVidQuality(string newQuality) {
			    // Only the name is stored here; vidBandwidth keeps the value taken at construction
			    // from the H.264 format for "CIF" until setVidBandwidth changes it.
			    vidQuality = newQuality;
			}

			public int getVidFPS() {
			    return vidFPS;
			}

			public void setVidFPS(int newFPS) {
			    // Only the number is stored here; nothing in this method passes it to the engine.
			    vidFPS = newFPS;
			}

			public int getVidBandwidthInKbps() {
			    return vidBandwidth / 1000;
			}

			public void setVidBandwidth(int newBandwidth) {
			    vidBandwidth = newBandwidth;
			}
			#endregion

			#region Recording and players
			/// <summary>
			/// Records the call and the local microphone into fileName; recId -1 creates the
			/// recorder, another id adds the call to that one. Returns the recorder id or -1.
			/// </summary>
			public int RecordStart(int call_id, int recId, string fileName, bool video, bool preview) {
			    // In this stub video and preview are ignored: only audio goes to the recorder,
			    // from the call's port (when it has one) and from slot 0.
			    if (recId < 0 && NativeMethods.pjsua_recorder_create(fileName, out recId) != PJ_SUCCESS)
			    {
			        InternalLog(1, "Unable to record into " + fileName);
			        return -1;
			    }
			    int recSlot = NativeMethods.pjsua_recorder_get_conf_port(recId);
			    int callSlot = NativeMethods.pjsua_call_get_conf_port(call_id);
			    if (callSlot >= 0)
			    {
			        NativeMethods.pjsua_conf_connect(callSlot, recSlot);
			    }
			    NativeMethods.pjsua_conf_connect(0, recSlot);
			    return recId;
			}

			/** Takes the call off the recorder; with disconnect the microphone too. */
			public void RecordStop(int call_id, int recId, bool video, bool disconnect) {
			    // The video flag is ignored in this stub; only the audio links made by RecordStart
			    // are undone.
			    int recSlot = NativeMethods.pjsua_recorder_get_conf_port(recId);
			    if (recSlot < 0)
			    {
			        return;
			    }
			    int callSlot = NativeMethods.pjsua_call_get_conf_port(call_id);
			    if (callSlot >= 0)
			    {
			        NativeMethods.pjsua_conf_disconnect(callSlot, recSlot);
			    }
			    if (disconnect)
			    {
			        NativeMethods.pjsua_conf_disconnect(0, recSlot);
			    }
			}

			public void RecordDestroy(int recId) {
			    NativeMethods.pjsua_recorder_destroy(recId);
			}

			private void RecordStartNoCallThread() {
			    int recId;
			    if (NativeMethods.pjsua_recorder_create(recordNoCallFileName, out recId) != PJ_SUCCESS)
			    {
			        InternalLog(1, "Unable to record into " + recordNoCallFileName);
			        return;
			    }
			    NativeMethods.pjsua_conf_connect(0, NativeMethods.pjsua_recorder_get_conf_port(recId));
			    isRecordingNoCall = true;
			    while (isRecordingNoCall && !destroyed)
			    {
			        Thread.Sleep(QUEUE_POLL_MS);
			    }
			    NativeMethods.pjsua_recorder_destroy(recId);
			}

			/// <summary>
			/// Plays a WAV file to the sound device and returns the player id (-1 if it cannot be
			/// played). Its end comes through on_wavplayerEof_callback and WavPlayEnded.
			/// </summary>
			public unsafe int WAVfilePlay(string fileName) {
			    int player_id;
			    if (NativeMethods.pjsua_player_create(fileName, 0, out player_id) != PJ_SUCCESS)
			    {
			        InternalLog(3, "Unable to play " + fileName);
			        return -1;
			    }
			    wavPlayerEof_Data* data = (wavPlayerEof_Data*)NativeMethods.malloc((uint)sizeof(wavPlayerEof_Data));
			    data->player_id = player_id;
			    data->conference_id = NativeMethods.pjsua_player_get_conf_port(player_id);
			    NativeMethods.pjsua_player_set_eof_cb2(player_id, data, on_wavplayerEof_callback);
			    NativeMethods.pjsua_conf_connect(data->conference_id, 0);
			    return player_id;
			}

			public void AviAnswerAddFile(string fileName) {
			    // Only the file name is kept and the player flag set; no file is opened or checked
			    // here, so IsAviAnswerActive can be true for a file that does not exist.
			    aviAnswerFile = fileName;
			    InitAviPlayerDev();
			}

			public void AviAnswerSetActive(bool active) {
			    aviAnswerActive = active;
			}

			public bool IsAviAnswerActive() {
			    return aviAnswerActive && aviPlayerDev && !String.IsNullOrEmpty(aviAnswerFile);
			}

			public void InitAviPlayerDev() {
			    // This stub only sets a flag; no player device is created.
			    aviPlayerDev = true;
			}

			public void DestroyAviPlayerDev() {
			    // This stub only clears the flag and the stored file name; there is no device to
			    // release.
			    aviPlayerDev = false;
			    aviAnswerFile = null;
			}
			#endregion

			#region Messages
			private void ThreadMessageStart() {
			    while (!destroyed)
			    {
			        thread_sms_message mes = null;
			        lock (mesQueue)
			        {
			            if (mesQueue.Count > 0)
			            {
			                mes = mesQueue.Dequeue();
			            }
			        }
			        if (mes == null)
			        {
			            Thread.Sleep(QUEUE_POLL_MS);
			            continue;
			        }
			        ThreadMessageProcess(mes);
			    }
			}

			private void ThreadSendMessageStart() {
			    RegisterThread();
			    while (!destroyed)
			    {
			        thread_sms_send_message sendMe = null;
			        lock (messSendQueue)
			        {
			            if (messSendQueue.Count > 0)
			            {
			                sendMe = messSendQueue.Dequeue();
			            }
			        }
			        if (sendMe == null)
			        {
			            Thread.Sleep(QUEUE_POLL_MS);
			            continue;
			        }
			        SendRequest("MESSAGE", sendMe.message, sendMe.uri, sendMe.destIndex, sendMe.myToken, sendMe.acc_id);
			    }
			}

			private void ThreadNotifyStart() {
			    Thread.CurrentThread.IsBackground = true;
			    while (!destroyed)
			    {
			        string line = null;
			        lock (notifyQueue)
			        {
			            if (notifyQueue.Count > 0)
			            {
			                line = notifyQueue.Dequeue();
			            }
			        }
			        if (line == null)
			        {
			            Thread.Sleep(QUEUE_POLL_MS);
			            continue;
			        }
			        ThreadNotifyProcess(line);
			    }
			}

			/** Sends a request outside a call; a failure to send completes it at once with the error. */
			private void SendRequest(string method, string body, string uri, int destIndex, int myToken, int acc_id) {
			    string request_call_id;
			    string dest = JoinWholeUri(uri, destIndex, acc_id);
			    int status = (dest == null) ? NativeMethods.PJ_EINVAL
			        : NativeMethods.pjsua_acc_send_request(acc_id, dest, method, body, myToken, out request_call_id);
			    if (status != PJ_SUCCESS)
			    {
			        InternalLog(1, "Unable to send " + method + " to " + uri + ": " + status);
			        if (chatMessageFinished != null)
			        {
			            chatMessageFinished(null, myToken, "Error " + status);
			        }
			    }
			}

			/** Final answer to a MESSAGE or INFO: an empty result means delivered. */
			public void on_request_status(int acc_id, string to, string method, int token, pjsip_status_code status, string reason, string request_call_id) {
			    InternalLog(5, method + " to " + to + ": " + (int)status + " " + reason);
			    if (chatMessageFinished != null)
			    {
			        chatMessageFinished(request_call_id, token, ((int)status / 100 == 2) ? "" : reason);
			    }
			}

			/** A server command (SIPLINK_COMMAND) as a MESSAGE to the account's own address on the server. */
			private void sendMESSAGE(string message) {
			    if (accConfig[0] == null)
			    {
			        InternalLog(3, "No account to send " + message);
			        return;
			    }
			    sendSMS(message, accConfig[0].userName, -1, -1, 0);
			}

			public void sendINFO(string message, string uri, int destIndex, int myToken, int acc_id) {
			    SendRequest("INFO", message, uri, destIndex, myToken, acc_id);
			}

			/** A MESSAGE inside the call (real-time text over SIP). */
			public void sendSipIM(string message, int call_id) {
			    int status = NativeMethods.pjsua_call_send_request(call_id, "MESSAGE", message);
			    if (status != PJ_SUCCESS)
			    {
			        InternalLog(3, "Unable to send IM on call " + call_id + ": " + status);
			    }
			}

			public void sendAlert(int call_id) {
			    NativeMethods.pjsua_call_send_request(call_id, "INFO", "Alert");
			}

			public void SetActiveChatCallId(int call_id) {
			    activeChatCallId = call_id;
			}

			public void SetRtChatMode(ChatRealTimeModeE mode) {
			    rtChatMode = mode;
			}

			/** Real-time text over SIP: chosen, and the chat call is answered. */
			public bool IsRtSipChatSupported() {
			    return rtChatMode == ChatRealTimeModeE.rtcSIP && IsChatCallConfirmed();
			}

			/** Real-time text over RTP (T.140): chosen, its codec enabled and the chat call answered. */
			public bool IsRtRtpChatSupported() {
			    return rtChatMode == ChatRealTimeModeE.rtcRTP && IsChatCallConfirmed()
			        && NativeMethods.pjsua_codec_get_priority("T140") > 0;
			}

			private bool IsChatCallConfirmed() {
			    pjsua_call_info ci;
			    return activeChatCallId >= 0 && NativeMethods.pjsua_call_get_info(activeChatCallId, out ci) == PJ_SUCCESS
			        && ci.state == pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED;
			}
			#endregion
		}
}
