using System;
namespace SipEngine
{
    /// <summary>
    /// Class thread_sms_message informations about messages which need to be processed by C# environment
    /// when new sms message is received.
    /// </summary>
	public class thread_sms_message
	{
		
		/// <summary>
		/// thread_sms_message constructor
		/// </summary>
		public thread_sms_message()
		{
			// All eight fields start as empty strings rather than null, so a field for a header
			// that is never filled still supports string members such as Length or Trim without a
			// null check.
			this.call_id = "";
			this.from = "";
			this.to = "";
			this.contact = "";
			this.mime_type = "";
			this.body = "";
            this.time = "";
            this.id = "";
        }
		
        /// <summary>
        /// Call-ID: header.
        /// </summary>
		public string call_id;
		/// <summary>
		/// From: header.
		/// </summary>
		public string from;
		/// <summary>
		/// To: header.
		/// </summary>
		public string to;
		/// <summary>
		/// Contact: header.
		/// </summary>
		public string contact;
		/// <summary>
		/// Content-Type: header.
		/// </summary>
		public string mime_type;
		/// <summary>
		/// Message body.
		/// </summary>
		public string body;
        /// <summary>
        /// Message time.
        /// </summary>
        public string time;
        /// <summary>
        /// Message Id.
        /// </summary>
        public string id;
	}
}
