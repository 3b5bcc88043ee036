/*
 * Exposes the web API to the rest of the application as one shared MEF export: each public call
 * builds a request object for a single API operation, gives it a new request number and the
 * caller's result delegate, and hands it to WebSynch, which runs it on a new thread. The call
 * returns that request number at once, without waiting for the request to run. Server address and
 * client settings are copied from ConfigurationData into static members of WebApiDataBase when the
 * object is constructed. Some calls take the user's credentials as arguments, while the rest read
 * the WebApiUser and WebApiPassword properties, which must be set first. Avatar search goes
 * through WebSynch's single avatar-search worker instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure.Commands;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;
using GarsaRo.Infrastructure.Interfaces;
using GarsaRo.Modules.WebApi;
using RennoZa.Common;
using RennoZa.Common.Chat;

namespace GarsaRo.Modules.WebApi
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IWebApi))]
    public class WebApiModel : NotificationObject, IWebApi
    {
        IRegionManager regionManager;
        /// <summary>
        /// Static counter behind getReqNo; it is incremented before it is read, so the first number
        /// handed out is 1.
        /// </summary>
        private static int mRequestNo = 0;
        /// <summary>
        /// Empty until a caller sets WebApiUser; every call that takes no credentials passes
        /// whatever this holds at the moment the call is made.
        /// </summary>
        private string mWebApiUser = "";
        private string mWebApiPassword = "";


        /// <summary>
        /// MEF supplies Prism's region manager here; because the part is exported with the Shared
        /// policy, a container builds one instance, and the settings copy below runs during that
        /// construction.
        /// </summary>
        [ImportingConstructor]
        public WebApiModel(IRegionManager manager)
        {
            regionManager = manager;

            // Runs before any request method can be called, so WebApiDataBase already holds the
            // server settings when the first request object is created.
            WebApiInitialize();
        }

        /// <summary>
        /// Increments and reads the counter inside one lock, so two callers on this instance cannot
        /// receive the same number; for example, three calls in a row return 1, 2 and 3.
        /// </summary>
        private int getReqNo()
        {
            lock (this)
            {
                mRequestNo++;
                return mRequestNo;
            }
        }

        void WebApiInitialize()
        {
            // sporocimo rest-api-ju lokacijo http streznika
            string serverLocation = ConfigurationData.WEBAPI_SERVER;
            // Requires a non-empty setting, since it indexes the last character; a value ending in
            // "api" gets a '/' appended, while one already ending in '/' is kept unchanged.
            if (serverLocation[serverLocation.Length - 1] != '/')
                serverLocation += "/";

            // These are static members of WebApiDataBase, so they are set once for all request
            // objects rather than passed into each constructor.
            WebApiDataBase.SERVER = serverLocation;
            WebApiDataBase.USER = ConfigurationData.WEBAPI_USER;
            WebApiDataBase.PASSWORD = ConfigurationData.WEBAPI_PASSWORD;
            WebApiDataBase.DEVICE_ID_HEADER = ConfigurationData.WEBAPI_DEVICE_ID_HEADER;
            WebApiDataBase.USER_AGENT = ConfigurationData.WEBAPI_USER_AGENT;
            WebApiDataBase.USER_PLATFORM = ConfigurationData.WEBAPI_PLATFORM;
        }

        /// <summary>
        /// Account name for every call that takes no credentials; it is passed as both the first
        /// and the second constructor argument of those request objects.
        /// </summary>
        public string WebApiUser{
            get{ return mWebApiUser;}
            set{mWebApiUser = value;}
        }

        /// <summary>
        /// Password paired with WebApiUser for the calls that take no credentials; it is read at
        /// call time, so changing it affects only later calls.
        /// </summary>
        public string WebApiPassword{
            get{ return mWebApiPassword;}
            set{mWebApiPassword = value;}
        }

        /// <summary>
        /// Takes the SIP user, login and password as arguments instead of the stored properties, so
        /// it can run before WebApiUser and WebApiPassword are set.
        /// </summary>
        public int WebApiAuthorize(Action<WebApiResWrapper<CTauthorize>> resDelegate,string newSipUser, string newLogin, string newPassword)
        {
            int rNo = getReqNo();

            // WebSynch has no instance state, so a fresh one per call costs nothing and shares the
            // static queues with all others.
            WebSynch newHttp = new WebSynch();
            WebApiDataAuthorize newBalance = new WebApiDataAuthorize(
                newSipUser, newLogin, newPassword);
            // The request keeps the number and the delegate together, and the caller gets the same
            // number back as the return value.
            newBalance.setResultData(rNo, resDelegate);

            // addRequest starts a new thread that calls processRequest and returns without
            // waiting, so rNo comes back before the request has run.
            newHttp.addRequest(newBalance);
            return rNo;
        }

        /// <summary>
        /// Same pattern as WebApiAuthorize with explicit credentials; only the request type and the
        /// result type differ.
        /// </summary>
        public int WebApiBalancing(Action<WebApiResWrapper<BServers>> resDelegate,string newSipUser, string newLogin, string newPassword)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataBalancing newBalance = new WebApiDataBalancing(
                newSipUser, newLogin, newPassword);
            newBalance.setResultData(rNo, resDelegate);

            newHttp.addRequest(newBalance);
            return rNo;
        }

        /// <summary>
        /// Explicit-credential call like WebApiBalancing, building a WebApiDataBalance request
        /// whose result type is CBalance.
        /// </summary>
        public int WebApiBalance(Action<WebApiResWrapper<CBalance>> resDelegate, string newSipUser, string newLogin, string newPassword)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataBalance newBalance = new WebApiDataBalance(
                newSipUser, newLogin, newPassword);
            newBalance.setResultData(rNo, resDelegate);

            newHttp.addRequest(newBalance);
            return rNo;
        }

        /// <summary>
        /// Explicit-credential call whose result is a list of WAPlansOne.
        /// </summary>
        public int WebApiGetPlans(System.Action<WebApiResWrapper<List<WAPlansOne>>> resDelegate, string newSipUser, string newLogin, string newPassword)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataGetPlans newPlans = new WebApiDataGetPlans(
                newSipUser, newLogin, newPassword);
            newPlans.setResultData(rNo, resDelegate);

            newHttp.addRequest(newPlans);
            return rNo;
        }

        /// <summary>
        /// Like WebApiGetPlans, with planId also passed to the request constructor.
        /// </summary>
        public int WebApiGetPlan(Action<WebApiResWrapper<WAPlanMany>> resDelegate, string newSipUser, string newLogin, string newPassword, int planId)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataGetPlan newPlans = new WebApiDataGetPlan(
                newSipUser, newLogin, newPassword,planId);
            newPlans.setResultData(rNo, resDelegate);

            newHttp.addRequest(newPlans);
            return rNo;
        }

        /// <summary>
        /// Runs one avatar request on its own thread, outside the search queue, so it neither stops
        /// nor replaces a running avatar search.
        /// </summary>
        public int WebApiGetAvatar(Action<WebApiResWrapper<Bitmap>> resDelegate, string contactID, DateTime alc)
        {
            int rNo = getReqNo();

            {
                WebSynch newHttp = new WebSynch();
                WebApiDataGetAvatar newAvatar = new WebApiDataGetAvatar(
                    WebApiUser, WebApiUser, WebApiPassword, contactID, alc, 0, 0);
                newAvatar.setResultData(rNo, resDelegate);

                newHttp.addRequest(newAvatar);
            }

            return rNo;
        }

        /// <summary>
        /// Starts a new avatar search: any search already running is told to stop and dropped, and
        /// a new worker gets one request per contact; an empty contactID list starts a worker with
        /// nothing queued.
        /// </summary>
        public int WebApiGetSearchAvatar(Action<WebApiResWrapper<Bitmap>> resDelegate, List<string> contactID, List<DateTime> alc)
        {
            int rNo = getReqNo();

            // Order matters: StopSearchAvatar leaves the current search null, and
            // PrepareSearchAvatar must then create the new one before EnqueueSearchAvatar can use
            // it.
            WebSynch.StopSearchAvatar();
            WebSynch.PrepareSearchAvatar();

            // alc is indexed in step with contactID, so it needs at least as many entries; with
            // two contacts and one date, the second pass throws.
            for (int i = 0; i < contactID.Count; i++)
            {
                {
                    WebApiDataGetAvatar newAvatar = new WebApiDataGetAvatar(
                        WebApiUser, WebApiUser, WebApiPassword, contactID[i], alc[i], 0, 0);
                    // Every avatar in the batch carries the same request number, so all results of
                    // one search share the value this method returns.
                    newAvatar.setResultData(rNo, resDelegate);

                    WebSynch.EnqueueSearchAvatar(newAvatar);
                }
            }

            // The requests are enqueued before the worker starts, so it begins with the whole
            // batch in place.
            WebSynch.StartSearchAvatar();
            return rNo;
        }

        /// <summary>
        /// newExistingId defaults to null and is passed on unchanged, together with the stored
        /// credentials.
        /// </summary>
        public int WebApiAddLocal(Action<WebApiResWrapper<CTcontact>> resDelegate, CTcontactAdd newContact, string newExistingId = null)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataAddLocal newAddLocal = new WebApiDataAddLocal(
                WebApiUser, WebApiUser, WebApiPassword, newContact, newExistingId);
            newAddLocal.setResultData(rNo, resDelegate);

            newHttp.addRequest(newAddLocal);
            return rNo;
        }

        /// <summary>
        /// Sends a CTcontactChange with the stored credentials; the result is the CTcontact type.
        /// </summary>
        public int WebApiSetLocal(Action<WebApiResWrapper<CTcontact>> resDelegate, CTcontactChange newContact)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataSetLocal newSetLocal = new WebApiDataSetLocal(
                WebApiUser, WebApiUser, WebApiPassword, newContact);
            newSetLocal.setResultData(rNo, resDelegate);

            newHttp.addRequest(newSetLocal);
            return rNo;
        }

        /// <summary>
        /// Uses explicit credentials; contact defaults to the string "0", which is passed as given.
        /// </summary>
        public int WebApiGetLocal(Action<WebApiResWrapper<List<CTcontact>>> resDelegate, string newSipUser, string newLogin, string userPassword, string contact = "0")
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataGetLocal newUserData = new WebApiDataGetLocal(
                newSipUser, newLogin, userPassword, contact);
            newUserData.setResultData(rNo, resDelegate);

            newHttp.addRequest(newUserData);
            return rNo;
        }

        /// <summary>
        /// All filters are optional and passed straight through, including nulls for any that are
        /// left out.
        /// </summary>
        public int WebApiGetHistory(Action<WebApiResWrapper<HistoryFullData>> resDelegate, string firstOrLast = null, string id = null, string resource = null, int? from = null, int? size = null, DateTime? lastModSince = null)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataGetHistory newUserData = new WebApiDataGetHistory(
                WebApiUser, WebApiUser, WebApiPassword, firstOrLast, id, resource, from, size, lastModSince);
            newUserData.setResultData(rNo, resDelegate);

            newHttp.addRequest(newUserData);
            return rNo;
        }

        public int WebApiDeleteHistory(Action<WebApiResWrapper<string>> resDelegate, string entryId)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataDeleteHistory newUserData = new WebApiDataDeleteHistory(
                WebApiUser, WebApiUser, WebApiPassword, entryId);
            newUserData.setResultData(rNo, resDelegate);

            newHttp.addRequest(newUserData);
            return rNo;
        }

        /// <summary>
        /// Because of params, callers may list IDs directly; with no IDs an empty array is passed
        /// to the request.
        /// </summary>
        public int WebApiSetAsRead(Action<WebApiResWrapper<string>> resDelegate, params int[] ids)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataSetAsRead newUserData = new WebApiDataSetAsRead(
                WebApiUser, WebApiUser, WebApiPassword, ids);
            newUserData.setResultData(rNo, resDelegate);

            newHttp.addRequest(newUserData);
            return rNo;
        }

        /// <summary>
        /// Takes only a login, with no password, and does not read the stored credentials.
        /// </summary>
        public int WebApiHello(Action<WebApiResWrapper<GarsaRo.Infrastructure.HData>> resDelegate, string newLogin)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataHello newUserData = new WebApiDataHello(newLogin);
            newUserData.setResultData(rNo, resDelegate);

            newHttp.addRequest(newUserData);
            return rNo;
        }

        /// <summary>
        /// Uses the login, password and email given as arguments, not the stored properties.
        /// </summary>
        public int WebApiRegister(Action<WebApiResWrapper<int>> resDelegate, string newLogin, string newPassword, string newEmail)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataRegister newUserData = new WebApiDataRegister(newLogin, newPassword, newEmail);
            newUserData.setResultData(rNo, resDelegate);

            newHttp.addRequest(newUserData);
            return rNo;
        }

        /// <summary>
        /// Uses only the given country code, phone number, email and callback flag, with no stored
        /// credentials.
        /// </summary>
        public int WebApiRegisterByPhone(Action<WebApiResWrapper<CTauthorize>> resDelegate, string counrtyCode, string newPhoneNumber, string newEmail, bool callback)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataCreateMobileOne newCreate = new WebApiDataCreateMobileOne(counrtyCode, newPhoneNumber, newEmail, callback);
            newCreate.setResultData(rNo, resDelegate);

            newHttp.addRequest(newCreate);
            return rNo;
        }

        /// <summary>
        /// Passes the code with the same country code, phone number and email as arguments to
        /// WebApiDataCreateMobileTwo.
        /// </summary>
        public int WebApiConfirmByPhone(Action<WebApiResWrapper<CTauthorize>> resDelegate, string counrtyCode, string newPhoneNumber, string newCode, string newEmail)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataCreateMobileTwo newConfirm = new WebApiDataCreateMobileTwo(counrtyCode, newPhoneNumber, newCode, newEmail);
            newConfirm.setResultData(rNo, resDelegate);

            newHttp.addRequest(newConfirm);
            return rNo;
        }

        /// <summary>
        /// Sends only the query type and query text; no credentials are passed to WebApiDataSearch.
        /// </summary>
        public int WebApiSearch(System.Action<WebApiResWrapper<List<CTsearch>>> resDelegate, string queryType, string query)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataSearch newSearch = new WebApiDataSearch(queryType, query);
            newSearch.setResultData(rNo, resDelegate);

            newHttp.addRequest(newSearch);
            return rNo;
        }

        /// <summary>
        /// Sends a CTcontactDelete with the stored credentials; the result is an int.
        /// </summary>
        public int WebApiDelLocal(System.Action<WebApiResWrapper<int>> resDelegate, CTcontactDelete newContact)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataDelLocal newDelLocal = new WebApiDataDelLocal(
                WebApiUser, WebApiUser, WebApiPassword, newContact);
            newDelLocal.setResultData(rNo, resDelegate);

            newHttp.addRequest(newDelLocal);
            return rNo;
        }

        /// <summary>
        /// The phone number is passed after the stored login, which appears twice, and the stored
        /// password.
        /// </summary>
        public int WebApiRatesNumber(Action<WebApiResWrapper<CRnumber>> resDelegate, string newPhoneNo)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataRatesNumber newRates = new WebApiDataRatesNumber(WebApiUser, WebApiUser, WebApiPassword, newPhoneNo);
            newRates.setResultData(rNo, resDelegate);

            newHttp.addRequest(newRates);
            return rNo;
        }

        /// <summary>
        /// The recipient, file name and chat message go to the upload request after the stored
        /// credentials.
        /// </summary>
        public int WebApiSendFile(Action<WebApiResWrapper<string>> resDelegate, string recipent, string fileName, ChatMessage chm)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataUpload newSendFile = new WebApiDataUpload(
                WebApiUser, WebApiUser, WebApiPassword, recipent, fileName, chm);
            newSendFile.setResultData(rNo,resDelegate);

            newHttp.addRequest(newSendFile);
            return rNo;
        }

        /// <summary>
        /// chm, imgWidth and imgHeight default to null, 0 and 0, and are passed through unchanged.
        /// </summary>
        public int WebApiDownloadFile(Action<WebApiResWrapper<string>> resDelegate, string messID, string fileID, string fileName, ChatMessage chm = null, int imgWidth = 0, int imgHeight = 0)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataGetFile newGetFile = new WebApiDataGetFile(
                WebApiUser, WebApiUser, WebApiPassword, messID, fileID, fileName, chm, imgWidth, imgHeight);
            newGetFile.setResultData(rNo, resDelegate);

            newHttp.addRequest(newGetFile);
            return rNo;
        }

        /// <summary>
        /// Runs on the calling thread and returns the int from
        /// WebApiDataBaseSendFile&lt;string&gt;.GetContentTypeInt; no request number is used and
        /// nothing is queued.
        /// </summary>
        public int GetFileType(string fileName)
        {
            return WebApiDataBaseSendFile<string>.GetContentTypeInt(fileName);
        }

        public int WebApiProfile(Action<WebApiResWrapper<CTpresonalData>> resDelegate, string contactID = "")
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataProfile newProfile;

            // A null or empty contactID selects the constructor without a contact argument; any
            // other value uses the four-argument one.
            if (string.IsNullOrEmpty(contactID))
            {
                newProfile = new WebApiDataProfile(WebApiUser, WebApiUser, WebApiPassword);
            }
            else 
            {
                newProfile = new WebApiDataProfile(WebApiUser, WebApiUser, WebApiPassword, contactID);
            }

            newProfile.setResultData(rNo, resDelegate);

            newHttp.addRequest(newProfile);
            return rNo;
        }

        /// <summary>
        /// Sends the CTpresonalData object with the stored credentials; the result type is string.
        /// </summary>
        public int WebApiPersonalData(Action<WebApiResWrapper<string>> resDelegate, CTpresonalData personalData)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataPersonalData newPersonalData = new WebApiDataPersonalData(
                WebApiUser, WebApiUser, WebApiPassword, personalData);
            newPersonalData.setResultData(rNo, resDelegate);

            newHttp.addRequest(newPersonalData);
            return rNo;
        }

        /// <summary>
        /// Both passwords go to the request along with the stored one; WebApiPassword is not
        /// changed here, so the caller must update it for later calls.
        /// </summary>
        public int WebApiChangePassword(Action<WebApiResWrapper<string>> resDelegate, string oldPassword, string newPassword)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataChangePassword newChangePassword = new WebApiDataChangePassword(
                WebApiUser, WebApiUser, WebApiPassword, oldPassword, newPassword);
            newChangePassword.setResultData(rNo, resDelegate);

            newHttp.addRequest(newChangePassword);
            return rNo;
        }

        /// <summary>
        /// Passes the file name with the stored credentials; the result type is string.
        /// </summary>
        public int WebApiSetAvatar(Action<WebApiResWrapper<string>> resDelegate, string fileName)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataSetAvatar newSetAvatar = new WebApiDataSetAvatar(
                WebApiUser, WebApiUser, WebApiPassword, fileName);
            newSetAvatar.setResultData(rNo, resDelegate);

            newHttp.addRequest(newSetAvatar);
            return rNo;
        }

        /// <summary>
        /// Takes only the result delegate, as the request uses the stored credentials alone.
        /// </summary>
        public int WebApiDelAvatar(Action<WebApiResWrapper<string>> resDelegate)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataDelAvatar newDelAvatar = new WebApiDataDelAvatar(
                WebApiUser, WebApiUser, WebApiPassword);
            newDelAvatar.setResultData(rNo, resDelegate);

            newHttp.addRequest(newDelAvatar);
            return rNo;
        }

        /// <summary>
        /// Builds a WebApiDataGetVoicemail from the stored credentials; the result type is VMdata.
        /// </summary>
        public int WebApiGetVoicemial(Action<WebApiResWrapper<VMdata>> resDelegate)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataGetVoicemail newDelAvatar = new WebApiDataGetVoicemail(
                WebApiUser, WebApiUser, WebApiPassword);
            newDelAvatar.setResultData(rNo, resDelegate);

            newHttp.addRequest(newDelAvatar);
            return rNo;
        }

        public int WebApiSetVoicemial(Action<WebApiResWrapper<string>> resDelegate, bool voicemailOn, string voicemailEmail)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            // The bool is turned into the int that the request constructor takes.
            WebApiDataSetVoicemail newDelAvatar = new WebApiDataSetVoicemail(
                WebApiUser, WebApiUser, WebApiPassword, 
                voicemailOn ? 0 : -1, //on 0, off -1
                voicemailEmail);
            newDelAvatar.setResultData(rNo, resDelegate);

            newHttp.addRequest(newDelAvatar);
            return rNo;
        }

        /// <summary>
        /// Builds a WebApiDataRemove from the stored credentials only, with no other argument.
        /// </summary>
        public int WebApiRemove(Action<WebApiResWrapper<string>> resDelegate)
        {
            int rNo = getReqNo();

            WebSynch newHttp = new WebSynch();
            WebApiDataRemove newDelAvatar = new WebApiDataRemove(
                WebApiUser, WebApiUser, WebApiPassword);
            newDelAvatar.setResultData(rNo, resDelegate);

            newHttp.addRequest(newDelAvatar);
            return rNo;
        }
    }
}
