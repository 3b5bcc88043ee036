/*
 * Sends a remove request to remove.ashx with the account's name and password as form fields.
 * processResult never inspects the reply body. It reports ResCode 200 for any body it receives, so
 * a 200 from this class only means processResult was reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using Infrastructure.WebApi;
using Microsoft.Practices.Prism.Logging;
using Newtonsoft.Json;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    internal class WebApiDataRemove : WebApiDataBaseString<string>
    {
        protected string userName;
        protected string userPassword;

        public WebApiDataRemove(
            string Login, 
            string userName, 
		    string userPassword)
        {
            // Login is a base class member and is set from the constructor argument.
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
	    }

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "remove.ashx";
        }

        /// <summary>
        /// The request's credentials come from the shared WebApiDataBase pair, formatted
        /// "user:password" and then Base64 encoded.
        /// </summary>
        protected override string getCreditentials()
        {
            var creditentials =
               Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Format("{0}:{1}",
                                                                            WebApiDataBase.USER, 
                                                                            WebApiDataBase.PASSWORD)));
            return creditentials;
        }
        
        protected override string getData()
        {
            var data = new Dictionary<string, string>();
            // Short keys "l" and "p" carry the account's name and password in the form body.
            data.Add("l", this.userName);
            data.Add("p", this.userPassword);
            return CreateGeneric(data);
        }

        /// <summary>
        /// Sets 200 without looking at resultBody; ResData stays unset.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();            
            resultWrapper.ResCode = 200;
        }
    }
}
