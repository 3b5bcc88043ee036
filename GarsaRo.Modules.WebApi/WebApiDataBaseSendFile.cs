using GarsaRo.Infrastructure;
using System;
using System.IO;
using System.Net;

namespace GarsaRo.Modules.WebApi
{
    /// /// <summary>
    /// for uploading user's avatar 
    /// uses generics to map presentation objects
    /// </summary>
    /// <typeparam name="U"></typeparam>
    public abstract class WebApiDataBaseSendFile<U> : WebApiDataBase, IWebRequest
    {
        /// <summary>
        /// ret urn of method WebAvatarSearch:thread is called by :setResultData-method
        /// reqID = id in request queue, innterDelegate = method to call after webrequest's thread is completed, 
        /// progressDelegate = method to update progress of upload ( not in every thread ) 
        /// </summary>
        /// <param name="reqID"></param>
        /// <param name="innerDelegate"></param>
        /// <param name="progressDelegate"></param>
        /// 
        public void setResultData(int reqID, Action<WebApiResWrapper<U>> innerDelegate, Action<int, double> progressDelegate = null)
        {
            //// save innerDelegate-method for delegation in webrequest's thread-environment
            //// save progressDelegate-method for delegation in webrequest's thread-environment
            this.reqID = reqID;
            this.innerDelegate = innerDelegate;
            this.progressDelegate = progressDelegate;
        }

        /// <summary>
        /// get url to upload converete
        /// </summary>
        /// <returns></returns>
        protected abstract string getUrl();

        /// <summary>
        /// get whole fill to upload
        /// </summary>
        /// <returns></returns>
        protected abstract string getFile();

        /// <summary>
        /// creates upload file
        /// </summary>
        /// <returns></returns>
        protected abstract string getData();

        /// <summary>
        /// process result string after success execution of webrequest
        /// result string has to be parsed and transformed in presentation object ( see pres. object casses in Infrastructure.dll  )
        /// </summary>
        /// <param name="resultBody"></param>
        /// <param name="resultWrapper">output of parsed result includes ReqID</param>
        protected abstract void processResult(string resultBody, out WebApiResWrapper<U> resultWrapper);

        /// <summary>
        /// Opened in processRequest and closed once the upload completes; it is held only so that
        /// the file stays readable until then.
        /// </summary>
        private FileStream fileData;
        private int reqID;
        private Action<WebApiResWrapper<U>> innerDelegate;
        private Action<int, double> progressDelegate;
        private void UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            if (fileData != null)
            {
                fileData.Close();
            }

            // A failed or cancelled upload has no Result to read; it is reported as 500, as the
            // other calls report a failed send.
            if (e.Error != null || e.Cancelled)
            {
                WebApiResWrapper<U> failed = new WebApiResWrapper<U>();
                failed.ReqID = reqID;
                failed.ResCode = resCode = 500;
                this.innerDelegate(failed);
                return;
            }

            // The reply is decoded as ASCII, so bytes outside ASCII do not survive into
            // resultString.
            char[] chars = new char[System.Text.Encoding.ASCII.GetCharCount(e.Result, 0, e.Result.Length)];
            System.Text.Encoding.ASCII.GetChars(e.Result, 0, e.Result.Length, chars, 0);
            string resultString = new string(chars);
            bool parseOk = false;

            if (string.IsNullOrEmpty(resultString))
            {
                resCode = 0;
                parseOk = true;
            }

            // A reply of up to three characters that parses as an integer is a result code. Empty
            // input also passes here and Convert.ToInt32("") throws, so parseOk is reset to false
            // and the empty reply falls through to processResult.
            if (resultString.Length <= 3)
            {
                int intValue = 0;
                try
                {
                    intValue = Convert.ToInt32(resultString);
                    resCode = intValue;
                    parseOk = true;
                }
                catch
                {
                    parseOk = false;
                }
            }

