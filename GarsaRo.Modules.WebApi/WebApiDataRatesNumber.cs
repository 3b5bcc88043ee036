/*
 * Asks rates.ashx for the call rates of one phone number and reads the JSON reply into a CRnumber.
 * The constructor stores the login, the account's name and password, and the number. getData sends
 * these as short form fields. processResult always records the requested number in ReqAtt, then
 * sets ResCode to 200 on a successful parse or 0 on failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using Infrastructure.WebApi;
using Microsoft.Practices.Prism.Logging;
using Newtonsoft.Json;
using RennoZa.Common.Logger;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    internal class WebApiDataRatesNumber : WebApiDataBaseString<CRnumber>
    {
        protected string userName;
        protected string userPassword;
        protected string phoneNo;

        public WebApiDataRatesNumber(
            string Login, 
            string userName, 
		    string userPassword,	
		    string phoneNo)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;	
		    this.phoneNo = phoneNo;
	    }
        
        /// <summary>
        /// Exposes the number this request was built for.
        /// </summary>
        public string PhoneNo
        {
		    get{return this.phoneNo;}
	    }

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "rates.ashx";
        }

        /// <summary>
        /// Uses the shared WebApiDataBase user and password; the account's own name and password go
        /// in the form fields instead.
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
            // The number is sent with an "int" prefix, so "40712345678" goes out as
            // "int40712345678".
            data.Add("n", "int" + phoneNo);
            return CreateGeneric(data);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<CRnumber> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<CRnumber>();
            // Added before parsing, so ReqAtt holds PhoneNo whether or not deserialization
            // succeeds.
            resultWrapper.ReqAtt.Add("PhoneNo", this.phoneNo);

            try
            {
                var result = JsonConvert.DeserializeObject<CRnumber>(resultBody);
                resultWrapper.ResData = result;
                resultWrapper.ResCode = 200;                                    
            }
            catch(Exception ex)
            {
                // On any exception the warning is logged, ResCode becomes 0 and ResData stays
                // unset.
                CommonLogger.Warn("WebApiDataRatesNumber, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
    }
}
