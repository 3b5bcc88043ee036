/*
 * Runs a search against search.ashx and turns the JSON array reply into a list of CTsearch.
 * getData sends a single field whose key is the query type. processResult chooses between two
 * reply shapes by a text check and converts the second shape item by item. The resulting list goes
 * into the SearchData property and into the wrapper, and the query type and query go into ReqAtt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Infrastructure.WebApi;
using Microsoft.Practices.Prism.Logging;
using Newtonsoft.Json;
using RennoZa.Common.Logger;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    internal class WebApiDataSearch : WebApiDataBaseString<List<CTsearch>>
    {
        protected string queryType;
        protected string query;
        /// <summary>
        /// Replaced on each reply that parses; null until the first such reply.
        /// </summary>
        private List<CTsearch> searchData;
        
        public List<CTsearch> SearchData
        {
            get { return searchData; }
        }

        public WebApiDataSearch(
           string queryType,
		   string query)
       {
           this.queryType = queryType;
	       this.query = query;
       }
        
        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "search.ashx";
        }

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
            // The query type is used directly as the form key, e.g. queryType "n" with query "123"
            // sends n=123; no other field is added.
            data.Add(this.queryType, this.query);
            return CreateGeneric(data);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<List<CTsearch>> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<List<CTsearch>>();

            try
            {
                // An empty or null body gives ResCode 0 and leaves searchData and ReqAtt
                // untouched.
                if (String.IsNullOrEmpty(resultBody))
                {
                    CommonLogger.Warn("WebApiDataRatesCountry, empty result", null);
                    resultWrapper.ResCode = 0;
                }
                else
                {
                    // The branch depends on raw text. A reply such as [{"l":"x"}] contains "l"
                    // followed by a quoted value and is read directly as CTsearch. [{"l":12}] does
                    // not match and goes through CTsearchInt.
                    if (resultBody.Contains("\"l\":\""))//Contacts
                    {
                        this.searchData = JsonConvert.DeserializeObject<List<CTsearch>>(resultBody);
                    }
                    else//History
                    {
                        // A body of null deserializes to null, the loop then throws, and the catch
                        // reports ResCode 0.
                        var convertData = JsonConvert.DeserializeObject<List<CTsearchInt>>(resultBody);
                        this.searchData = new List<CTsearch>();
                        foreach (var item in convertData)
                        {
                            this.searchData.Add(new CTsearch(item));
                        }
                    }

                    // Request attributes are attached only when parsing succeeds.
                    resultWrapper.ReqAtt.Add("QueryType", this.queryType);
                    resultWrapper.ReqAtt.Add("Query", this.query);

                    resultWrapper.ResData = this.searchData;
                    resultWrapper.ResCode = 200;
                }
            }
            catch (Exception ex)
            {
                CommonLogger.Warn("WebApiDataRatesCountry, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
    }
}
