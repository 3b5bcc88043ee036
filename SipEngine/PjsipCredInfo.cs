using System;

namespace SipEngine
{
 public class PjsipCredInfo
    {
        /**
        * Describes the credential to be sent for authentication:
        * realm, scheme, username, data type and data (password).
        */
        public String realm;
        public String scheme;
        public String username;
        public String authorization;
        public int data_type;
        public String data;
        public Object custom1;
        public Object custom2;
      
        /// <summary>
        /// Leaves every string and object null and data_type zero until callers fill the fields.
        /// </summary>
        public PjsipCredInfo()
        {
          
        }

    }
}
