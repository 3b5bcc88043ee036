/*
 * Holds a snapshot of one SIP call: identities, state, media slots, remote stream counts, request
 * flags and byte counters. A new instance always owns a PjsuaCallSetting and getMediaMax()
 * preallocated PjsuaMedia slots. copyPjsuaCallInfo relies on these because it writes into the
 * target's existing objects rather than replacing them. getNewPjsuaCallInfo builds an instance
 * from a pjsua_call_info value through updatePjsuaCallInfo and then sets the caller-supplied
 * flags. ToString gives a one-line description of the call.
 */
using System;
using System.Collections.Generic;

namespace SipEngine
{
public partial class PjsuaCallInfo
   {
       
       /*** call ID */
       public int id;
       /*** call role (UAC or UAS) */
       public int role;       
       /*** Account used for this call */
       public int acc_id;       
       /*** Local URI and contact. */
       public String local_info;
       public String local_contact;
       /*** Remote URI and contact. */
       public String remote_info;
       public String remote_contact;
       /*** Dialog ID. */
       public String call_id;       

       /// <summary>
       /// Owned by the instance from construction; copyPjsuaCallInfo copies its fields into this
       /// object instead of swapping the reference.
       /// </summary>
       public PjsuaCallSetting setting;     
       /*** call state */
       public int state;
       public String state_text;
       /** call last status code */
       public int last_status;
       public String last_status_text;
       /*** media status */
       public int media_status;
       /*** media direction */
       public int media_dir;
       /*** call conference slot number */
       public int conf_slot;
       /** current media count */
       public int media_cnt;
       /// <summary>
       /// Always holds getMediaMax() entries after construction; unused slots keep the PjsuaMedia
       /// defaults of index -1 and NONE type.
       /// </summary>
       public List<PjsuaMedia> media;
    
       public bool rem_offerer;
       /** Number of audio in remote SDP offer/answer. */
       public int rem_aud_cnt;
       /** Number of video in remote SDP offer/answer. */
       public int rem_vid_cnt;

       /// <summary>
       /// copyPjsuaCallInfo carries isNew, the req* flags and the byte counters. It leaves the
       /// target's isOutgoingWithVideo, isIncomingWithVideo, addToConference, reject and
       /// *CodecActive values untouched.
       /// </summary>
       public bool isOutgoingWithVideo;
       public bool isIncomingWithVideo;
       public bool isNew;
       public bool addToConference;
       public bool reject;
       public bool reqIncoming;
       public bool reqCallState;
       public bool reqMediaState;
       public bool reqRxOffer;
       public int audioBytesSent;
       public int audioBytesReceived;
       public int videoBytesSent;
       public int videoBytesReceived;
       public String audioCodecActive;
       public String videoCodecActive;
       public String textCodecActive;

       public PjsuaCallInfo()
       {
           media = new List<PjsuaMedia>();
           // Preallocation is required because copyPjsuaCallInfo and ToString index media directly
           // without checking Count.
           for (int i = 0; i < getMediaMax(); i ++)
           {
               media.Add(new PjsuaMedia());
           }
           setting = new PjsuaCallSetting();
       }
       /// <summary>
       /// Get maximal media count of PjsuaCallInfo class.
       /// </summary>
       /// <returns>maximal media count of PjsuaCallInfo class</returns>
         public static int getMediaMax()
        {
            // This is the fixed size of the media list. The constructor fills to this count and
            // copyPjsuaCallInfo loops to it, so both source and target must hold at least 16
            // entries.
            return 16;
        }

