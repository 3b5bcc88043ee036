/*
 * Downloads a chat file by id from the download endpoint and writes it to fileName. On success the
 * wrapper reports the file path plus the file id, message id and optional ChatMessage in ReqAtt. A
 * three-byte body that parses as an integer is treated as a server status code: nothing is written
 * and that number becomes ResCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

using GarsaRo.Infrastructure;
using RennoZa.Common.Chat;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataGetFile : WebApiDataBaseDownload<string>
    {
		protected string userName = "";
		protected string userPassword = "";
        protected ChatMessage chm = null;
		protected string messID = "";
        protected string fileID = "";		
        protected string fileName = "";
		protected int imgWidth;
		protected int imgHeight;

        public WebApiDataGetFile(string Login, string userName, string userPassword, string messID, string fileID, string fileName, ChatMessage chm, int imgWidth = 0, int imgHeight = 0)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
			this.messID = messID;
            this.fileID = fileID;
            this.fileName = fileName;
			this.imgWidth = imgWidth;
			this.imgHeight = imgHeight;
            this.chm = chm;
        }

		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}

		protected override string getUrl()
		{
			return SERVER + "download.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();

			// For an outgoing message the login field is the message's Address. For an incoming
			// message, or when chm is null, it is the user's own name. No password is sent in the
			// fields.
			if (chm != null && chm.Incoming == false)
			{
				d.Add("l", chm.Address);
			}
			else
			{
				d.Add("l", this.userName);
			}
			d.Add("id", this.fileID);                        

            if (imgWidth != 0 && imgHeight != 0)
            {
                d.Add("w", imgWidth.ToString());
                d.Add("h", imgHeight.ToString());
            }

            return CreateGeneric(d);
		}

        protected override void processResult(Stream resultBody, out WebApiResWrapper<string> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<string>();
            
            try
            {
				using (MemoryStream memStream = new MemoryStream())
				{
					resultBody.CopyTo(memStream);
					byte[] byteArray = memStream.ToArray();
					// The whole body is buffered so its length can be checked first. A body of
					// "404" parses to 404, is logged and returned as ResCode 404 with ResData "".
					// Any other three-byte file content that parses as an integer takes the same
					// path.
					if (byteArray.Length == 3)
					{
						string val = Encoding.UTF8.GetString(byteArray);
						int ival;
						if (Int32.TryParse(val, out ival))
						{
							RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataAuthorize, ProcessRequest: error: code : " + ival.ToString(), null);
							resultWrapper.ResData = "";
							resultWrapper.ResCode = ival;
							return;
						}
					}
					// The bytes are written to fileName, replacing an existing file. A relative
					// name resolves against the current directory, and any IO exception falls
					// through to the catch with ResCode 0.
					File.WriteAllBytes(this.fileName, byteArray);
				}
                // ReqAtt entries are added only after a successful write. On the early status-code
                // return and in the catch they are absent.
                resultWrapper.ReqAtt.Add("fileid", fileID);
				resultWrapper.ReqAtt.Add("messid", messID);
				if (this.chm != null)
					resultWrapper.ReqAtt.Add("mess", this.chm);
                resultWrapper.ResData = fileName;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataAuthorize, ProcessRequest: error: ", ex);
                resultWrapper.ResData = "";
                resultWrapper.ResCode = 0;
            }
        }				
	}    
}
