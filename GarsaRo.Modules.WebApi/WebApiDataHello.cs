/*
 * Sends an initial hello request with the inherited cOs and cDv values to the hello endpoint,
 * authorised with the shared USER and PASSWORD. The JSON reply is parsed into HData. Unlike the
 * neighbouring request classes it is public and needs only the login.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    public class WebApiDataHello : WebApiDataBaseString<HData>
    {
        public WebApiDataHello(string Login)
        {
            this.Login = Login;
        }
        
		protected override string getUrl()
		{
			return SERVER + "hello.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

        /*
         *	"os":"and",
	        "dv" : "Samsung Galaxy SIII"

         */
		protected override string getData()
		{
            // No user credentials are included. The two fields come from inherited members rather
            // than from constructor arguments.
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("os", cOs);
            d.Add("dv", cDv);
            return CreateGeneric(d);
		}

        protected override void processResult(string resultBody, out WebApiResWrapper<HData> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<HData>();
            try
            {
                // HData is returned with ResCode 200 on a successful parse. Any exception is
                // logged and gives ResCode 0.
                HData h = JsonConvert.DeserializeObject<HData>(resultBody);
                resultWrapper.ResData = h;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataHello, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }

	}    
}
