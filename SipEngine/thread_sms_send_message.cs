namespace SipEngine
{
    /// <summary>
    /// Class thread_sms_send_message informations about message payload which should be inserted in queue for sending.
    /// </summary>
	public class thread_sms_send_message
	{
		
		/// <summary>
		/// Strings start empty and numbers zero, so no field of a new instance is null.
		/// </summary>
		public thread_sms_send_message()
		{
			this.message = "";
			this.uri = "";
			this.destIndex = 0;
			this.myToken = 0;
			this.acc_id = 0;
		}
		
		public string message;
		
		public string uri;

        public int destIndex;

        public int myToken;

        public int acc_id;
	}
}
