/*
 * Uploads a user's personal data to the pd endpoint. It sends the login name and password plus one
 * field per CTpresonalData member, authorised with the shared USER and PASSWORD. The whole data
 * object is placed in PreData when the request is built, and in ReqAtt under "data" when the
 * result is produced. The reply body itself is not read.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataPersonalData : WebApiDataBaseString<string>
    {
		protected string userName = "";
		protected string userPassword = "";
        protected CTpresonalData personalData = null;

		public WebApiDataPersonalData(string Login, string userName, string userPassword, CTpresonalData personalData)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            this.personalData = personalData;
        }

		protected override string getUrl()
		{
			return SERVER + "pd.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

        /*
         * {"l":"<login>", "p":"<password>", "fn":"A","ln":"B","em":"someone@cc.cc","co":"GB","cn":"DE","ci":"Hamburg","sx":"M","tz":"+3","bd":"1981-01-01","sp":"sadsd" },
{"l":"<login>", "p":"<password>", "fn":"","ln":"","em":"someone@cc.cc","co":"GB","cn":"DE","ci":"Hamburg","sx":"M","tz":"+3","bd":"1981-01-01","sp":"sadsd" } 
         */
		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("l", this.userName);
            d.Add("p", this.userPassword);
            // These members are dereferenced without a null check, so a null personalData throws
            // here. Null member values are still added, since string dictionary values may be
            // null.
            d.Add("fn", this.personalData.fn);
            d.Add("ln", this.personalData.ln);
            d.Add("em", this.personalData.em);            
            d.Add("co", this.personalData.co);
            d.Add("ci", this.personalData.ci);
            d.Add("sx", this.personalData.sx);
            d.Add("tz", this.personalData.tz);
            d.Add("bd", this.personalData.bd);
            d.Add("sp", this.personalData.sp);
            // PreData holds the original object itself rather than the field dictionary.
            this.PreData = this.personalData;
            return CreateGeneric(d);
		}

        /// <summary>
        /// Every reply that reaches this method yields ResCode 200. The submitted data object is
        /// attached under "data" so the caller receives what was sent.
        /// </summary>
        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();
            resultWrapper.ResCode = 200;
            resultWrapper.ReqAtt.Add("data", personalData);
        }				
	}    
}