        /// <summary>
        /// Copies call data from oldPCI into newPCI in place. Neither argument may be null, and
        /// newPCI.setting must exist, as it does for any constructed instance.
        /// </summary>
        public static void copyPjsuaCallInfo(PjsuaCallInfo oldPCI, PjsuaCallInfo newPCI)
        {            
            newPCI.id = oldPCI.id;
            newPCI.role = oldPCI.role;
            newPCI.acc_id = oldPCI.acc_id;
            newPCI.local_info = oldPCI.local_info;
            newPCI.local_contact = oldPCI.local_contact;
            newPCI.remote_info = oldPCI.remote_info;
            newPCI.remote_contact = oldPCI.remote_contact;
            newPCI.call_id = oldPCI.call_id;
            // The target's setting object is reused and its four fields are overwritten one by
            // one.
            newPCI.setting.flag = oldPCI.setting.flag;
            newPCI.setting.req_keyframe_method = oldPCI.setting.req_keyframe_method;
            newPCI.setting.aud_cnt = oldPCI.setting.aud_cnt;
            newPCI.setting.vid_cnt = oldPCI.setting.vid_cnt;
            newPCI.state = oldPCI.state;
            newPCI.state_text = oldPCI.state_text;
            newPCI.last_status = oldPCI.last_status;
            newPCI.last_status_text = oldPCI.last_status_text;
            newPCI.media_status = oldPCI.media_status;
            newPCI.media_dir = oldPCI.media_dir;
            newPCI.conf_slot = oldPCI.conf_slot;
            newPCI.media_cnt = oldPCI.media_cnt;
            newPCI.rem_aud_cnt = oldPCI.rem_aud_cnt;
            newPCI.rem_vid_cnt = oldPCI.rem_vid_cnt;
            for (int i = 0; i < getMediaMax(); i ++)
            {
                 newPCI.media[i].index = oldPCI.media[i].index;
                 newPCI.media[i].type = oldPCI.media[i].type;
                 newPCI.media[i].dir = oldPCI.media[i].dir;
                 newPCI.media[i].status = oldPCI.media[i].status;
                 newPCI.media[i].conf_slot = oldPCI.media[i].conf_slot;
                 newPCI.media[i].win_in = oldPCI.media[i].win_in;
                 newPCI.media[i].cap_dev = oldPCI.media[i].cap_dev;
                 // If the copied remote audio count is zero, it becomes 1 at the first slot that
                 // is active audio with both encoding and decoding. Later slots cannot raise it
                 // further because the test requires zero. Example: with old rem_aud_cnt 0, slot 0
                 // inactive and slot 1 active bidirectional audio, the result is 1.
                 if ((newPCI.rem_aud_cnt == 0) 
                    && (oldPCI.media[i].type == (int)pjmedia_type.PJMEDIA_TYPE_AUDIO)
                    && (oldPCI.media[i].status == (int)pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE)
                    && (oldPCI.media[i].dir == (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING)
                    )
                 {
                     newPCI.rem_aud_cnt ++;
                 }
                // The same rule applies to video: a copied nonzero rem_vid_cnt is kept, otherwise
                // the first active bidirectional video slot sets it to 1.
                if ((newPCI.rem_vid_cnt == 0) 
                    && (oldPCI.media[i].type == (int)pjmedia_type.PJMEDIA_TYPE_VIDEO)
                    && (oldPCI.media[i].status == (int)pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE)
                    && (oldPCI.media[i].dir == (int)pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING)
                    )
                 {
                     newPCI.rem_vid_cnt ++;
                 }
             }
             newPCI.rem_offerer = oldPCI.rem_offerer;
             newPCI.isNew = oldPCI.isNew;
             newPCI.reqIncoming = oldPCI.reqIncoming;
             newPCI.reqCallState = oldPCI.reqCallState;
             newPCI.reqMediaState = oldPCI.reqMediaState;
             newPCI.reqRxOffer = oldPCI.reqRxOffer;
             newPCI.audioBytesSent = oldPCI.audioBytesSent;
             newPCI.audioBytesReceived = oldPCI.audioBytesReceived;
             newPCI.videoBytesSent = oldPCI.videoBytesSent;
             newPCI.videoBytesReceived = oldPCI.videoBytesReceived;
         }
        
        /// <summary>
        /// Builds a fresh instance from pci via updatePjsuaCallInfo, then applies the given flags.
        /// reqIncoming and reject start false, while isIncomingWithVideo keeps its default of
        /// false.
        /// </summary>
        public static PjsuaCallInfo getNewPjsuaCallInfo(pjsua_call_info pci, Boolean isNewCall, Boolean addToConference, Boolean isOutgoingVithVideo)
        {
            PjsuaCallInfo ci = new PjsuaCallInfo();
            updatePjsuaCallInfo(pci, ci);
            ci.isNew = isNewCall;
            ci.isOutgoingWithVideo = isOutgoingVithVideo;
            ci.addToConference = addToConference;
            ci.reqIncoming = false;
            ci.reject = false;
            return ci;
        }

        /// <summary>
        /// Converts the Sipengine call info to short string
        /// </summary>
        /// <returns>Short description.</returns>
        override public String ToString()
        {
            String s = "";
            s = "id=" + id + "; role=" + role + "; acc_id=" + acc_id;
            s += "; local_info=" + local_info + "; local_contact=" + local_contact;
            s += "; remote_info=" + remote_info + "; remote_contact=" + remote_contact + "; call_id=" + call_id + "; ";
            s += setting.ToString();
            s += "; state=" + state + "; state_text" + state_text + "; last_status=" + last_status + "; last_status_text=" + last_status_text;
            s += "; media_status=" + media_status + "; media_dir=" + media_dir + "; conf_slot=" + conf_slot;
            // Only the first two media slots are printed, and each req* flag below appears by name
            // only when it is true.
            s += "; " + media[0].ToString();
            s += "; " + media[1].ToString();
            s += "; rem_aud_cnt=" + rem_aud_cnt + "; rem_vid_cnt=" + rem_vid_cnt;
            s += "; isNew" + isNew;
            if (reqIncoming)
            {
                s += "; reqIncoming";
            }
            if (reqCallState)
            {
                s += "; reqCallState";
            }
            if (reqMediaState)
            {
                s += "; reqMediaState";
            }
            if (reqRxOffer)
            {
                s += "; reqRxOffer";
            }
            s += "; audioBytesSent=" + audioBytesSent + "; audioBytesReceived=" + audioBytesReceived + "; videoBytesSent=" + videoBytesSent + "; videoBytesReceived=" + videoBytesReceived;

            return s;
        }
   }
}
