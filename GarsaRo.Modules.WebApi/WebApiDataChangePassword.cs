/*
 * Sends a password change to the scp endpoint, authorised with the user's own name and password
 * rather than the shared USER and PASSWORD. getData builds the request fields and also stores the
 * new password in PreData. processResult reports success without reading the reply.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataChangePassword : WebApiDataBaseString<string>
    {
        protected string userName = "";
        protected string userPassword = "";
		private string oldPassword = "";
        private string newPassword = "";

		public WebApiDataChangePassword(string Login, string userName, string userPassword, string oldPassword, string newPassword)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
			
			this.oldPassword = oldPassword;
			this.newPassword = newPassword;
        }

        public string NewPassword
        {
            get
            {
                return this.newPassword;
            }

        }

		protected override string getUrl()
		{
			return SERVER + "scp.ashx";
		}

        /// <summary>
        /// This encodes the user's own credentials as Base64 "user:password", the form used by HTTP
        /// Basic authentication. For example, "bob" and "pw" become Base64 of "bob:pw".
        /// </summary>
        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", this.userName, this.userPassword)));
        }

		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();
            // The old password is sent as "op" only when it is non-empty, so a null or empty
            // oldPassword yields a request with only "np".
            if (!string.IsNullOrEmpty(this.oldPassword))
            {
                d.Add("op", this.oldPassword);
            }
            d.Add("np", this.newPassword);
            
            // PreData holds the new password under NEWPASS, separately from the request fields.
            Dictionary<string, string> preD = new Dictionary<string, string>();
            preD.Add("NEWPASS", this.newPassword);
            this.PreData = preD;

            return CreateGeneric(d);
		}

        /// <summary>
        /// The body is not read, so any reply that reaches this method is reported as ResCode 200
        /// with no ResData.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();
            resultWrapper.ResCode = 200;
        }
	}    
}
