/*
 * Asks the server's ch.ashx endpoint to delete one history record, sending the command delRecord
 * with a JSON list that holds the record's id. Any reply that reaches processResult is reported as
 * success without being read.
 */
using GarsaRo.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GarsaRo.Modules.WebApi
{
    internal class WebApiDataDeleteHistory : WebApiDataBaseString<string>
    {
        public WebApiDataDeleteHistory(string Login, string userName, string userPassword, string entryId)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            // If entryId is not an integer, id keeps its default 0 and getData sends that value;
            // the failure is only written to the console.
            bool ok = int.TryParse(entryId, out id);

            if (!ok)
            {
                System.Console.WriteLine("parse failed in WebApiDataDeleteHistory");
            }
        }

        protected string userName;
        protected string userPassword;
        private string Statement;
        

        private int id;

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "ch.ashx";
        }

        protected override string getCreditentials()
        {
            // Built from the caller's own name and password, not from the shared USER and PASSWORD
            // that the other calls use.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", userName, userPassword)));
        }

        protected override string getData()
        {
            Dictionary<string, string> reqList = new Dictionary<string, string>();
            reqList.Add("cm", "delRecord");
            HistoryDelete histDel = new HistoryDelete();
            histDel.id = new List<int>();
            // The id list holds exactly one entry, which the server receives inside the pm JSON
            // field.
            histDel.id.Add(id);
            string pmJson = JsonConvert.SerializeObject(histDel);
            reqList.Add("pm", pmJson);

            return CreateGeneric(reqList);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();
            resultWrapper.ResCode = 200;
        }
    }
}
