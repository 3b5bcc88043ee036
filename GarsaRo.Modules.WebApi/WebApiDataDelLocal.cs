/*
 * Posts a contact deletion to the contacts endpoint with method "delLocal". The CTcontactDelete
 * passed to the constructor is serialised to JSON as the "params" field, alongside the login name
 * and password.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataDelLocal : WebApiDataBaseString<int>
    {
		protected string userName = "";
		protected string userPassword = "";
		CTcontactDelete contactDel = null; 

		public WebApiDataDelLocal(string Login, string userName, string userPassword, CTcontactDelete contactDel)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
			this.contactDel = contactDel;
        }

		protected override string getUrl()
		{
			return SERVER + "contacts.ashx";
		}

		protected override string getCreditentials()
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
		}

		protected override string getData()
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			d.Add("l", this.userName);
			d.Add("p", this.userPassword);

			// The contact object is serialised as a nested JSON string. The same "params" field
			// carries a literal {"id":n} string in the getLocal request.
			string js = JsonConvert.SerializeObject(this.contactDel);
			d.Add("params", js);
			d.Add("method", "delLocal");

			return CreateGeneric(d);
		}

        /// <summary>
        /// This returns a fresh wrapper without reading the body. No ResCode or ResData is set
        /// here.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<int> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<int>();
        }	
	}
}
