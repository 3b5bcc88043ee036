/*
 * Classifies recent-list entries from rtUnknown 0 through rtVoicemail 7, then ChatSeparater 8,
 * with many alias names folded onto those values.
 */
using RennoZa.Common.History;

namespace RennoZa.Common.Recent.DataTypes
{
    public enum EnumRecentType
    {
        rtUnknown = 0,
        rtName,
        rtInfo,
        rtDate,
        rtChat,
        rtAtt,
  
        rtCall, 

        rtVoicemail,

        // Separator between chats; kept apart from every other kind.
        ChatSeparater,

        // Names used by the recents module.
        Name = rtName,
        /// <summary>
        /// Aliases share values, so direction is lost: MessageIncoming and MessageOutgoing both
        /// equal rtChat 4, and CallIncoming and CallOutgoing both equal rtCall 6. A switch can hold
        /// only one name per value.
        /// </summary>
        RecentSource = rtName,
        RecentInfo = rtInfo,
        Text = rtInfo,
        DateChange = rtDate,
        DateSeparater = rtDate,
        Message = rtChat,
        MESSAGG = rtChat,
        CHAT = rtChat,
        SMS = rtChat,
        MessageIncoming = rtChat,
        MessageOutgoing = rtChat,
        Attachment = rtAtt,
        IMAGE = rtAtt,
        Call = rtCall,
        CALL = rtCall,
        CallIncoming = rtCall,
        CallOutgoing = rtCall,
        VoiceMail = rtVoicemail,
        Voicemail = rtVoicemail,
        VOICEMAIL = rtVoicemail
            
    }

}
