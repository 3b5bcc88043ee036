namespace SipEngine
{
   /// <summary>
   /// One offline message of the server's "SMS messages" reply (fields are filled by reference
   /// while parsing).
   /// </summary>
   public class sms_message
   {
      public string id_sms;
      public string display_name;
      public string from_number;
      public string to_number;
      public string delivery_time;
      public string sms_text;
   }
}
