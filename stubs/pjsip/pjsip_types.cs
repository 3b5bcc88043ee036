// Stand-in for the pjsip 2.x engine (pjlib, pjsip, pjmedia, pjsua-lib), which no package registry
// serves: the enums, structures and callback types of its C API that SipEngine and RennoZa.App use.
// Structures the code reads through pointers keep the 32-bit pjsip 2.x offsets it reads them at.
using System;
using System.Runtime.InteropServices;

#region enums

public enum pj_constants_
{
    PJ_SUCCESS = 0,
    PJ_TRUE = 1,
    PJ_FALSE = 0
}

public enum pjmedia_type
{
    PJMEDIA_TYPE_NONE,
    PJMEDIA_TYPE_AUDIO = 1,
    PJMEDIA_TYPE_VIDEO = 2,
    PJMEDIA_TYPE_APPLICATION
}

[Flags]
public enum pjmedia_dir
{
    PJMEDIA_DIR_NONE = 0,
    PJMEDIA_DIR_ENCODING = 1,
    PJMEDIA_DIR_CAPTURE = PJMEDIA_DIR_ENCODING,
    PJMEDIA_DIR_DECODING = 2,
    PJMEDIA_DIR_PLAYBACK = PJMEDIA_DIR_DECODING,
    PJMEDIA_DIR_RENDER = PJMEDIA_DIR_DECODING,
    PJMEDIA_DIR_ENCODING_DECODING = 3,
    PJMEDIA_DIR_CAPTURE_PLAYBACK = PJMEDIA_DIR_ENCODING_DECODING,
    PJMEDIA_DIR_CAPTURE_RENDER = PJMEDIA_DIR_ENCODING_DECODING
}

/** Invite session states, in the order pjsip defines them. */
public enum pjsip_inv_state
{
    PJSIP_INV_STATE_NULL,
    PJSIP_INV_STATE_CALLING,
    PJSIP_INV_STATE_INCOMING,
    PJSIP_INV_STATE_EARLY,
    PJSIP_INV_STATE_CONNECTING,
    PJSIP_INV_STATE_CONFIRMED,
    PJSIP_INV_STATE_DISCONNECTED
}

/// <summary>
/// This stub has no PJSUA_CALL_MEDIA_ERROR, unlike pjsua, which defines it after REMOTE_HOLD, so a
/// media status for failed media has no name here.
/// </summary>
public enum pjsua_call_media_status
{
    PJSUA_CALL_MEDIA_NONE,
    PJSUA_CALL_MEDIA_ACTIVE = 1,
    PJSUA_CALL_MEDIA_LOCAL_HOLD,
    PJSUA_CALL_MEDIA_REMOTE_HOLD
}

/// <summary>
/// This stub defines only seven status codes, unlike pjsip, whose pjsip_status_code also names many
/// others such as 183, 404 and 486, so a code missing here is still a valid value but has no name.
/// </summary>
public enum pjsip_status_code
{
    PJSIP_SC_TRYING = 100,
    PJSIP_SC_RINGING = 180,
    PJSIP_SC_OK = 200,
    PJSIP_SC_MOVED_TEMPORARILY = 302,
    PJSIP_SC_UNAUTHORIZED = 401,
    PJSIP_SC_REQUEST_TERMINATED = 487,
    PJSIP_SC_DECLINE = 603
}

/** The SWIG-style accessors of the enum values. */
public static class e_pjmedia_type
{
    public static int PJMEDIA_TYPE_NONE() { return (int)pjmedia_type.PJMEDIA_TYPE_NONE; }
    public static int PJMEDIA_TYPE_AUDIO() { return (int)pjmedia_type.PJMEDIA_TYPE_AUDIO; }
    public static int PJMEDIA_TYPE_VIDEO() { return (int)pjmedia_type.PJMEDIA_TYPE_VIDEO; }
    public static int PJMEDIA_TYPE_APPLICATION() { return (int)pjmedia_type.PJMEDIA_TYPE_APPLICATION; }
}

