/*
 * Declares the client for the service's web API. Callers set WebApiUser and WebApiPassword, or
 * pass credentials per call, and then start requests for authorization, server balancing, balance,
 * plans, contacts, history, search, registration by login or phone, rates, file transfer, profile,
 * avatar and voicemail. Each request method takes an Action over WebApiResWrapper<T>, where T is
 * the result type, and returns an int. Only GetFileType takes no callback.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Chat;

namespace GarsaRo.Infrastructure
{
    public interface IWebApi
    {
        /// <summary>
        /// Stored credentials; several methods also take a login and password per call.
        /// </summary>
        string WebApiUser { get; set; }
        string WebApiPassword { get; set; }
        int WebApiAuthorize(Action<WebApiResWrapper<CTauthorize>> resDelegate, string newSipUser, string newLogin, string newPassword);
        int WebApiBalancing(Action<WebApiResWrapper<BServers>> resDelegate, string newSipUser, string newLogin, string newPassword);
        int WebApiBalance(Action<WebApiResWrapper<CBalance>> resDelegate, string newSipUser, string newLogin, string newPassword);
        int WebApiGetPlans(Action<WebApiResWrapper<List<WAPlansOne>>> resDelegate, string newSipUser, string newLogin, string newPassword);
        /// <summary>
        /// Same parameters as WebApiGetPlans plus the planId to fetch, and it answers with a single
        /// WAPlanMany instead of a list.
        /// </summary>
        int WebApiGetPlan(Action<WebApiResWrapper<WAPlanMany>> resDelegate, string newSipUser, string newLogin, string newPassword, int planId);
        int WebApiGetAvatar(Action<WebApiResWrapper<Bitmap>> resDelegate, string contactID, DateTime alc);
        /// <summary>
        /// Takes a list of contact ids and a separate list of DateTime values, where
        /// WebApiGetAvatar takes just one of each.
        /// </summary>
        int WebApiGetSearchAvatar(Action<WebApiResWrapper<Bitmap>> resDelegate, List<string> contactID, List<DateTime> alc);
        /// <summary>
        /// The contact parameter defaults to the string "0" when left out.
        /// </summary>
        int WebApiGetLocal(Action<WebApiResWrapper<List<CTcontact>>> resDelegate, string newSipUser, string newLogin, string userPassword, string contact = "0");
        /// <summary>
        /// All filters are optional and default to null, so a bare call passes only the callback;
        /// from and size are nullable ints and lastModSince a nullable DateTime.
        /// </summary>
        int WebApiGetHistory(Action<WebApiResWrapper<HistoryFullData>> resDelegate, string firstOrLast = null, string id = null, string resource = null, int? from = null, int? size = null, DateTime? lastModSince = null);
        int WebApiDeleteHistory(Action<WebApiResWrapper<string>> resDelegate, string entryId);
        /// <summary>
        /// params lets callers list the ids inline, for example WebApiSetAsRead(cb, 3, 7); a call
        /// with no ids passes an empty array, not null.
        /// </summary>
        int WebApiSetAsRead(Action<WebApiResWrapper<string>> resDelegate, params int[] ids);
        int WebApiHello(Action<WebApiResWrapper<HData>> resDelegate, string newLogin);
        int WebApiRegister(Action<WebApiResWrapper<int>> resDelegate, string newLogin, string newPassword, string newEmail);
        /// <summary>
        /// Both phone methods take a country code and a phone number; this one adds a callback
        /// flag, while the confirm method adds the code received.
        /// </summary>
        int WebApiRegisterByPhone(Action<WebApiResWrapper<CTauthorize>> resDelegate, string counrtyCode, string newPhoneNumber, string newEmail, bool callback);
        int WebApiConfirmByPhone(Action<WebApiResWrapper<CTauthorize>> resDelegate, string counrtyCode, string newPhoneNumber, string newCode, string newEmail);
        int WebApiSearch(Action<WebApiResWrapper<List<CTsearch>>> resDelegate, string queryType, string query);
        /// <summary>
        /// newExistingId is optional and defaults to null.
        /// </summary>
        int WebApiAddLocal(Action<WebApiResWrapper<CTcontact>> resDelegate, CTcontactAdd newContact, string newExistingId = null);
        int WebApiSetLocal(Action<WebApiResWrapper<CTcontact>> resDelegate, CTcontactChange newContact);
        int WebApiDelLocal(Action<WebApiResWrapper<int>> resDelegate, CTcontactDelete newContact);
        int WebApiRatesNumber(Action<WebApiResWrapper<CRnumber>> resDelegate, string newPhoneNo);
        int WebApiSendFile(Action<WebApiResWrapper<string>> resDelegate, string recipent, string fileName, ChatMessage chm);
        /// <summary>
        /// chm defaults to null, and imgWidth and imgHeight to 0.
        /// </summary>
        int WebApiDownloadFile(Action<WebApiResWrapper<string>> resDelegate, string messID, string fileID, string fileName, ChatMessage chm = null, int imgWidth = 0, int imgHeight = 0);
        int WebApiProfile(Action<WebApiResWrapper<CTpresonalData>> resDelegate, string contactID = "");
        int WebApiPersonalData(Action<WebApiResWrapper<string>> resDelegate, CTpresonalData personalData);
        int WebApiChangePassword(Action<WebApiResWrapper<string>> resDelegate, string oldPassword, string newPassword);
        /// <summary>
        /// Has no callback: it returns its int result straight away.
        /// </summary>
        int GetFileType(string fileName);
        int WebApiSetAvatar(Action<WebApiResWrapper<string>> resDelegate, string fileName);
        int WebApiDelAvatar(Action<WebApiResWrapper<string>> resDelegate);
        int WebApiGetVoicemial(Action<WebApiResWrapper<VMdata>> resDelegate);
        int WebApiSetVoicemial(Action<WebApiResWrapper<string>> resDelegate, bool voicemailOn, string voicemailEmail);
        int WebApiRemove(Action<WebApiResWrapper<string>> resDelegate);
    }
}
