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
  
        /// <summary>
        /// Blank lines do not affect numbering, so rtCall is 6 and rtVoicemail is 7.
        /// </summary>
        rtCall, 

        rtVoicemail
            
    }

}