public static class e_pjmedia_dir
{
    public static int PJMEDIA_DIR_NONE() { return (int)pjmedia_dir.PJMEDIA_DIR_NONE; }
    public static int PJMEDIA_DIR_ENCODING() { return (int)pjmedia_dir.PJMEDIA_DIR_ENCODING; }
    public static int PJMEDIA_DIR_CAPTURE() { return (int)pjmedia_dir.PJMEDIA_DIR_CAPTURE; }
    public static int PJMEDIA_DIR_DECODING() { return (int)pjmedia_dir.PJMEDIA_DIR_DECODING; }
    public static int PJMEDIA_DIR_PLAYBACK() { return (int)pjmedia_dir.PJMEDIA_DIR_PLAYBACK; }
    public static int PJMEDIA_DIR_RENDER() { return (int)pjmedia_dir.PJMEDIA_DIR_RENDER; }
    public static int PJMEDIA_DIR_ENCODING_DECODING() { return (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING; }
    public static int PJMEDIA_DIR_CAPTURE_PLAYBACK() { return (int)pjmedia_dir.PJMEDIA_DIR_CAPTURE_PLAYBACK; }
    public static int PJMEDIA_DIR_CAPTURE_RENDER() { return (int)pjmedia_dir.PJMEDIA_DIR_CAPTURE_RENDER; }
}

public static class e_pjsip_inv_state
{
    public static int PJSIP_INV_STATE_NULL() { return (int)pjsip_inv_state.PJSIP_INV_STATE_NULL; }
    public static int PJSIP_INV_STATE_CALLING() { return (int)pjsip_inv_state.PJSIP_INV_STATE_CALLING; }
    public static int PJSIP_INV_STATE_INCOMING() { return (int)pjsip_inv_state.PJSIP_INV_STATE_INCOMING; }
    public static int PJSIP_INV_STATE_EARLY() { return (int)pjsip_inv_state.PJSIP_INV_STATE_EARLY; }
    public static int PJSIP_INV_STATE_CONNECTING() { return (int)pjsip_inv_state.PJSIP_INV_STATE_CONNECTING; }
    public static int PJSIP_INV_STATE_CONFIRMED() { return (int)pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED; }
    public static int PJSIP_INV_STATE_DISCONNECTED() { return (int)pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED; }
}

#endregion

#region structures read through pointers (32-bit pjsip 2.x offsets)

/** pjsua_acc_config; only the ICE part (ice_cfg_use, ice_cfg) is named. */
[StructLayout(LayoutKind.Explicit, Size = 1168)]
public struct pjsua_acc_config
{
    [FieldOffset(1136)] public int ice_cfg_use;
    [FieldOffset(1140)] public int enable_ice;
    [FieldOffset(1144)] public int ice_max_host_cands;
    [FieldOffset(1148)] public int ice_aggressive;
    [FieldOffset(1152)] public int ice_nominated_check_delay;
    [FieldOffset(1156)] public int ice_controlled_agent_want_nom_timeout;
    [FieldOffset(1160)] public int ice_no_rtcp;
    [FieldOffset(1164)] public int ice_always_update;
}

/** pjsip_rx_data; named: the message body (data, length) and its Content-Type header pointer. */
[StructLayout(LayoutKind.Explicit, Size = 4304)]
public struct pjsip_rx_data
{
    [FieldOffset(4252)] public int body_data;
    [FieldOffset(4256)] public int body_len;
    [FieldOffset(4300)] public int ctype_hdr;
}

/** pjsip_ctype_hdr; named: media.type (pointer, length). */
[StructLayout(LayoutKind.Explicit, Size = 56)]
public struct pjsip_ctype_hdr
{
    [FieldOffset(32)] public int media_type_ptr;
    [FieldOffset(36)] public int media_type_slen;
}

/** pj_timer_entry; id is 0 while the entry is not scheduled. */
[StructLayout(LayoutKind.Explicit, Size = 32)]
public struct pj_timer_entry
{
    [FieldOffset(0)] public int user_data;
    [FieldOffset(4)] public int id;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct pj_str_t
{
    public sbyte* ptr;
    public int slen;
}

/** User data of the WAV player end-of-file callbacks. */
[StructLayout(LayoutKind.Sequential)]
public struct wavPlayerEof_Data
{
    public int player_id;
    public int conference_id;
}

[StructLayout(LayoutKind.Sequential)]
public struct pjsua_call_setting
{
    public uint flag;
    public uint req_keyframe_method;
    public uint aud_cnt;
    public uint vid_cnt;
}

// Opaque structures, only ever handled through pointers.
public struct pj_timer_heap_t { }
public struct pjmedia_sdp_session { }
public struct pjmedia_port { }
public struct pjsua_srv_pres { }
public struct pjsua_msg_data { }
public struct pjsip_tx_data { }
public struct pjsip_evsub { }
public struct pjsip_hdr { }
public struct pjsip_msg_body { }
public struct pjsip_event { }

#endregion

#region structures passed by value (pj_str_t members as strings)

public struct pjsua_call_media_info
{
    public uint index;
    public pjmedia_type type;
    public pjmedia_dir dir;
    public pjsua_call_media_status status;
    /** stream.aud.conf_slot */
    public int conf_slot;
    /** stream.vid.win_in, stream.vid.cap_dev */
    public int win_in;
    public int cap_dev;
}

public struct pjsua_call_info
{
    public int id;
    /** 0 = UAC (placed here), 1 = UAS (answered here) */
    public int role;
    public int acc_id;
    public string local_info;
    public string local_contact;
    public string remote_info;
    public string remote_contact;
    public string call_id;
    public pjsua_call_setting setting;
    public pjsip_inv_state state;
    public string state_text;
    public pjsip_status_code last_status;
    public string last_status_text;
    public pjsua_call_media_status media_status;
    public pjmedia_dir media_dir;
    public int conf_slot;
    public uint media_cnt;
    /** PJMEDIA_MAX_SDP_MEDIA (16) entries, media_cnt of them in use */
    public pjsua_call_media_info[] media;
    public int rem_offerer;
    public uint rem_aud_cnt;
    public uint rem_vid_cnt;
}

public struct pjsua_codec_info
{
    public string codec_id;
    /** 0 = disabled, up to 255 */
    public int priority;
}

public struct pjsua_acc_info
{
    public int id;
    public int is_default;
    public string acc_uri;
    public int has_registration;
    public int expires;
    public pjsip_status_code status;
    public int reg_last_err;
    public string status_text;
    public int online_status;
    public string online_status_text;
}

#endregion

#region callbacks

public delegate void pjsua_on_reg_state(int acc_id);
public unsafe delegate void pjsua_on_call_state(int call_id, pjsip_event* e);
public delegate void pjsua_on_call_media_state(int call_id);
public unsafe delegate void pjsua_on_call_rx_offer(int call_id, pjmedia_sdp_session* offer, void* reserved, pjsip_status_code* code, pjsua_call_setting* opt);
public delegate void pjsua_on_dtmf_digit(int call_id, int digit);
public unsafe delegate void pjsua_on_incoming_subscribe(int acc_id, pjsua_srv_pres* srv_pres, int buddy_id, pj_str_t* from, pjsip_rx_data* rdata, pjsip_status_code* code, pj_str_t* reason, pjsua_msg_data* msg_data);
/** Final status of a request sent with pjsua_acc_send_request (token = its user data). */
public delegate void pjsua_on_request_status(int acc_id, string to, string method, int token, pjsip_status_code status, string reason, string request_call_id);
public unsafe delegate int pjsip_module_on_tx_request(pjsip_tx_data* tdata);
public unsafe delegate void pjsip_evsub_on_rx_notify(pjsip_evsub* sub, pjsip_rx_data* rdata, int* p_st_code, pj_str_t** p_st_text, pjsip_hdr* res_hdr, pjsip_msg_body** p_body);
public unsafe delegate void pj_timer_heap_callback(pj_timer_heap_t* timer_heap, pj_timer_entry* entry);
public unsafe delegate void pjmedia_wav_player_eof_cb2(pjmedia_port* port, void* usr_data);

/** pjsua_callback: the application's handlers, given to pjsua_init. */
public class pjsua_callback
{
    /// <summary>
    /// In this stub pjsua_callback is a class holding seven handler fields, unlike pjsua, where it
    /// is a structure with many more callbacks; a handler that pjsua defines but that is not listed
    /// here cannot be set through this type.
    /// </summary>
    public pjsua_on_reg_state on_reg_state;
    public pjsua_on_call_state on_call_state;
    public pjsua_on_call_media_state on_call_media_state;
    public pjsua_on_call_rx_offer on_call_rx_offer;
    public pjsua_on_dtmf_digit on_dtmf_digit;
    public pjsua_on_incoming_subscribe on_incoming_subscribe;
    public pjsua_on_request_status on_request_status;
}

#endregion
