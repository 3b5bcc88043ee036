/*
 * Posts a username and password to the server's authorize endpoint and parses the JSON reply into
 * a CTauthorize. The base class drives the call. This class only supplies the URL, the form fields
 * and the shared Basic credentials, and it wraps the parsed object with code 200.
 */
using GarsaRo.Infrastructure;
using Newtonsoft.Json;
using RennoZa.Common.Logger;
using System;
using System.Collections.Generic;

namespace GarsaRo.Modules.WebApi
{
    internal class WebApiDataAuthorize : WebApiDataBaseString<CTauthorize>
    {
        public WebApiDataAuthorize(string Login, String userName, String userPassword)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
        }

        protected string userName;
        protected string userPassword;

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "authorize.ashx";
        }

        protected override string getCreditentials()
        {
            // Base64 of USER:PASSWORD in UTF-8; for example "a" and "b" give "YTpi". The colon
            // keeps the value non-empty, so executeRequest always adds the Authorization header.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

        protected override string getData()
        {
            Dictionary<string, string> reqList = new Dictionary<string, string>();
            // Uses the keys un and up, where the other calls send l and p.
            reqList.Add("un", userName);
            reqList.Add("up", userPassword);
            return CreateGeneric(reqList);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<CTauthorize> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<CTauthorize>();
            try
            {
                CTauthorize resData = JsonConvert.DeserializeObject<CTauthorize>(resultBody);
                resultWrapper.ResData = resData;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                CommonLogger.Warn("WebApiDataAuthorize, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
    }
}
