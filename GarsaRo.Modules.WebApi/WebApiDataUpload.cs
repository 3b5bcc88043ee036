/*
 * Uploads a chat attachment to upload.ashx for a recipient and reports the outcome together with
 * the chat message it belongs to. The file path reaches the file-sending base class through
 * getFile, and getData adds the sender and the recipient. processResult attaches the file name,
 * recipient, attachment type and message to ReqAtt, then judges the reply by its length alone.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Infrastructure.WebApi;
using Microsoft.Practices.Prism.Logging;
using Newtonsoft.Json;
using RennoZa.Common.Chat;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    public class WebApiDataUpload : WebApiDataBaseSendFile<string>
    {
        protected string userName;
        protected string userPassword;
        protected string recipent;
        private string fileName;
        private ChatMessage message;

        internal WebApiDataUpload(
           string Login,
           string userName, 
		   string userPassword,
           string recipent,        
		   string fileName,
           ChatMessage chm)
        {
            this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
            this.recipent = recipent;
		    this.fileName = fileName;
            message = chm;
	    }
        
         public string FileName
        {
		    get{return this.fileName;}
	    }

         public ChatMessage Message 
         {
             get { return message; }
         }

        protected override string getUrl()
        {
            return WebApiDataBase.SERVER + "upload.ashx";
        }
        
        protected override string getFile()
        {
            return this.fileName;
        }

        protected override string getData()
        {
            var data = new Dictionary<string, string>();
            // Only the user name and the recipient are sent; the stored password is not placed in
            // the form fields.
            data.Add("l", this.userName);
            data.Add("r", this.recipent);
            return CreateGeneric(data);
        }

        protected override void processResult(string resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();
            // These entries are added before the reply is judged, so they are present on both
            // success and failure.
            resultWrapper.ReqAtt.Add("FileName", fileName);
            resultWrapper.ReqAtt.Add("Address", recipent);
            // The numeric content type derived from the file name is stored as text.
            resultWrapper.ReqAtt.Add("AttType", GetContentTypeInt(fileName).ToString());
            resultWrapper.ReqAtt.Add("Message", this.message);

            // Only the length is checked: {"id":5} has 8 characters and passes, an empty body
            // gives 0, and any body of seven or more characters also counts as success.
            if (resultBody.Length >= 7)//OK - {"id":X}
            {                                    
                resultWrapper.ResCode = 200;      
                resultWrapper.ResData = resultBody;
            }
            else
            {
                resultWrapper.ResCode = 0;
            }
        }
    }
}