            // When a bare result code arrived, no data is produced and the wrapper carries only
            // ReqID and ResCode.
            if (parseOk == true)
            {
                WebApiResWrapper<U> resultWrapper = new WebApiResWrapper<U>();
                resultWrapper.ReqID = reqID;
                resultWrapper.ResCode = resCode;
                this.innerDelegate(resultWrapper);
                return;
            }
            WebApiResWrapper<U> rW;
            processResult(resultString, out rW);
            rW.ReqID = reqID;
            this.innerDelegate(rW);
        }

        private void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (progressDelegate == null)
            {
                return;
            }
            // ProgressPercentage runs 0..100 and is scaled to 0.0..1.0; 45 percent gives 0.45.
            double newValue = e.ProgressPercentage / 100.0;
            progressDelegate(reqID, newValue);
        }

        /// <summary>
        /// The upload runs asynchronously, so this returns before the result delegate fires; the
        /// queue thread moves on to the next request straight away.
        /// </summary>
        public void processRequest()
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            wc.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadProgressChanged);
            wc.UploadFileCompleted += new UploadFileCompletedEventHandler(UploadFileCompleted);
            wc.Credentials = new NetworkCredential(USER, PASSWORD);
            string creditentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", USER, PASSWORD)));

            if (string.IsNullOrEmpty(creditentials) == false)
            {
                wc.Headers.Add("Authorization", string.Format("Basic {0}", creditentials));
            }

            string file = getFile();
            Uri server = new Uri(getUrl());
            // getData output is appended as a query string relative to the server URL, not sent in
            // the body.
            string data = "?" + getData();
            try
            {
                fileData = new System.IO.FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                string contentType = GetContentType(file);
                wc.Headers.Add("Content-Type", contentType);
                Uri uri = new Uri(server, data);
                wc.UploadFileAsync(uri, file);
            }
            catch
            {
                // Any failure while opening the file or starting the upload is reported as 407,
                // which ErrorCodeSelector maps to "Invalid content type".
                resCode = 407;
                WebApiResWrapper<U> resultWrapper = new WebApiResWrapper<U>();
                resultWrapper.ReqID = reqID;
                resultWrapper.ResCode = resCode;
                this.innerDelegate(resultWrapper);
            }
        }

        /// <summary>
        /// Matching is case-insensitive on the extension; an unlisted extension, or a name without
        /// one, gives "unknown".
        /// </summary>
        public static string GetContentType(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();
            string result;
            switch (extension)
            {
                case ".gif":
                case ".jpeg":
                case ".png":
                    // The MIME subtype reuses the extension without its dot, so ".png" becomes
                    // "image/png".
                    result = "image/" + extension.Substring(1);
                    break;
                case ".jpg":
                    result = "image/jpeg";
                    break;
                case ".mov":
                    result = "video/quicktime";
                    break;
                case ".avi":
                case ".mp4":
                    result = "video/mp4";
                    break;
                case ".m4v":
                    result = "video/x-m4v";
                    break;
                case ".3gpp":
                    result = "video/3gpp";
                    break;
                case ".mpeg":
                case ".3gp":
                case ".wav":
                case ".amr":
                    result = "audio/" + extension.Substring(1);
                    break;
                case ".aif":
                case ".aiff":
                case ".aifc":
                    result = "audio/aiff";
                    break;
                case ".mp3":
                    result = "audio/wav";
                    break;
                default:
                    result = "unknown";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns 0 for image, 1 for video, 2 for audio and 3 for anything else, including
        /// "unknown".
        /// </summary>
        public static int GetContentTypeInt(string fileName)
        {
            string ct = GetContentType(fileName);
            if (ct.Contains("image"))
            {
                return 0;
            }
            else if (ct.Contains("video"))
            {
                return 1;
            }
            else if (ct.Contains("audio"))
            { 
                return 2; 
            } 
            
            return 3;

        }
    }
}
