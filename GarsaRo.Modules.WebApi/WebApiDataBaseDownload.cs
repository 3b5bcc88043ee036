using GarsaRo.Infrastructure;
using System;
using System.IO;
using System.Net;
using RennoZa.Common.Logger;

namespace GarsaRo.Modules.WebApi
{
    /// <summary>
    /// Download objects, created by factory method pattern 
    /// uses generics to map presentation objects
    /// </summary>
    /// <typeparam name="U"></typeparam>
    public abstract class WebApiDataBaseDownload<U> : WebApiDataBase, IWebRequest
    {
        private int reqID;
        private Action<WebApiResWrapper<U>> innerDelegate;

        /// <summary>
        /// return of method WebAvatarSearch:thread is called by :setResultData-method, call this method to pass results to main module
        /// reqID = id in request queue, innterDelegate = method to call after webrequest's thread is completed
        /// </summary>
        /// <param name="reqID"></param>
        /// <param name="innerDelegate"></param>
        public void setResultData(int reqID, Action<WebApiResWrapper<U>> innerDelegate)
        {
            //// save innerDelegate-method for delegation in webrequest's thread-environment
            this.reqID = reqID;
            this.innerDelegate = innerDelegate;
        }

        /// <summary>
        /// gets to download concrect
        /// </summary>
        /// <returns></returns>
        protected abstract string getUrl();

        /// <summary>
        /// get login string  
        /// </summary>
        /// <returns></returns>
        protected abstract string getCreditentials();

        /// <summary>
        /// get data as string
        /// </summary>
        /// <returns></returns>
        protected abstract string getData();

        /// <summary>
        /// process result string after success execution of webrequest
        /// result string has to be parsed and transformed in presentation object ( see pres. object casses in Infrastructure.dll  )
        /// </summary>
        /// <param name="resultBody"></param>
        /// <param name="resultWrapper">output of parsed result includes ReqID</param>
        protected abstract void processResult(Stream resultBody, out WebApiResWrapper<U> resultWrapper);

        /// <summary>
        /// call this method to send requst, automatically called after WebAvatarSearchSynch.executeMain
        /// </summary>
        /// <param name="reqUrl"></param>
        /// <param name="reqData"></param>
        /// <param name="creditentials"></param>
        /// <param name="resultBody"></param>
        /// <returns></returns>
        protected int executeRequest(string reqUrl, string reqData, string creditentials, out Stream resultBody)
        {
            resultBody = null;
            // Each call builds a fresh request, so headers set here do not carry over between
            // queued calls.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(reqUrl);
            request.Credentials = new NetworkCredential(USER, PASSWORD);
            request.Method = "POST";
            request.Proxy = null;
            request.ContentType = "application/x-www-form-urlencoded";
            if (string.IsNullOrEmpty(creditentials) == false)
            {
                request.Headers.Add("Authorization", string.Format("Basic {0}", creditentials));
            }
            // The device header is sent only when a login is set; its value is the formatted MD5
            // of "login:user agent", so it changes if either part changes.
            if (string.IsNullOrEmpty(Login) == false)
            {
                string textLoginInf = string.Format("{0}:{1}", Login, USER_AGENT);
                string textLogin = Md5Hasher.getHashFormated(textLoginInf);
                request.Headers.Add(DEVICE_ID_HEADER, textLogin);
            }
            string textAgent = string.Format("{0};{1};{2}", USER_AGENT, USER_PLATFORM, WebApiDataBase.cDv);
            request.UserAgent = textAgent;
            HttpWebResponse response = null;
            string contentType = "";
            MemoryStream body = new MemoryStream();
            try
            {
                using (Stream dataStream = request.GetRequestStream())
                {
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                    byte[] byte1 = encoding.GetBytes(reqData);
                    dataStream.Write(byte1, 0, byte1.Length);
                    response = (HttpWebResponse)request.GetResponse();
                    contentType = response.ContentType;
                    // The body is copied and the response closed, so its connection is free for
                    // the next request.
                    using (response)
                    {
                        response.GetResponseStream().CopyTo(body);
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                // Only HTTP status errors return their own status code. Any other WebException
                // status falls through to the content-type checks below with response still null.
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse errorResponse = wex.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        int status = (int)errorResponse.StatusCode;
                        errorResponse.Close();
                        return status;
                    }
                    else
                    {
                        return 500;
                    }
                }
            }
            catch (Exception)
            {
                return 500;
            }

            // The server's result code is read from the Content-Type header here, not from the
            // body: an empty header means code 0 and no body.
            if (contentType.Length == 0)
            {
                return 0;
            }
            // A three-character content type is taken as a numeric result code; if it does not
            // parse it is treated as a normal response.
            if (contentType.Length == 3)
            {
                try
                {
                    int resCode = Convert.ToInt32(contentType);
                    return resCode;
                }
                catch { }
            }
            // The copied body is handed to processResult unread.
            body.Position = 0;
            resultBody = body;
            return 200;
        }

        public void processRequest()
        {
            string url = getUrl();
            string data = getData();
            string creditentials = getCreditentials();

            Stream jsonString;
            // When resCode is 0 or a parsed code, jsonString stays null, so the failure branch
            // runs and only ResCode is reported.
            resCode = executeRequest(url, data, creditentials, out jsonString);
            //resCode : valid codes: 200-203, 400-438, 500

            //// only 200-smth returns data
            if (resCode > 0 && jsonString != null)
            {
                WebApiResWrapper<U> resultWrapper;
                processResult(jsonString, out resultWrapper);
                resultWrapper.ReqID = reqID;
                // Runs on the request thread, so the delegate must marshal to the UI itself if it
                // needs to.
                this.innerDelegate(resultWrapper);
            }
            else
            {
                //// failed
                WebApiResWrapper<U> resultWrapper = new WebApiResWrapper<U>();
                resultWrapper.ReqID = reqID;
                resultWrapper.ResCode = resCode;
                this.innerDelegate(resultWrapper);
                CommonLogger.Warn("WebApiDataBaseString, ProcessRequest: no data obtained", null);
            }
        }
    }
}
