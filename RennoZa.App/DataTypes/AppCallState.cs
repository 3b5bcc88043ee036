/*
 * Holds a per-call snapshot of flags derived from an AppCallInfo: ringing, confirmed, ended, hold,
 * remote and local media, conference and mute, plus two volumes and a history record. The
 * constructor that takes a connection stores it and seeds a history entry keyed by its call id.
 * calculateFromConn then refreshes the flags from that connection, by one of two paths chosen by
 * the connection's request flag: invite state and media counts, or a scan of the media list.
 * CopyTo pushes the current values into another instance in place, and GetObjectData and ToString
 * flatten most flags into named values for serialization and logging.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RennoZa.Common.History;
using RennoZa.Common.DataTypes;
using RennoZa.Common;
using RennoZa.App.Enums;

namespace RennoZa.App.DataTypes
{
    /// <summary>
    /// All state fields are protected, so derived classes can set them directly without going
    /// through the public setters.
    /// </summary>
    public class AppCallState : ISerializable
    {
        /// <summary>
        /// The connection the flags are derived from. It stays null when the parameterless
        /// constructor is used, and then calculateFromConn changes nothing.
        /// </summary>
        private AppCallInfo conn;
        protected bool isNew;
        protected bool isIncoming;
        protected bool isRinging;
        protected bool hasRemoteRing;
        protected bool isConfirmed;
        protected bool isConnecting;
        protected bool isEnded;
        protected bool isEndingNow;
        protected bool isRemoteEnded;

        protected bool isInConference;
        protected bool wasInConference;
        protected bool firstInConference;
        protected bool isLocalHold;
        protected bool isRemoteHold;
        protected bool hasRemoteAudio;
        protected bool hasRemoteVideo;
        protected bool hasRemoteVideoActive;

        protected bool hasLocalAudio;
        protected bool isActiveAudio;
        protected bool isActiveVideo;
        protected bool isVideoAllowed;
        protected bool isMute;
        /// <summary>
        /// Both volumes start at 100, and the setters enforce no range. calculateFromConn never
        /// touches them, so they keep whatever a caller or CopyTo last set.
        /// </summary>
        protected int volume = 100;
        protected int micVolume = 100;
        protected bool isMerged;
        protected bool isAutoAnswered;
        protected bool hasOffererChanged;
        /// <summary>
        /// Created only by the connection constructor; with the parameterless constructor it stays
        /// null. CopyTo needs it to be non-null on both the source and the target.
        /// </summary>
        public HistoryDataItem historyEntry;

        public AppCallState()
        {

        }

        /// <summary>
        /// newConn must be non-null, because its call_id is read at once to key the new history
        /// entry. The flags stay at their defaults until calculateFromConn runs.
        /// </summary>
        public AppCallState(AppCallInfo newConn) 
        { 
            conn = newConn;
            historyEntry = new HistoryDataItem();
            historyEntry.Id = newConn.call_id;
        }

        public bool IsNew
        {
            get { return this.isNew; }
            set { isNew = value; }
        }

        public bool IsIncoming
        {
            get { return this.isIncoming; }
            set { this.isIncoming = value; }
        }

        public bool IsRinging
        {
            get { return this.isRinging; }
            set { this.isRinging = value; }
        }

        public bool HasRemoteRing
        {
            get { return this.hasRemoteRing; }
            set { this.hasRemoteRing = value; }
        }

        public bool IsConfirmed
        {
            get { return this.isConfirmed; }
            set { this.isConfirmed = value; }
        }

        public bool IsConnecting
        {
            get { return this.isConnecting; }
            set { this.isConnecting = value; }
        }

        public bool IsEnded
        {
            get { return this.isEnded; }
            set { this.isEnded = value; }
        }

        public bool IsEndingNow
        {
            get { return this.isEndingNow; }
            set { this.isEndingNow = value; }
        }
        public bool IsRemoteEnded
        {
            get { return this.isRemoteEnded; }
            set { this.isRemoteEnded = value; }
        }

        public bool IsInConference
        {
            get { return this.isInConference; }
            set { this.isInConference = value; }
        }

        public bool WasInConference
        {
            get { return this.wasInConference; }
            set { this.wasInConference = value; }
        }

        public bool FirstInConference
        {
            get { return this.firstInConference; }
            set { this.firstInConference = value; }
        }

        public bool IsLocalHold
        {
            get { return this.isLocalHold; }
            set { isLocalHold = value; }
        }

        public bool IsRemoteHold
        {
            get { return this.isRemoteHold; }
            set { this.isRemoteHold = value; }
        }

        public bool HasRemoteAudio
        {
            get { return this.hasRemoteAudio; }
            set { this.hasRemoteAudio = value; }
        }

        public bool HasRemoteVideo
        {
            get { return this.hasRemoteVideo; }
            set { this.hasRemoteVideo = value; }
        }

        public bool HasRemoteVideoActive
        {
            get { return this.hasRemoteVideoActive; }
            set { this.hasRemoteVideoActive = value; }
        }

        public bool HasLocalAudio
        {
            get { return this.hasLocalAudio; }
            set { this.hasLocalAudio = value; }
        }

        public bool IsActiveAudio
        {
            get { return this.isActiveAudio; }
            set { this.isActiveAudio = value; System.Console.WriteLine("AAAAAAAAAAAAAAAAAAAA2:" + this.isActiveAudio); }
        }

        public bool IsActiveVideo
        {
            get { return this.isActiveVideo; }
            set { this.isActiveVideo = value; }
        }

        public bool IsVideoAllowed
        {
            get { return this.isVideoAllowed; }
            set 
            {
                this.isVideoAllowed = value;
                System.Console.WriteLine("-----------------------------------------------------------IsVideoAllowed:" + this.isVideoAllowed);
            }
        }

        public bool IsMute
        {
            get { return this.isMute; }
            set { this.isMute = value; }
        }

        public int Volume
        {
            get { return this.volume; }
            set { this.volume = value; }
        }

        public int MicVolume
        {
            get { return this.micVolume; }
            set { this.micVolume = value; }
        }

        public bool IsMerged
        {
            get { return this.isMerged; }
            set { this.isMerged = value; }
        }

        public bool IsAutoAnswered
        {
            get { return this.isAutoAnswered; }
            set { this.isAutoAnswered = value; }
        }

        public bool HasOffererChanged
        {
            get { return this.hasOffererChanged; }
            set { this.hasOffererChanged = value; }
        }

        /// <summary>
        /// Overwrites the target's fields in place; the ref is never reassigned, so only the
        /// target's contents change. The connection reference is not copied. The history item goes
        /// through HistoryDataItem.CopyTo into the target's existing entry rather than sharing the
        /// source's object.
        /// </summary>
        public void CopyTo(ref AppCallState outACS)
        {
            outACS.isIncoming = isIncoming;
            outACS.isRinging = isRinging;
            outACS.hasRemoteRing = hasRemoteRing;
            outACS.isConfirmed = isConfirmed;
            outACS.isConnecting = isConnecting;
            outACS.isInConference = isInConference;
            outACS.isEnded = isEnded;
            outACS.isEndingNow = isEndingNow;
            outACS.isLocalHold = isLocalHold;
            outACS.isRemoteHold = isRemoteHold;
            outACS.hasRemoteAudio = hasRemoteAudio;
            outACS.hasRemoteVideo = hasRemoteVideo;
            outACS.hasRemoteVideoActive = hasRemoteVideoActive;
            outACS.hasLocalAudio = hasLocalAudio;
            outACS.isActiveAudio = isActiveAudio;
            System.Console.WriteLine("AAAAAAAAAAAAAAAAAAAA1:" + this.isActiveAudio);
            outACS.isActiveVideo = isActiveVideo;
            outACS.isRemoteEnded = isRemoteEnded;
            // Unlike its neighbours, this value goes through the IsVideoAllowed setter instead of
            // the field, so that setter's side effect also runs on the target.
            outACS.IsVideoAllowed = isVideoAllowed;
            outACS.isMute = isMute;
            outACS.volume = volume;
            outACS.micVolume = micVolume;
            outACS.isMerged = isMerged;
            outACS.isAutoAnswered = isAutoAnswered;
            outACS.hasOffererChanged = hasOffererChanged;
            outACS.isNew = isNew;
            historyEntry.CopyTo(outACS.historyEntry);
        }

        /// <summary>
        /// Recomputes the flags from conn and does nothing when conn is null. Depending on
        /// conn.reqCallState it rewrites either the invite-state flags or the media and hold flags.
        /// It leaves mute, volumes and the active-audio and active-video flags untouched.
        /// </summary>
        public void calculateFromConn()
        {
            if (conn == null)
                return;

            // hasLocalAudio and isVideoAllowed are set only while the call is new; after that they
            // keep their last value.
            isNew = conn.IsNew;
            if (isNew)
            {
                hasLocalAudio = true;
                isVideoAllowed = conn.IsOutgoingWithVideo;
            }
            // Count-based path: remote audio and video count as present when their counts are
            // above zero, and ringing, ended and confirmed come from the SIP invite state.
            if (conn.reqCallState)
            {
                hasRemoteAudio = (conn.rem_aud_cnt > 0);
                hasRemoteVideo = (conn.rem_vid_cnt > 0);
                IsIncoming = conn.rem_offerer;
                // Relies on the order of the invite-state enum: any state after NULL, up to and
                // including EARLY, counts as ringing. For example, CALLING or EARLY gives true,
                // while CONNECTING or CONFIRMED gives false.
                IsRinging = (conn.state != pjsip_inv_state.PJSIP_INV_STATE_NULL && conn.state <= pjsip_inv_state.PJSIP_INV_STATE_EARLY);
                // Reads HasRemoteAudio, so it must stay after the assignment above. A remote ring
                // needs a ringing state, the remote side as offerer, remote audio and a non-zero
                // media status.
                HasRemoteRing = ((conn.state != pjsip_inv_state.PJSIP_INV_STATE_NULL 
                    && conn.state <= pjsip_inv_state.PJSIP_INV_STATE_EARLY)
                    && conn.rem_offerer
                    && HasRemoteAudio
                    && conn.media_status > 0);

                // IsRemoteEnded is DISCONNECTED combined with the remote side having been the
                // offerer.
                IsEnded = (conn.state == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED);
                IsRemoteEnded = ((conn.state == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) && conn.rem_offerer == true);
                // IsConfirmed is only ever set to true here and never cleared, so it stays true
                // after the call leaves CONFIRMED, for example on DISCONNECTED.
                if (conn.state == pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED)
                {
                    IsConfirmed = true;
                }
            }
            else
            {
                // Media-scan path: the three remote flags are cleared first, so entries that have
                // left conn.media since the last call no longer count.
                this.hasRemoteAudio = false;
                this.hasRemoteVideo = false;
                this.hasRemoteVideoActive = false;
                for (int i = 0; i < conn.media.Count; i++)
                {
                    // Audio counts only when its direction shares a bit with encoding-decoding, so
                    // an audio entry with neither direction leaves hasRemoteAudio false.
                    if (pjmedia_type.PJMEDIA_TYPE_AUDIO == conn.media[i].type.translate()
                        && ((conn.media[i].dir.translate() & pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING) > 0))
                    {
                        this.hasRemoteAudio = true;
                    }
                    // Any video entry marks video as present, but it is active only with an
                    // encoding or decoding direction bit. Example: one audio entry that sends and
                    // receives, plus one video entry with no direction bit, gives hasRemoteAudio
                    // true, hasRemoteVideo true and hasRemoteVideoActive false.
                    if (pjmedia_type.PJMEDIA_TYPE_VIDEO == conn.media[i].type.translate())
                    {
                        this.hasRemoteVideo = true;
                        if ((conn.media[i].dir.translate() & pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING) > 0)
                        {
                            this.HasRemoteVideoActive = true;
                        }
                    }
                }
                // When the media list shows no video but the connection reports a remote video
                // count above zero, video is still flagged present but kept inactive.
                if (!this.hasRemoteVideo && conn.rem_vid_cnt > 0)
                {
                    this.hasRemoteVideo = true;
                    this.hasRemoteVideoActive = false;
                }
                // The hold flags are mutually exclusive: remote hold, local hold, or neither for
                // every other media status.
                pjsua_call_media_status mediaStatus = conn.media_status.translate();
                if (mediaStatus == pjsua_call_media_status.PJSUA_CALL_MEDIA_REMOTE_HOLD)
                {
                    this.isLocalHold = false;
                    this.isRemoteHold = true;
                }
                else if (mediaStatus == pjsua_call_media_status.PJSUA_CALL_MEDIA_LOCAL_HOLD)
                {
                    this.isLocalHold = true;
                    this.isRemoteHold = false;
                }
                else
                {
                    this.isRemoteHold = false;
                    this.isLocalHold = false;
                }
            }

            // These resets run on both paths, so any earlier true value from a setter or CopyTo is
            // lost on every recalculation.
            isInConference = false;
            wasInConference = false;
            firstInConference = false;
            hasOffererChanged = false;

            System.Console.WriteLine(conn.ToString());
        }

        /// <summary>
        /// Joins each label and value with no separator, for example IsNewTrueIsIncomingFalse.
        /// historyEntry and conn appear only as fixed type-name text.
        /// </summary>
        public override string ToString()
        {
            String sOut = "";
            sOut += "IsNew" + isNew;
            sOut += "IsIncoming" + isIncoming;
            sOut += "IsRinging" + isRinging;
            sOut += "IsInConference" + isInConference;
            sOut += "isEnded" + isEnded;
            sOut += "isLocalHold" + isLocalHold;
            sOut += "isRemoteHold" + isRemoteHold;
            sOut += "hasRemoteAudio" + hasRemoteAudio;
            sOut += "hasRemoteVideo" + hasRemoteVideoActive;
            sOut += "hasLocalAudio" + hasLocalAudio;
            sOut += "isActiveAudio" + isActiveAudio;
            sOut += "isActiveVideo" + isActiveVideo;
            sOut += "isVideoAllowed" + isVideoAllowed;
            sOut += "isMute" + isMute;
            sOut += "volume" + volume;
            sOut += "micVolume" + micVolume;
            sOut += "isMerged" + isMerged;
            sOut += "historyEntrytype HistoryDataItem";
            sOut += "conntype AppCallInfo";
            return sOut;
        }

        /// <summary>
        /// Writes one named entry per listed flag and volume. historyEntry and conn are written as
        /// fixed type-name strings rather than their contents, so they cannot be rebuilt from this
        /// data.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IsNew", this.isNew, typeof(string));
            info.AddValue("IsIncoming", this.isIncoming, typeof(string));
            info.AddValue("IsRinging", this.isRinging, typeof(string));
            info.AddValue("IsInConference", this.isInConference, typeof(string));
            info.AddValue("isEnded", this.isEnded, typeof(string));
            info.AddValue("isLocalHold", this.isLocalHold, typeof(string));
            info.AddValue("isRemoteHold", this.isRemoteHold, typeof(string));
            info.AddValue("hasRemoteAudio", this.hasRemoteAudio, typeof(string));
            info.AddValue("hasRemoteVideo", this.hasRemoteVideoActive, typeof(string));
            info.AddValue("hasLocalAudio", this.hasLocalAudio, typeof(string));
            info.AddValue("isActiveAudio", this.isActiveAudio, typeof(string));
            info.AddValue("isActiveVideo", this.isActiveVideo, typeof(string));
            info.AddValue("isVideoAllowed", this.isVideoAllowed, typeof(string));
            info.AddValue("isMute", this.isMute, typeof(string));
            info.AddValue("volume", this.volume, typeof(string));
            info.AddValue("micVolume", this.micVolume, typeof(string));
            info.AddValue("isMerged", this.isMerged, typeof(string));
            info.AddValue("historyEntry", "type HistoryDataItem", typeof(string));
            info.AddValue("conn", "type AppCallInfo", typeof(string));
        }

    }
}
