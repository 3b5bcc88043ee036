/*
 * Fetches one plan by numeric id from the pl endpoint with method getPlan, authorised with the
 * user's own credentials. The id is wrapped in a small holder class so it serialises as {"id":n}.
 * The reply is rewritten and then deserialised into WAPlanMany.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataGetPlan : WebApiDataBaseString<WAPlanMany>
    {
        protected string userName = "";
        protected string userPassword = "";		
        protected int planId;

        public WebApiDataGetPlan(string Login, string userName, string userPassword, int planId)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            this.planId = planId;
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
         * "m": "getPlan",
	""pm":{"id":20}
         */
        protected override string getData()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("m", "getPlan");
            // A planId of 20 serialises to {"id":20}, which travels as a JSON string inside the
            // "pm" field.
            d.Add("pm", JsonConvert.SerializeObject(new pmHolder(this.planId)));
            return CreateGeneric(d);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<WAPlanMany> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<WAPlanMany>();
            try
            {
                // This renames every quoted "as" token to "as_" before deserialising, since as is
                // a C# keyword. The replacement applies to keys and to string values equal to "as"
                // alike.
                resultBody = resultBody.Replace("\"as\"", "\"as_\"");
                WAPlanMany plan = JsonConvert.DeserializeObject<WAPlanMany>(resultBody);
                resultWrapper.ResData = plan;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataGetPlans, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }       

        /// <summary>
        /// This holder exists only so JsonConvert emits the single public field id as a JSON
        /// object.
        /// </summary>
        class pmHolder
        {
            public int id;
            public pmHolder(int id)
            {
                this.id = id;
            }
        }
    }
    
}
