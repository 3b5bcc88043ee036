/*
 * Registers a phone number with the register endpoint using the shared USER and PASSWORD
 * credentials. The constructor captures the country code, phone number, code and email. It also
 * records the OS version string and a udid once, at construction time. getData sends device and
 * phone fields, and keeps the unformatted parts plus the email in PreData. processResult parses
 * the JSON reply into a CTauthorize.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataCreateMobileTwo : WebApiDataBaseString<CTauthorize>
    {
        protected string os = "win";
        private string osvn = "";
        protected string udid = "";
        protected string countryCode = "";
        protected string phoneNumber = "";
        private string code = "";
		protected string email = "";
		protected bool callback = false;

        public WebApiDataCreateMobileTwo(string countryCode, string phoneNumber, string code, string newEmail)
        {
            this.countryCode = countryCode;
            this.phoneNumber = phoneNumber;
            this.code = code;
			this.email = newEmail;

            // Platform and Version are joined with a space, giving a value such as "Win32NT
            // 10.0.19045.0".
            OperatingSystem os = Environment.OSVersion;
            osvn = string.Format("{0} {1}", os.Platform, os.Version);

            udid = UdidGenerator.getUdid();
        }

        protected override string getUrl()
        {
            return SERVER + "register.ashx";
        }

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("os", this.os);
            d.Add("osvn", this.osvn);
            d.Add("udid", this.udid);
            d.Add("cc", this.countryCode);
            // The phone number is sent with the country code prepended. For example, "49" and
            // "1512345" give "491512345", while "cc" still carries "49" on its own.
            d.Add("pn", this.countryCode + this.phoneNumber);
            d.Add("code", this.code);
	

			// PreData keeps the country code and the phone number as separate values, plus the
			// email, which is not among the request fields.
			Dictionary<string, string> preD = new Dictionary<string, string>();
            preD.Add("COUNTRYCODE", this.countryCode);
			preD.Add("PHONENUMBER", this.phoneNumber);
            preD.Add("EMAIL", this.email);

			this.PreData = preD;

			
            return CreateGeneric(d);
		}



        /// <summary>
        /// On success ResCode is 200 with the parsed CTauthorize. A deserialisation exception is
        /// logged and gives ResCode 0 with no data.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<CTauthorize> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<CTauthorize>();
            try
            {
                CTauthorize ctAuthorize = JsonConvert.DeserializeObject<CTauthorize>(resultBody);
                resultWrapper.ResData = ctAuthorize;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataCreateMobileTwo, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }




	}    
}
