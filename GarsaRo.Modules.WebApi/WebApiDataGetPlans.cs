/*
 * Fetches the plan list from the pl endpoint with method getPlans, authorised with the user's own
 * credentials. The JSON array is deserialised into WAPlansOne items and sorted before it is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataGetPlans : WebApiDataBaseString<List<WAPlansOne>>
    {
        protected string userName = "";
        protected string userPassword = "";

        public WebApiDataGetPlans(string Login, string userName, string userPassword)
        {            
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
        }

		protected override string getUrl()
		{
			return SERVER + "pl.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", this.userName, this.userPassword)));
        }

        /*
         * "m": "getPlans"
         */
		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();
            // Only the method name is sent. The same endpoint serves single-plan requests, which
            // add a "pm" field.
            d.Add("m", "getPlans");            
            return CreateGeneric(d);
		}

        protected override void processResult(string resultBody, out WebApiResWrapper<List<WAPlansOne>> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<List<WAPlansOne>>();
            try
            {
                List<WAPlansOne> plans = JsonConvert.DeserializeObject<List<WAPlansOne>>(resultBody);
                // Sort uses the default comparer of WAPlansOne. A type without an IComparable
                // implementation, or a null list from a "null" body, throws here, and the catch
                // turns that into ResCode 0.
                plans.Sort();
                resultWrapper.ResData = plans;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataGetPlans, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
	}
    
}
