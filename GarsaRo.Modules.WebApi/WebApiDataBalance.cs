/*
 * Asks the server's balance endpoint for the account balance and parses the JSON reply into a
 * CBalance. Form fields l and p carry the user's name and password, while the Authorization header
 * carries the shared USER/PASSWORD pair. The base class posts the request and passes any non-empty
 * reply to processResult.
 */
using GarsaRo.Infrastructure;
using Newtonsoft.Json;
using RennoZa.Common.Logger;
using System;
using System.Collections.Generic;

namespace GarsaRo.Modules.WebApi
{
    internal class WebApiDataBalance: WebApiDataBaseString<CBalance>
    {
        public WebApiDataBalance(String Login, string userName, string userPassword)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
        }

        protected string userName;
        protected string userPassword;

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "balance.ashx";
        }

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

        protected override string getData()
        {
            Dictionary<string, string> reqList = new Dictionary<string, string>();
            reqList.Add("l", userName);
            reqList.Add("p", userPassword);
            return CreateGeneric(reqList);
            
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<CBalance> resultWrapper)
        {
            // Only reached with a reply that is neither empty nor a three-character number, so 200
            // here means parsed data; a deserialization error gives 0 instead.
            resultWrapper = new WebApiResWrapper<CBalance>();
            try
            { 
                CBalance resData = JsonConvert.DeserializeObject<CBalance>(resultBody);
                resultWrapper.ResData = resData;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                CommonLogger.Warn("WebApiDataAddLocal, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }

        }
    }
}
