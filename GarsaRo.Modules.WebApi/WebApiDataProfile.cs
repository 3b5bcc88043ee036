/*
 * Fetches a profile from the profile endpoint, authorised with the shared USER and PASSWORD. It
 * sends the login name and password, and optionally another login to check. The parsed
 * CTpresonalData is both returned in the wrapper and kept in profileData for the ProfileData
 * property.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataProfile : WebApiDataBaseString<CTpresonalData>
    {
        /// <summary>
        /// This is set only by a successful processResult. It stays null before that, and after a
        /// failed parse it keeps its previous value.
        /// </summary>
        private CTpresonalData profileData;
		protected string userName = "";
		protected string userPassword = "";
        protected string checkLogin = "";

        public WebApiDataProfile(string Login, string userName, string userPassword)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            this.checkLogin = "";
        }

        /// <summary>
        /// This overload adds a login to check. An empty string behaves like the three-argument
        /// constructor.
        /// </summary>
        public WebApiDataProfile(string Login, string userName, string userPassword, string checkLogin)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            this.checkLogin = checkLogin;
        }

        public CTpresonalData ProfileData
        {
            get
            {
                return profileData;
            }
        }

        public string CheckLogin
        {
            get
            {
                return this.checkLogin;
            }
        }

		protected override string getUrl()
		{
			return SERVER + "profile.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

        /*
         * {"l":"<login>",
	"p":"<password>"}
         */
		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("l", this.userName);
            d.Add("p", this.userPassword);
            // The "cl" field is sent only for a non-empty checkLogin, so both constructors can
            // share this method.
            if (!string.IsNullOrEmpty(this.checkLogin))
            {
                d.Add("cl", this.checkLogin);                
            }
            return CreateGeneric(d);
		}

        protected override void processResult(string resultBody, out WebApiResWrapper<CTpresonalData> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<CTpresonalData>();
            try
            {
                // The field is assigned only after deserialisation succeeds, because an exception
                // skips the assignment.
                profileData = JsonConvert.DeserializeObject<CTpresonalData>(resultBody);
                resultWrapper.ResData = profileData;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataProfile, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }
	}    
}
