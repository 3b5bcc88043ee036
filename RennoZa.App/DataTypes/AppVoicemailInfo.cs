/*
 * Voicemail record whose start time and duration arrive as strings; the duration is parsed as
 * whole seconds, so "90" becomes 1:30.
 */
using System;

namespace RennoZa.App.DataTypes
{
    internal class AppVoicemailInfo
    {
        public String id;
        public String caller_ani;
        public String display_name;
        public String message_type;
        public DateTime message_start;
        public TimeSpan duration;

        public AppVoicemailInfo(String id, String caller_ani, String display_name, String message_type, String message_start, String duration)
        {
            this.id = id;
            this.caller_ani = caller_ani;
            this.display_name = display_name;
            this.message_type = message_type;

            // If either conversion fails, both fall back: the start becomes the current time and
            // the duration zero, even when the date parsed.
            try{
                this.message_start = Convert.ToDateTime(message_start);
                this.duration = new TimeSpan(0, 0, Convert.ToInt32(duration));

            }catch {
                this.message_start = DateTime.Now;
                this.duration = new TimeSpan(0, 0, 0);
            }
        }
    }
}
