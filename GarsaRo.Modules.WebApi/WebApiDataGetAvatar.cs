/*
 * Downloads an avatar image for a SIP id from the avatar endpoint and decodes the byte stream into
 * a Bitmap. Width and height are requested only when both are given. The wrapper always carries
 * the SIP id and the ALC timestamp ticks in ReqAtt, so a caller can match a reply, even a failed
 * one, to its request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;

using Newtonsoft.Json;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.WebApi
{
    class WebApiDataGetAvatar : WebApiDataBaseDownload<Bitmap>
    {
		protected string userName = "";
		protected string userPassword = "";		
		protected string mSipID = "";
        protected DateTime alc;
		protected int imgWidth;
		protected int imgHeight;
		public WebApiDataGetAvatar(string Login, string userName, string userPassword, string sipID, DateTime alc, int imgWidth = 0, int imgHeight = 0)
        {
			this.Login = Login;
            this.userName = userName;
            this.userPassword = userPassword;
			this.mSipID = sipID;
            // Rebuilding the DateTime from Ticks keeps the instant but resets Kind to Unspecified.
            this.alc = new DateTime(alc.Ticks);
			this.imgWidth = imgWidth;
			this.imgHeight = imgHeight;
        }

		public string SipID
		{
			get
			{
				return this.mSipID;
			}
		}

		protected override string getUrl()
		{
			return SERVER + "avatar.ashx";
		}

        protected override string getCreditentials()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));
        }

        /*
{
 "l":"<login>",
 "p":"<password>",
 "a":"get",
 "av":"<avatar sip id>",
 "w":"47.656250",
 "h":"50.000000"
}
         */
		protected override string getData()
		{
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("l", this.userName);
            d.Add("p", this.userPassword);            
            d.Add("a", "get");
            d.Add("av", this.mSipID);

            // Size fields are added only when both dimensions are non-zero. A width of 48 with a
            // height of 0 therefore sends neither value.
            if (imgWidth != 0 && imgHeight != 0)
            {
                d.Add("w", imgWidth.ToString());
                d.Add("h", imgHeight.ToString());
            }

            return CreateGeneric(d);
		}

        protected override void processResult(Stream resultBody, out WebApiResWrapper<Bitmap> resultWrapper)
        {
            resultWrapper = new WebApiResWrapper<Bitmap>();
            // ReqAtt is filled before the try, so SIPID and ALC are present even when decoding
            // fails.
            resultWrapper.ReqAtt.Add("SIPID", mSipID);
            resultWrapper.ReqAtt.Add("ALC", alc.Ticks);
            try
            {
                // A stream that is not a valid image makes the Bitmap constructor throw. That
                // exception is logged and gives ResCode 0 with no ResData.
                Bitmap image = new Bitmap(resultBody);
                resultWrapper.ResData = image;
                resultWrapper.ResCode = 200;
            }
            catch (Exception ex)
            {
                RennoZa.Common.Logger.CommonLogger.Warn("WebApiDataAuthorize, ProcessRequest: error: ", ex);
                resultWrapper.ResCode = 0;
            }
        }				
	}    
}
