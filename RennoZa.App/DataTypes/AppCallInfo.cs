/*
 * Holds an application-side snapshot of one SIP call, filled from the engine's PjsuaCallInfo and
 * copied between snapshots. copyAppCallInfo brings in engine state, pulls the display name out of
 * remote_info, fills in remote media counts from active media and records when the call first
 * connected. CopyTo duplicates a snapshot into an existing instance, keeping the earliest connect
 * time. Each instance owns an AppCallState and an AppCallChange bound to itself, and comparing two
 * snapshots lets the AppCallChange decide which actions are needed. The class also offers a
 * case-insensitive string comparer, a text dump for logs and minimal ISerializable support.
 */
using System;

using System.Collections.Generic;

using System.Runtime.Serialization;

using RennoZa.App.Enums;

using SipEngine;

using RennoZa.Common;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;
using RennoZa.Common.Contacts;

namespace RennoZa.App.DataTypes
{
    /// <summary>
    /// Most fields are public and written directly by the copy methods; media and setting are
    /// internal engine-shaped structures.
    /// </summary>
    public class AppCallInfo : ISerializable, IEqualityComparer<string>
    {
        /// <summary>
        /// The creation time is set when the object is built and is never copied, so each copy
        /// keeps its own creation time.
        /// </summary>
        private DateTime creation_time = DateTime.Now;
        /// <summary>
        /// Stays at the default DateTime (year 1) until the call connects; the code uses a year
        /// check against 1000 to tell an unset value from a real one.
        /// </summary>
        private DateTime connect_time;

        public int id;
        public int role;
        public int acc_id;
        public string local_info;
        public string local_contact;
        public string remote_info;
        public string remote_display_name;
        public string remote_contact;
        public string call_id;
        public string SelectedAudioCodec = "NONE";
        public string SelectedVideoCodec = "NONE";
        public ChatRealTimeModeE SelectedChatType;
        internal PjsuaCallSetting setting;
        public pjsip_inv_state state;
        public string state_text;
        public int last_status;
        public string last_status_text;
        public int media_status;
        public int media_dir;
        public int conf_slot;

        public int media_cnt;
        /// <summary>
        /// Pre-filled to the engine's maximum media count by the constructor, so the copy loops can
        /// write media[i] directly instead of adding entries.
        /// </summary>
        internal List<PjsuaMedia> media;

        public bool rem_offerer;
        public int rem_aud_cnt;
        public int rem_vid_cnt;

        public long ChatCharactersSent;
        public long ChatCharactersReceived;
        public long audioBytesSent = 0;
        public long audioBytesReceived = 0;
        public long videoBytesSent = 0;
        public long videoBytesReceived = 0;
        public string tmId = "0";
        public RecordingDataItem rec;

        public bool IsNew;
        public bool IsOutgoingWithVideo;
        public bool IsIncomingWithVideo;
        public bool IsStartCaptured;
        public bool reqIncoming;
        public bool reqCallState;
        public bool reqMediaState;
        public bool reqRxOffer;


        public string name;
        public string domain;
        public string longName;
        public string dispName;

        /// <summary>
        /// currState and contact are left out of XML serialization; needAction is not.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public AppCallState currState;
        public AppCallChange needAction;
        [System.Xml.Serialization.XmlIgnore]
        public Contact contact;

        /// <summary>
        /// Creates the media slots, the call setting and the state and action objects, each bound
        /// to this instance, so that none of them is null when the copy methods run.
        /// </summary>
        public AppCallInfo()
        {
            media = new List<PjsuaMedia>();

            // The copy loops index media by the source's count, so they rely on the source having
            // no more entries than this maximum.
            int media_num = PjsuaCallInfo.getMediaMax();
            for (int i = 0; i < media_num; i++)
            {
                media.Add(new PjsuaMedia());
            }

            setting = new PjsuaCallSetting();
            currState = new AppCallState(this);
            needAction = new AppCallChange(this);
        }

        public DateTime Creation_time
        {
            get { return creation_time; }
        }

        public DateTime Connect_time
        {
            get { return connect_time; }
        }

        /// <summary>
        /// Measures from connect time once it is set, and from creation time before that. Example:
        /// created at 10:00, connected at 10:00:20, read at 10:01 gives 40 seconds; unconnected,
        /// the same read gives 60 seconds.
        /// </summary>
        public TimeSpan Show_time
        {
            get
            {
                if (connect_time.Year > 1000)
                    return DateTime.Now - connect_time;
                return DateTime.Now - creation_time;
            }
        }

