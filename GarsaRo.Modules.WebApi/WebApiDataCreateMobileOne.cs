/*
 * Builds a request that registers a mobile number with register.ashx and reads the JSON reply into
 * a CTauthorize. The constructor stores the number, the email and the callback choice, and reads a
 * device id once. getData turns these into form fields and also fills PreData as a side effect.
 * processResult returns a wrapper whose ResCode is 200 when the body deserializes and 0 when it
 * throws.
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
    internal class WebApiDataCreateMobileOne : WebApiDataBaseString<CTauthorize>
    {
        /// <summary>
        /// Default platform value sent in the "os" field; no code here changes it.
        /// </summary>
        protected string os = "win";
        protected string udid;
        protected string countryCode;
        protected string phoneNumber;
        protected string email;
        protected bool callback;

        public WebApiDataCreateMobileOne(
            string countryCode, 
		    string phoneNumber, 
		    string email,
            bool callback)
        {
            this.countryCode = countryCode;
            this.phoneNumber = phoneNumber;
		    this.email = email;
		    this.callback = callback;

		    // The id is read once per instance, so every getData call on the same object sends the
		    // same udid.
		    this.udid = UdidGenerator.getUdid();
        }
        
        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "register.ashx";
        }

        /// <summary>
        /// Formats the shared WebApiDataBase user and password as "user:password", encodes that as
        /// UTF-8 and then as Base64; for example "a:b" becomes "YTpi".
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
            data.Add("os", this.os);
            data.Add("udid", this.udid);
            data.Add("cc", this.countryCode);
            // The server gets the full number with the country code in front, e.g. "40" and
            // "712345678" give "40712345678"; "cc" carries the code alone.
            data.Add("pn", this.countryCode + this.phoneNumber);
            data.Add("em", this.email);
            // The code field selects the mode: "-2" when a callback was requested, "-1" otherwise.
            if (this.callback)
            {
                data.Add("code", "-2");                
            }
            else
            {
                data.Add("code", "-1");  
            }

            // PreData keeps the country code and the unprefixed number apart, unlike the "pn"
            // field.
            var predata = new Dictionary<string, string>();
            predata.Add("COUNTRYCODE", this.countryCode);
            predata.Add("PHONENUMBER", this.phoneNumber);
            predata.Add("EMAIL", this.email);
            PreData = predata;

            return CreateGeneric(data);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<CTauthorize> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<CTauthorize>();

            try
            {
                var result = JsonConvert.DeserializeObject<CTauthorize>(resultBody);
                resultWrapper.ResData = result;
                resultWrapper.ResCode = 200;                                    
            }
            catch(Exception ex)
            {
                // A body that fails to deserialize is logged with its exception and reported as
                // ResCode 0, with ResData left unset.
                CommonLogger.Warn("WebApiDataCreateMobileTwo, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
    }
}
