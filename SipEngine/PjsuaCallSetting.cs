/*
 * Holds per-call settings: a flag value, the keyframe request method, and audio and video stream
 * counts. ToString renders them as semicolon-separated name=value pairs.
 */
using System;

namespace SipEngine
{
public class PjsuaCallSetting
{
            public int flag;
            public int req_keyframe_method;
            public int aud_cnt; /**< Number of audio streams. */
            public int vid_cnt; /**< Number of video streams. */

            override public String ToString()
            {
                String s = "";
                s = "flag=" + flag + "; req_keyframe_method=" + req_keyframe_method + "; aud_cnt=" + aud_cnt + "; vid_cnt=" + vid_cnt;
                return s;
            }
   }
}
