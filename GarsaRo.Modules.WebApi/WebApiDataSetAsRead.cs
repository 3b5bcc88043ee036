/*
 * Marks a set of messages as read by posting the command "setRead" and a JSON list of message ids
 * to ch.ashx. Its credentials come from the user's own name and password rather than the shared
 * WebApiDataBase pair. The ids travel in the "pm" field as text assembled by hand. processResult
 * expects the reply to be a JSON string and reports 200 if it parses, 0 otherwise.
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
    internal class WebApiDataSetAsRead : WebApiDataBaseString<string>
    {
        protected string userName;
        protected string userPassword;
        protected SetAsReadData ids;
        protected Int32[] idsInt;
        
        public WebApiDataSetAsRead(
           string Login, 
           string userName, 
   		   string userPassword,	
           Int32[] idsInt)
       {
           this.Login = Login;
           this.userName = userName;
           this.userPassword = userPassword;
           this.idsInt = idsInt;
       }
        
        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "ch.ashx";
        }

        /// <summary>
        /// Encodes the user's own "name:password", e.g. "bob:pw" in UTF-8, then Base64.
        /// </summary>
        protected override string getCreditentials()
        {
            var creditentials =
               Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Format("{0}:{1}",
                                                                            userName, 
                                                                            userPassword)));
            return creditentials;
        }
        
        protected override string getData()
        {
            var data = new Dictionary<string, string>();
            data.Add("cm", "setRead");
            // The JSON is built as text: ids {3, 7} give {"id":[3,7, which loses its trailing
            // comma and gains "]}" to become {"id":[3,7]}. An empty array yields {"id":[]} because
            // there is no comma to trim.
            var pm = "{\"id\":[";
                foreach (var id in idsInt) {
                    pm += id.ToString() + ",";
                }
                pm = pm.TrimEnd(',');
                pm += "]}";
            data.Add("pm", pm);
            return CreateGeneric(data);
        }
        
        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();

            try 
            {            
                // The body must be a quoted JSON string such as "ok"; unquoted text throws and
                // ends in the catch with ResCode 0.
                var result = JsonConvert.DeserializeObject<string>(resultBody);
                resultWrapper.ResData = result;
                resultWrapper.ResCode = 200;
            }
            catch(Exception ex)
            {
                CommonLogger.Warn("WebApiDataSetMessageAsRead, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
    }
}
