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
        CtRecording, //recordings

        // Kinds no member above stands for.
        deleted, //voicemail removed on the server
        Error, //call that ended in an error
        IncomingDeclined, //incoming call declined

        // Names used by RennoZa.App (history and voicemail updates).
        startchat = CtNotSpecified,
        outgoing = CtCallInitiation,
        missed = CtCallMissed,
        received = CtCallRecieved,
        dialed = CtCallDialed,
        unheard = CtVoicemailUnheard,
        heard = CtVoicemailOld,
        recorded = CtRecording,

        // Names used by the recents module (list, details and server sync).
        Setup = CtCallInitiation,
        Missed = CtCallMissed,
        MissedCall = CtCallMissed,
        Busy = CtCallNotAnswered,
        Failed = CtCallNotAnswered,
        FailedCall = CtCallNotAnswered,
        Incoming = CtCallRecieved,
        Incomming = CtCallRecieved,
        CallIn = CtCallRecieved,
        Outgoing = CtCallDialed,
        CallOut = CtCallDialed,
        VoicemailNew = CtVoicemailNew,
        VoiceMailNew = CtVoicemailNew,
        VoiceMessage = CtVoicemailNew,
        VoiceMailButNOSN = CtVoicemailUnheard,
        VoicemailOld = CtVoicemailOld,
        VoicemailIn = CtVoicemailOld,
        VoiceMailButNONB = CtVoicemailOld
    }
}
