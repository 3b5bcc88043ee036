using System;

namespace SipEngine
{
public class PjsuaAccInfo
    {
        public int id;
        public bool is_default;

     /** Account URI */
        public String acc_uri;

     /** Whether the account has registration. */
        public bool has_registration;
     /** Registration expiration. */
        public int expires;
     /** Registration status.	*/
        public int status;
     /** Last registration error code. A value of zero means the last 
       * operation was successful.	*/
        public int reg_last_err;
     /** Status text.	*/
        public String status_text;
     /** Online status.*/
        public bool online_status;
     /** Online status text.	*/
        public String online_status_text;

        /// <summary>
        /// Leaves strings null, flags false and numbers zero, so reg_last_err reads as success
        /// until assigned.
        /// </summary>
        public PjsuaAccInfo()
        {
        }
    }
}
