/*
 * Sends one contact to the server's contacts endpoint as an addLocal call and turns the JSON reply
 * into a CTcontact. The base class's processRequest calls getUrl, getData and getCreditentials,
 * posts the form, and calls processResult only for a non-empty reply. This class keeps the parsed
 * contact in AddLocalData. When an existing id was given, it echoes that id back in the result's
 * request attributes.
 */
using GarsaRo.Infrastructure;
using Newtonsoft.Json;
using RennoZa.Common.Logger;
using System.Collections.Generic;
using System;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataAddLocal : WebApiDataBaseString<CTcontact>
    {
        /// <summary>
        /// Null until a reply parses; after that it keeps the last parsed contact.
        /// </summary>
        private CTcontact addLocalData;
        public CTcontact AddLocalData
        {
            get { return addLocalData; }
        }

        /// <summary>
        /// Login only feeds the hashed device-id header, which executeRequest adds when Login is
        /// not empty; userName and userPassword travel in the form body.
        /// </summary>
        public WebApiDataAddLocal(String Login, string userName, string userPassword, CTcontactAdd contact, String existingId) 
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            this.contact = contact;
            this.existingId = existingId;
        }

        protected string userName;
        protected string userPassword;
        protected CTcontactAdd contact;
        protected string existingId;

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "contacts.ashx";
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

            // The whole contact goes as one JSON string in the params field; CreateGeneric
            // URL-encodes it along with the other values.
            string js = JsonConvert.SerializeObject(contact);

            reqList.Add("params", js);
            reqList.Add("method", "addLocal");


            return CreateGeneric(reqList);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<CTcontact> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<CTcontact>();
            try
            {
                addLocalData = JsonConvert.DeserializeObject<CTcontact>(resultBody);
                resultWrapper.ResData = addLocalData;
                // A null or empty existingId adds nothing, so callers see the EXISTING_ID key only
                // when they passed one.
                if (!string.IsNullOrEmpty(existingId))
                {
                    resultWrapper.ReqAtt.Add("EXISTING_ID", existingId);
                }
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                CommonLogger.Warn("WebApiDataAddLocal, ProcessRequest: error: ", ex);
                // A reply that fails to deserialize is reported as 0, the same code executeRequest
                // gives an empty reply.
                resultWrapper.ResCode = 0;
            }
        }
    }
}
