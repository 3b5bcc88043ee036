/*
 * Builds an account registration request for register.ashx from a user name, a password and an
 * email. getData sends these fields with the fixed code "-3" and stores LOGIN and PASSWORD in
 * PreData. processResult does not read the reply body and returns a new wrapper with its default
 * values.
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
    internal class WebApiDataRegister : WebApiDataBaseString<int>
    {
        protected string userName;
        protected string userPassword;
        protected string email;

        public WebApiDataRegister(
           string userName,
		   string userPassword,		
		   string email)
       {
           this.userName = userName;
	       this.userPassword = userPassword;
	       this.email = email;
       }
        
        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "register.ashx";
        }

        /// <summary>
        /// The Authorization value is built from the shared WebApiDataBase pair, not from the user
        /// name and password being registered.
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
            // The platform value comes from the shared WebApiDataBase.cOs, not from a field of
            // this class.
            data.Add("os", WebApiDataBase.cOs);
            // A null or empty user name leaves the "un" key out of the request entirely rather
            // than sending it blank.
            if (!String.IsNullOrEmpty(this.userName))
            {
                data.Add("un", this.userName);
            }   
            data.Add("up", this.userPassword);
            data.Add("em", this.email);
            data.Add("code", "-3"); //No sms activation

            // LOGIN is put into PreData even when it is null or empty, so PreData always has both
            // keys.
            var predata = new Dictionary<string, string>();
            predata.Add("LOGIN", this.userName);
            predata.Add("PASSWORD", this.userPassword);
            PreData = predata;

            return CreateGeneric(data);
        }

        /// <summary>
        /// Neither ResCode nor ResData is set here, so the caller sees whatever defaults the
        /// wrapper's constructor gives.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<int> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<int>();            
        }       
    }
}
