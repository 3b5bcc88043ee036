/*
 * Saves a contact change through contacts.ashx by calling the "setLocal" method with the change
 * serialized as JSON. getData packs the account's name and password, the JSON parameters and the
 * method name into form fields. processResult deserializes the returned contact into both the
 * wrapper and the SetLocalData property.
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
    internal class WebApiDataSetLocal : WebApiDataBaseString<CTcontact>
    {
        /// <summary>
        /// Holds the contact from the last reply that deserialized; null before then.
        /// </summary>
        private CTcontact setLocalData;
        protected string userName;
        protected string userPassword;
        protected CTcontactChange contact;

        public WebApiDataSetLocal(
           string Login, 
           string userName, 
           string userPassword, 
           CTcontactChange contact)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            this.contact = contact;
        }

        public CTcontact SetLocalData
        {
            get { return setLocalData; }
        }
        
        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "contacts.ashx";
        }

        /// <summary>
        /// The Authorization value uses the shared WebApiDataBase pair; the account's own name and
        /// password travel as "l" and "p".
        /// </summary>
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
            data.Add("l", this.userName);
            data.Add("p", this.userPassword);
            // The whole CTcontactChange is serialized with Newtonsoft's default settings, and that
            // JSON text becomes the "params" value.
            var pamameters = JsonConvert.SerializeObject(this.contact);
            data.Add("params", pamameters);
            data.Add("method", "setLocal");
            return CreateGeneric(data);
        }
        
        protected override void processResult(string resultBody, out WebApiResWrapper<CTcontact> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<CTcontact>();

            try 
            {
                // The field changes only if deserialization returns, so a failing body leaves the
                // earlier contact in SetLocalData.
                setLocalData = JsonConvert.DeserializeObject<CTcontact>(resultBody);
                resultWrapper.ResData = setLocalData;
                resultWrapper.ResCode = 200;
            }
            catch(Exception ex)
            {
                // The exception is logged, ResCode becomes 0 and ResData stays unset.
                CommonLogger.Warn("WebApiDataAddLocal, ProcessRequest: error: ", ex);                
                resultWrapper.ResCode = 0;
            }
        }
    }
}
