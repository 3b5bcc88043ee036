/*
 * Copies an engine call record field by field into the managed PjsuaCallInfo, casting the native
 * enum and unsigned fields to int. Every media slot of ci is rewritten each time, so no slot keeps
 * data from an earlier call state.
 */
using System;

namespace SipEngine
{
public partial class PjsuaCallInfo
   {
        /// <summary>
        /// Copies the engine's pjsua_call_info into ci. Media slots past media_cnt go back to their
        /// unassigned values; the request flags, video flags and codec names are left to the caller.
        /// </summary>
        public static void updatePjsuaCallInfo(pjsua_call_info pci, PjsuaCallInfo ci)
        {
            ci.id = pci.id;
            ci.role = pci.role;
            ci.acc_id = pci.acc_id;
            ci.local_info = pci.local_info;
            ci.local_contact = pci.local_contact;
            ci.remote_info = pci.remote_info;
            ci.remote_contact = pci.remote_contact;
            ci.call_id = pci.call_id;
            ci.setting.flag = (int)pci.setting.flag;
            ci.setting.req_keyframe_method = (int)pci.setting.req_keyframe_method;
            ci.setting.aud_cnt = (int)pci.setting.aud_cnt;
            ci.setting.vid_cnt = (int)pci.setting.vid_cnt;
            ci.state = (int)pci.state;
            ci.state_text = pci.state_text;
            ci.last_status = (int)pci.last_status;
            ci.last_status_text = pci.last_status_text;
            ci.media_status = (int)pci.media_status;
            ci.media_dir = (int)pci.media_dir;
            ci.conf_slot = pci.conf_slot;
            ci.media_cnt = (int)pci.media_cnt;
            // Runs over all getMediaMax slots, not just media_cnt; ci.media must hold that many
            // entries. For example, with media_cnt 1 after an update that had 2, slot 0 gets the
            // new media and slot 1 is reset.
            for (int i = 0; i < getMediaMax(); i++)
            {
                PjsuaMedia m = ci.media[i];
                if (i < pci.media_cnt)
                {
                    m.index = (int)pci.media[i].index;
                    m.type = (int)pci.media[i].type;
                    m.dir = (int)pci.media[i].dir;
                    m.status = (int)pci.media[i].status;
                    m.conf_slot = pci.media[i].conf_slot;
                    m.win_in = pci.media[i].win_in;
                    m.cap_dev = pci.media[i].cap_dev;
                }
                else
                {
                    // A fresh PjsuaMedia supplies the unassigned values, so they follow its own
                    // defaults.
                    PjsuaMedia unset = new PjsuaMedia();
                    m.index = unset.index;
                    m.type = unset.type;
                    m.dir = unset.dir;
                    m.status = unset.status;
                    m.conf_slot = unset.conf_slot;
                    m.win_in = unset.win_in;
                    m.cap_dev = unset.cap_dev;
                }
            }
            // The native integer flag becomes a bool: any nonzero value means the remote side made
            // the offer.
            ci.rem_offerer = (pci.rem_offerer != 0);
            ci.rem_aud_cnt = (int)pci.rem_aud_cnt;
            ci.rem_vid_cnt = (int)pci.rem_vid_cnt;
        }
   }
}
