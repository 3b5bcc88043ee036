/*
 * Requests voicemail data from the vm endpoint, sending the login name and password in the request
 * fields. The request is authorised with the shared USER and PASSWORD values. The JSON reply is
 * parsed into a VMdata.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataGetVoicemail : WebApiDataBaseString<VMdata>
    {
        protected string userName = "";
        protected string userPassword = "";

        public WebApiDataGetVoicemail(string Login, string userName, string userPassword)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
        }

		protected override string getUrl()
		{
			return SERVER + "vm.ashx";
		}

        /// <summary>
        /// The shared USER and PASSWORD values authorise the call, while the user's own name and
        /// password travel in the body.
        /// </summary>
        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

        /*
         * "l":"<login>",
	"p":"<password>"
         */
		protected override string getData()
		{
            // Only two fields are sent, with no action or method key.
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("l", this.userName);
            d.Add("p", this.userPassword);
            return CreateGeneric(d);
		}

        protected override void processResult(string resultBody, out WebApiResWrapper<VMdata> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<VMdata>();
            try
            {
                // The result is ResCode 200 with the parsed VMdata, or ResCode 0 after a logged
                // deserialisation exception.
                VMdata voicemail = JsonConvert.DeserializeObject<VMdata>(resultBody);
                resultWrapper.ResData = voicemail;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataGetVoicemail, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }       
	}    
}
