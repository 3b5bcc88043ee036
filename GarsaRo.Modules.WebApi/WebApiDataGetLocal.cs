/*
 * Requests local contacts from the contacts endpoint with method getLocal, sending the login name
 * and password in the fields. The request is authorised with the shared USER and PASSWORD values.
 * The JSON reply is parsed into a list of CTcontact.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataGetLocal : WebApiDataBaseString<List<CTcontact>>
    {
		protected string userName = "";
		protected string userPassword = "";
        protected string contact = "";

		public WebApiDataGetLocal(string Login, string userName, string userPassword, string contact = "0")
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            // The contact id is spliced into the JSON text unquoted. The default "0" gives
            // {"id":0}, so the value must be numeric text for the params string to stay valid
            // JSON.
            this.contact = "{\"id\":" +  contact +"}";			
        }

		protected override string getUrl()
		{
			return SERVER + "contacts.ashx";
		}

		protected override string getCreditentials()
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
		}

		/*
         * {"l":"<login>","p":"<password>","method":"getLocal","params":{"id":7}}
         */ 
		protected override string getData()
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			d.Add("l", this.userName);
			d.Add("p", this.userPassword);
            d.Add("params", this.contact);
			d.Add("method", "getLocal");

			return CreateGeneric(d);
		}

        /// <summary>
        /// A successful parse gives ResCode 200 with the list. If the body fails to deserialise,
        /// the exception is logged and ResCode becomes 0.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<List<CTcontact>> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<List<CTcontact>>();
            try
            {
                List<CTcontact> ctAuthorize = JsonConvert.DeserializeObject<List<CTcontact>>(resultBody);
                resultWrapper.ResData = ctAuthorize;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataGetLocal, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
    }    
}
