/*
 * Asks the balancing endpoint for a server list and turns the JSON reply into a BServers object
 * inside a WebApiResWrapper. The constructor stores the login and the user's credentials, but the
 * request is authorised with the shared USER and PASSWORD values and sends no fields of its own.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataBalancing : WebApiDataBaseString<BServers>
    {
        protected string userName = "";
        protected string userPassword = "";		

        public WebApiDataBalancing(string Login, string userName, string userPassword)
        {            
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
        }

		protected override string getUrl()
		{
			return SERVER + "balancing.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

		protected override string getData()
		{
            // The dictionary stays empty, so CreateGeneric gets no fields from this class.
            Dictionary<string, string> d = new Dictionary<string, string>();
            return CreateGeneric(d);
		}

        protected override void processResult(string resultBody, out WebApiResWrapper<BServers> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<BServers>();
            try
            {
                
                // ResCode 200 marks a parsed reply. Any deserialisation exception is logged as a
                // warning and leaves ResCode 0 with ResData unset.
                BServers bs = JsonConvert.DeserializeObject<BServers>(resultBody);
                resultWrapper.ResData = bs;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataBalancing, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
	}    
}
