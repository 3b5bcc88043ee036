namespace RennoZa.Common.History
{
    public enum CallTypeE
    {
        CtAll = 0, //History View
        CtNotSpecified, 
        /// <summary>
        /// Call kinds take 2 to 6, voicemail kinds 7 to 9, and CtRecording 10.
        /// </summary>
        CtCallInitiation, //history
        CtCallMissed, //history
        CtCallNotAnswered, //history
        CtCallRecieved, //history
        CtCallDialed, //history
        CtVoicemailNew, //voicemail
        CtVoicemailUnheard, //voicemail
        CtVoicemailOld, //voicemail
        CtRecording //recordings
    }
}