        /// <summary>
        /// Overwrites newACI with the engine's call data, translating enum states and splitting
        /// remote_info into name parts. remote_info must not be null, because the display-name
        /// search dereferences it.
        /// </summary>
        public static void copyAppCallInfo(PjsuaCallInfo oldPCI, ref AppCallInfo newACI)
        {
            newACI.id = oldPCI.id;
            newACI.role = oldPCI.role;
            newACI.acc_id = oldPCI.acc_id;
            newACI.local_info = oldPCI.local_info;
            newACI.local_contact = oldPCI.local_contact;
            newACI.remote_info = oldPCI.remote_info;
            newACI.remote_contact = oldPCI.remote_contact;
            newACI.call_id = oldPCI.call_id;

            // The display name is the text between the first two double quotes. The second search
            // starts just after the first quote, so for "\"Ann\" <sip:a@b>" start=0 and end=4,
            // giving "Ann".
            int startIndex = newACI.remote_info.IndexOf("\"");
            int endIndex = newACI.remote_info.IndexOf("\"", startIndex + 1);

            // If there is no quote, or only one, the display name is empty rather than a partial
            // string.
            if ((startIndex < 0) || (endIndex < 0))
            {
                newACI.remote_display_name = "";
            }
            else
            {
                newACI.remote_display_name = newACI.remote_info.Substring(startIndex + 1, endIndex - startIndex - 1);
            }


            // Only these four setting fields are carried over; newACI keeps its own setting
            // object.
            newACI.setting.flag = oldPCI.setting.flag;
            newACI.setting.req_keyframe_method = oldPCI.setting.req_keyframe_method;
            newACI.setting.aud_cnt = oldPCI.setting.aud_cnt;
            newACI.setting.vid_cnt = oldPCI.setting.vid_cnt;
            // The engine state is mapped through the translator because the engine and app enums
            // are different types.
            newACI.state = pjsip_inv_state_translator.translate(oldPCI.state);
            newACI.state_text = oldPCI.state_text;
            newACI.last_status = oldPCI.last_status;
            newACI.last_status_text = oldPCI.last_status_text;
            newACI.media_status = oldPCI.media_status;
            newACI.media_dir = oldPCI.media_dir;
            newACI.conf_slot = oldPCI.conf_slot;
            newACI.media_cnt = oldPCI.media_cnt;

            newACI.rem_aud_cnt = oldPCI.rem_aud_cnt;
            newACI.rem_vid_cnt = oldPCI.rem_vid_cnt;

            for (int i = 0; i < oldPCI.media.Count; i++)
            {
                newACI.media[i].index = oldPCI.media[i].index;
                newACI.media[i].type = oldPCI.media[i].type;
                newACI.media[i].dir = oldPCI.media[i].dir;
                newACI.media[i].status = oldPCI.media[i].status;
                newACI.media[i].conf_slot = oldPCI.media[i].conf_slot;
                newACI.media[i].win_in = oldPCI.media[i].win_in;
                newACI.media[i].cap_dev = oldPCI.media[i].cap_dev;

                // If the engine reports no remote audio, a count is derived from the media list
                // instead. Once it becomes 1 the == 0 check stops further increments, so the
                // derived count is at most 1: two active bidirectional audio streams still give 1.
                // Video below follows the same rule.
                if (newACI.rem_aud_cnt == 0)
                {
                    if ((oldPCI.media[i].type == (int)pjmedia_type.PJMEDIA_TYPE_AUDIO) && (oldPCI.media[i].status == (int)pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE) && (oldPCI.media[i].dir == (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING))
                    {
                        newACI.rem_aud_cnt++;
                    }
                }
                if (newACI.rem_vid_cnt == 0)
                {
                    if ((oldPCI.media[i].type == (int)pjmedia_type.PJMEDIA_TYPE_VIDEO) && (oldPCI.media[i].status == (int)pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE) && (oldPCI.media[i].dir == (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING))
                    {
                        newACI.rem_vid_cnt++;
                    }
                }
            }
            // The connect time is stamped only the first time the call is seen connecting; later
            // updates leave it alone because the year is no longer below 1000.
            if (newACI.connect_time.Year < 1000)
            {
                if (newACI.state == pjsip_inv_state.PJSIP_INV_STATE_CONNECTING)
                {
                    newACI.connect_time = DateTime.Now;
                }
            }

            newACI.rem_offerer = oldPCI.rem_offerer;

            // Any recording data is dropped on each engine refresh.
            newACI.rec = null;
            newACI.IsNew = oldPCI.isNew;
            newACI.IsOutgoingWithVideo = oldPCI.isOutgoingWithVideo;
            newACI.IsIncomingWithVideo = oldPCI.isIncomingWithVideo;
            newACI.reqIncoming = oldPCI.reqIncoming;
            newACI.reqCallState = oldPCI.reqCallState;
            newACI.reqMediaState = oldPCI.reqMediaState;
            newACI.reqRxOffer = oldPCI.reqRxOffer;

            // Parsing remote_info supplies the name, domain, longName and dispName parts.
            AccUri au = new AccUri(newACI.remote_info);

            newACI.name = au.name;
            newACI.domain = au.domain;
            newACI.longName = au.longName;
            newACI.dispName = au.dispName;

            newACI.audioBytesSent = oldPCI.audioBytesSent;
            newACI.audioBytesReceived = oldPCI.audioBytesReceived;
            newACI.videoBytesSent = oldPCI.videoBytesSent;
            newACI.videoBytesReceived = oldPCI.videoBytesReceived;

            newACI.SelectedAudioCodec = oldPCI.audioCodecActive;
            newACI.SelectedVideoCodec = oldPCI.videoCodecActive;
            // These two action flags come straight from the engine rather than from getActions.
            newACI.needAction.addToConference = oldPCI.addToConference;
            newACI.needAction.reject = oldPCI.reject;
        }

        /// <summary>
        /// Copies this snapshot into an existing instance, reusing its setting, media, state and
        /// action objects. creation_time is not copied.
        /// </summary>
        public void CopyTo(ref AppCallInfo newACI)
        {
            newACI.id = id;
            newACI.role = role;
            newACI.acc_id = acc_id;
            newACI.local_info = local_info;
            newACI.local_contact = local_contact;
            newACI.remote_info = remote_info;
            newACI.remote_display_name = remote_display_name;
            newACI.remote_contact = remote_contact;
            newACI.call_id = call_id;
            // The recording is deep-copied into an existing or newly created item; if this
            // snapshot has none, the target's recording is left unchanged.
            if (this.rec != null)
            {
                if (newACI.rec == null)
                {
                    newACI.rec = new RecordingDataItem();
                }
                this.rec.CopyTo(newACI.rec);
            }

            newACI.setting.flag = this.setting.flag;
            newACI.setting.req_keyframe_method = this.setting.req_keyframe_method;
            newACI.setting.aud_cnt = this.setting.aud_cnt;
            newACI.setting.vid_cnt = this.setting.vid_cnt;
            newACI.state = this.state;
            newACI.state_text = this.state_text;
            newACI.last_status = this.last_status;
            newACI.last_status_text = this.last_status_text;
            newACI.media_status = this.media_status;
            newACI.media_dir = this.media_dir;
            newACI.conf_slot = this.conf_slot;
            newACI.media_cnt = this.media_cnt;
            // Keeps the earliest known connect time. Example: the target holds 10:05 and this
            // holds 10:02, so the target becomes 10:02; a target holding 10:01 is left as it is;
            // an unset source changes nothing.
            if (this.connect_time.Year > 1000)
            {
                if ((newACI.connect_time.Year < 1000) || (newACI.connect_time > this.connect_time))
                {
                    newACI.connect_time = new DateTime(this.connect_time.Ticks);
                }
            }

            newACI.rem_aud_cnt = this.rem_aud_cnt;
            newACI.rem_vid_cnt = this.rem_vid_cnt;

            // The same at-most-one fallback as in copyAppCallInfo applies here, reading this
            // snapshot's media but checking the target's already-copied counts.
            for (int i = 0; i < this.media.Count; i++)
            {
                newACI.media[i].index = this.media[i].index;
                newACI.media[i].type = this.media[i].type;
                newACI.media[i].dir = this.media[i].dir;
                newACI.media[i].status = this.media[i].status;
                newACI.media[i].conf_slot = this.media[i].conf_slot;
                newACI.media[i].win_in = this.media[i].win_in;
                newACI.media[i].cap_dev = this.media[i].cap_dev;

                if (newACI.rem_aud_cnt == 0)
                {
                    if ((media[i].type == (int)pjmedia_type.PJMEDIA_TYPE_AUDIO) && (media[i].status == (int)pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE) && (media[i].dir == (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING))
                    {
                        newACI.rem_aud_cnt++;
                    }
                }
                if (newACI.rem_vid_cnt == 0)
                {
                    if ((media[i].type == (int)pjmedia_type.PJMEDIA_TYPE_VIDEO) && (media[i].status == (int)pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE) && (media[i].dir == (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING))
                    {
                        newACI.rem_vid_cnt++;
                    }
                }
            }

            newACI.rem_offerer = this.rem_offerer;
            newACI.IsNew = this.IsNew;
            newACI.IsOutgoingWithVideo = this.IsOutgoingWithVideo;
            newACI.IsIncomingWithVideo = this.IsIncomingWithVideo;
            newACI.IsStartCaptured = this.IsStartCaptured;
            newACI.reqIncoming = this.reqIncoming;
            newACI.reqCallState = this.reqCallState;
            newACI.reqMediaState = this.reqMediaState;
            newACI.reqRxOffer = this.reqRxOffer;

            newACI.name = name;
            newACI.domain = domain;
            newACI.longName = longName;
            newACI.dispName = dispName;

            // State and actions are copied into the target's own objects, which stay bound to the
            // target call.
            this.currState.CopyTo(ref newACI.currState);
            this.needAction.CopyTo(ref newACI.needAction);
            // The contact is shared by reference, not cloned.
            newACI.contact = this.contact;
            newACI.SelectedAudioCodec = this.SelectedAudioCodec;
            newACI.SelectedVideoCodec = this.SelectedVideoCodec;
            newACI.SelectedChatType = this.SelectedChatType;

            newACI.audioBytesSent = this.audioBytesSent;
            newACI.audioBytesReceived = this.audioBytesReceived;
            newACI.videoBytesSent = this.videoBytesSent;
            newACI.videoBytesReceived = this.videoBytesReceived;

            newACI.ChatCharactersSent = this.ChatCharactersSent;
            newACI.ChatCharactersReceived = this.ChatCharactersReceived;
        }


        #region IEqualityComparer Members

        /// <summary>
        /// Explicit implementation, reachable only through an IEqualityComparer&lt;string&gt;
        /// reference. Matching ignores case through ToUpperInvariant, and any null argument gives
        /// false.
        /// </summary>
        bool IEqualityComparer<string>.Equals(string x, string y)
        {
            if (x != null && y != null && x.ToUpperInvariant() == y.ToUpperInvariant())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Matches Equals by hashing the upper-cased string; null hashes to 0.
        /// </summary>
        int IEqualityComparer<string>.GetHashCode(string obj)
        {
            return obj == null ? 0 : obj.ToUpperInvariant().GetHashCode();
        }
        #endregion

        /// <summary>
        /// Builds a one-line "name:value; " dump for logging, with the media entries in braces.
        /// </summary>
        public override string ToString()
        {
            string result = "";

            result += "id:" + id + "; ";
            result += "role:" + role + "; ";
            result += "acc_id:" + acc_id + "; ";
            result += "local_info:" + local_info + "; ";
            result += "local_contact:" + local_contact + "; ";
            result += "remote_info:" + remote_info + "; ";
            result += "remote_display_name:" + remote_display_name + "; ";
            result += "remote_contact:" + remote_contact + "; ";
            result += "call_id:" + call_id + "; ";
            result += "SelectedAudioCodec:" + SelectedAudioCodec + "; ";
            result += "SelectedVideoCodec:" + SelectedVideoCodec + "; ";
            result += "state:" + state + "; ";
            result += "state_text:" + state_text + "; ";
            result += "last_status:" + last_status + "; ";
            result += "last_status_text:" + last_status_text + "; ";
            result += "media_status:" + media_status + "; ";
            result += "media_dir:" + media_dir + "; ";
            result += "conf_slot:" + conf_slot + "; ";
            result += "media_cnt:" + media_cnt + "; ";
            result += "media:{";
            // Only the first two media entries are printed, whatever media_cnt says.
            for (int i = 0; i < 2; i++)
            {
                result += (i == 0 ? "" : ",") + "[";
                result += "cap_dev:" + media[i].cap_dev + "; ";
                result += "conf_slot:" + media[i].conf_slot + "; ";
                result += "dir:" + media[i].dir + "; ";
                result += "index:" + media[i].index + "; ";
                result += "status:" + media[i].status + "; ";
                result += "type:" + media[i].type + "; ";
                result += "win_in:" + media[i].win_in;
                result += "]";
            }
            result += "};";
            result += "rem_offerer:" + rem_offerer + "; ";
            result += "rem_aud_cnt:" + rem_aud_cnt + "; ";
            result += "rem_vid_cnt:" + rem_vid_cnt + "; ";
            result += "IsNew:" + IsNew + "; ";
            result += "IsOutgoingWithVideo:" + IsOutgoingWithVideo + "; ";
            result += "IsIncomingWithVideo:" + IsIncomingWithVideo + "; ";
            result += "IsStartCaptured:" + IsStartCaptured + "; ";
            result += "reqIncoming:" + reqIncoming + "; ";
            result += "reqCallState:" + reqCallState + "; ";
            result += "reqMediaState:" + reqMediaState + "; ";
            result += "reqRxOffer:" + reqRxOffer + "; ";
            result += "name:" + name + "; ";
            result += "domain:" + domain + "; ";
            result += "longName:" + longName + "; ";
            result += "dispName:" + dispName + "; ";

            return result;
        }

        #region ISerializable Members
        /// <summary>
        /// Only id, role and acc_id are written, each under its field name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("id", id, typeof(string));
            info.AddValue("role", role, typeof(string));
            info.AddValue("acc_id", acc_id, typeof(string));

        }
        #endregion
    }
}
