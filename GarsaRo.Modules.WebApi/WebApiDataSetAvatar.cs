/*
 * Uploads an avatar image to avatar.ashx with the action "add" and reads the reply as a date.
 * getFile hands the file path to the file-sending base class, and getData adds the account fields.
 * processResult parses the body into ResDate and, on success, adds that date and the file name to
 * ReqAtt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Infrastructure.WebApi;
using Microsoft.Practices.Prism.Logging;
using Newtonsoft.Json;
using RennoZa.Common.Logger;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    internal class WebApiDataSetAvatar : WebApiDataBaseSendFile<string>
    {
        protected string userName;
        protected string userPassword;
	    private string fileName;
        private DateTime resDate;
        
        public WebApiDataSetAvatar(
            string Login, 
            string userName, 
		    string userPassword,	
		    string fileName)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;	
		    this.fileName = fileName;
	    }
        
        public string FileName
        {
		    get{return this.fileName;}
	    }

        public DateTime ResDate
        {
            get { return resDate; }
        }

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "avatar.ashx";
        }
        
        /// <summary>
        /// Returns the stored path unchanged; the constructor does not check whether the file
        /// exists.
        /// </summary>
        protected override string getFile()
        {
            return this.fileName;
        }

        protected override string getData()
        {
            var data = new Dictionary<string, string>();
            data.Add("l", this.userName);
            data.Add("p", this.userPassword);
            data.Add("a", "add");
            return CreateGeneric(data);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();

            try 
            {            
                // Convert.ToDateTime parses with the current culture; a null body yields
                // DateTime.MinValue without throwing and counts as success.
                resDate = Convert.ToDateTime(resultBody);
                // ResCode is set before the ReqAtt entries are added; if adding them throws, the
                // catch resets ResCode to 0.
                resultWrapper.ResCode = 200;
                resultWrapper.ReqAtt.Add("AttDateTime", resDate);
                resultWrapper.ReqAtt.Add("fileName", this.fileName);
                resultWrapper.ResData = resultBody;
            }
            catch
            {
                // Nothing is logged here, and resDate keeps its earlier value because the
                // assignment above never ran.
                resultWrapper.ResCode = 0;
            }
        }
    }
}
