/*
 * Defines an integer coordinate pair and PjsuaMedia, which describes one media slot of a call by
 * index, type, direction, status, conference slot, window and capture device. A new slot starts
 * unused, with -1 for the index and handles and NONE for type, direction and status.
 */
using System;

namespace SipEngine
{   
   public class Point
   {
      public int x;
      public int y;
      public Point(int x, int y)
      {
         this.x = x;
         this.y = y;
      }
   }

    public class PjsuaMedia
    {
        public int index;
        public int type;
        public int dir;
        public int status;
        public int conf_slot;
        public int win_in;
        public int cap_dev;

        public PjsuaMedia()
        {
            index = -1;
            type = (int)pjmedia_type.PJMEDIA_TYPE_NONE;
            dir = (int)pjmedia_dir.PJMEDIA_DIR_NONE;
            status = (int)pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE;
            conf_slot = -1;
            win_in = -1;
            cap_dev = -1;
        }
        override public String ToString()
        {
            string s;
            s = "type=" + type + "; dir=" + dir + "; status=" + status;
            s += "; conf_slot=" + conf_slot + "; win_in=" + win_in + "; cap_dev=" + cap_dev;
            return s;
        }
    }
}
