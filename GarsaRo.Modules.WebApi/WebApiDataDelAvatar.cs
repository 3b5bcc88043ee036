/*
 * Sends a delete action to the avatar endpoint, passing the login name and password in the request
 * fields. The request is authorised with the shared USER and PASSWORD values. The reply body is
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataDelAvatar : WebApiDataBaseString<string>
    {
		protected string userName = "";
		protected string userPassword = "";		

        public WebApiDataDelAvatar(string Login, string userName, string userPassword)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
        }

		protected override string getUrl()
		{
			return SERVER + "avatar.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

		/// <summary>
		/// The action field "a" is fixed to "del". The same endpoint receives "get" from the avatar
		/// download request.
		/// </summary>
		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("l", this.userName);
            d.Add("p", this.userPassword);            
            d.Add("a", "del");            
            return CreateGeneric(d);
		}

        /// <summary>
        /// Any reply that reaches this method is reported as ResCode 200. ResData is left unset.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();
            resultWrapper.ResCode = 200;
        }				
	}    
}
