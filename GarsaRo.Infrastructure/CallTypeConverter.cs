/*
 * Maps each history call type to the label shown in the recents details; a value with no case of
 * its own falls to the default and gets an empty string rather than an exception.
 */
using RennoZa.Common.History;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// The text shown for a call type in the recents details.
    /// </summary>
    public static class CallTypeConverter
    {
        public static string GetString(CallTypeE callType)
        {
            switch (callType)
            {
                case CallTypeE.CtCallInitiation: return "Calling";
                case CallTypeE.CtCallMissed: return "Missed call";
                case CallTypeE.CtCallNotAnswered: return "Not answered";
                case CallTypeE.CtCallRecieved: return "Incoming call";
                case CallTypeE.CtCallDialed: return "Outgoing call";
                case CallTypeE.CtVoicemailNew: return "New voicemail";
                // Unheard and old voicemails share one label, so only a new voicemail is told
                // apart in the text.
                case CallTypeE.CtVoicemailUnheard: return "Voicemail";
                case CallTypeE.CtVoicemailOld: return "Voicemail";
                case CallTypeE.CtRecording: return "Recording";
                default: return "";
            }
        }
    }
}
