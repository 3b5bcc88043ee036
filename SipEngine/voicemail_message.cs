namespace SipEngine
{
   /// <summary>
   /// One voicemail entry of the server's "VoiceMail messages" reply (fields are filled by
   /// reference while parsing).
   /// </summary>
   public class voicemail_message
   {
      public string id;
      public string caller_ani;
      public string display_name;
      public string message_type;
      public string message_start;
      public string duration;
   }
}
