/*
 * Sends an account's voicemail settings to vm.ashx: a numeric voicemail value and an email
 * address. The class is public but its constructor is internal, so only code in this assembly can
 * create it. processResult does not read the reply body and always reports 200.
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
    public class WebApiDataSetVoicemail : WebApiDataBaseString<string>
    {
        protected string userName;
        protected string userPassword;
        private Int32 voicemail;
        private string email;

        internal WebApiDataSetVoicemail(
           string Login, 
		   string userName, 
		   string userPassword,
           Int32 voicemail,
           string email)
       {
           this.Login = Login;
	       this.userName = userName;
	       this.userPassword = userPassword;	
		   this.voicemail = voicemail;
           this.email = email;
       }

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "vm.ashx";
        }

        /// <summary>
        /// Uses the shared WebApiDataBase user and password, formatted "user:password" and Base64
        /// encoded.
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
            data.Add("l", this.userName);
            data.Add("p", this.userPassword);
            // The integer is sent as its decimal text, e.g. 1 becomes "1".
            data.Add("vm", this.voicemail.ToString());
            // A null email is stored in the dictionary as a null value; what CreateGeneric does
            // with it depends on that method.
            data.Add("em", this.email);
            return CreateGeneric(data);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();            
            // ResCode is 200 whatever resultBody holds; ResData stays unset.
            resultWrapper.ResCode = 200;
        }
    }
}
