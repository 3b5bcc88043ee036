/*
 * Fetches chat history from the ch endpoint with command getList, authorised with the user's own
 * credentials. getData builds an optional "pm" statement and stores the date and range in PreData.
 * setRequestHeader turns the same values into a records Range header and If-Modified-Since.
 * processResponse reads the total count from Content-Range into recordsSize, and processResult
 * copies that count into the result. The count is therefore only non-zero if processResponse ran
 * before processResult on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataGetHistory : WebApiDataBaseString<HistoryFullData> 
    {
        protected string userName = "";
        protected string userPassword = "";
        protected string firstOrLast = "";
        protected string resource = "";
        protected string id = "";

		private string Statement = "";
        /// <summary>
        /// This field is filled by processResponse and read by processResult. It stays 0 when no
        /// response header was processed.
        /// </summary>
        private int recordsSize = 0;
		private int? from = null;
		private int? to = null;
        private DateTime? targetDate =null;

        public WebApiDataGetHistory(string Login, string userName, string userPassword,  string firstOrLast = "", string id = "",
			string resource = "",
			int? from = null, 
			int? to = null, 
			DateTime? modifiedSinceDate = null)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
			this.id = id;
			this.firstOrLast = firstOrLast;
			this.resource = resource;
			this.from = from;
			this.to = to;
			this.targetDate = modifiedSinceDate;
        }		

        protected override string getUrl()
        {
            return SERVER + "ch.ashx";
        }

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", this.userName, this.userPassword)));
        }

        /*
         *  "pm": {"nr":3},
            "cm": "getList"        
         */
        protected override string getData()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("cm", "getList");

            // The statement is built by string concatenation, so id is inserted unquoted and must
            // be JSON-valid by itself. For example, firstOrLast "last", id "20" and resource "abc"
            // give {"last":20, "rs":"abc"}. An empty firstOrLast with id "5" gives {"":5}.
            if (!string.IsNullOrEmpty(this.firstOrLast) || !string.IsNullOrEmpty(this.id))
            {
                Statement = "{\"" + this.firstOrLast + "\":";
                Statement += this.id;
                if (!string.IsNullOrEmpty(this.resource))
                {
                    Statement += ", \"rs\":\"" + this.resource +"\"";
                }
                Statement += "}";
                d.Add("pm", Statement);
            }
			// PreData receives MODSINCEDATE and the FROM/TO pair only when they are set. FROM and
			// TO are stored only together, matching the Range header rule.
			Dictionary<string, object> pd = new Dictionary<string, object>();
			if (targetDate.HasValue)
			{
				pd.Add("MODSINCEDATE", targetDate.Value);
			}

			if (this.from.HasValue && this.to.HasValue)
				{
					pd.Add("FROM", this.from.Value);
					pd.Add("TO", this.to.Value);
				}
			this.PreData = pd;
            return CreateGeneric(d);            
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<HistoryFullData> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<HistoryFullData>();
            try
            {
                List<HistoryData> h = JsonConvert.DeserializeObject<List<HistoryData>>(resultBody);
                resultWrapper.ResData = new HistoryFullData();
                resultWrapper.ResData.Data = h;
                resultWrapper.ResCode = 200;
                // RecSize is set after ResCode so the parsed list and the header count arrive
                // together. If deserialisation fails, neither is set.
                resultWrapper.ResData.RecSize = this.recordsSize;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataGetHistory, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }

        protected override void processResponse(HttpWebResponse response)
        {
            string range = response.GetResponseHeader("Content-Range");
            // The count is the text after the last slash. For example, "records 0-9/57" gives 57.
            // A value without a slash is parsed whole, and any parse failure leaves recordsSize at
            // 0.
            string cnt = range.Substring(range.LastIndexOf("/") + 1);
            int ires = 0;
            try
            {
                ires = Int32.Parse(cnt);
            }
            catch{}
            this.recordsSize = ires;
        }

        protected override void setRequestHeader(ref HttpWebRequest request)
        {
            if (this.from.HasValue && this.to.HasValue)
            {
                // This sends "Range: records=from-to". For example, 0 and 9 give records=0-9.
                // AddRange throws if from is greater than to.
                request.AddRange("records", this.from.Value, this.to.Value);
            }

			if (this.targetDate.HasValue)
			{
                 // The date doubles as an If-Modified-Since header, so the server can answer that
                 // nothing changed since then.
                 request.IfModifiedSince = this.targetDate.Value;
			}
		}
	}
}
