using System;
using System.IO;
using System.Net;
using GarsaRo.Infrastructure;
using RennoZa.Common.Logger;

namespace GarsaRo.Modules.WebApi
{
    public abstract class WebApiDataBaseString<U> : WebApiDataBase, IWebRequest
    {
        /// <summary>
        /// Any object set here is added under the "data" key of ReqAtt on both success and failure,
        /// so callers get it back with the result.
        /// </summary>
        private object mPreData;
        private int reqID;
        private Action<WebApiResWrapper<U>> innerDelegate;

        public object PreData
        {
            get { return mPreData; }
            set { mPreData = value; }
        }
        /// <summary>
        /// return of method WebAvatarSearch:thread is called by :setResultData-method, call this method to pass results to main module
        /// innerDelegate = method to call after webrequest's thread is completed
        /// </summary>
        /// <param name="reqID">id in request queue</param>
        /// <param name="innerDelegate"></param>
        public void setResultData(int reqID, Action<WebApiResWrapper<U>> innerDelegate)
        {
            //// save innerDelegate-method for delegation in webrequest's thread-environment
            this.reqID = reqID;
            this.innerDelegate = innerDelegate;
        }

        /// <summary>
        /// gets to download url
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
        protected abstract void processResult(string resultBody, out WebApiResWrapper<U> resultWrapper);

        /// <summary>
        /// in principle derived calsses can overwrite this method to implement a different reaction on the response
        /// </summary>
        /// <param name="response"></param>
        protected virtual void processResponse(HttpWebResponse response)
        {
            
        }

        /// <summary>
        /// Runs after the Authorization and device headers are added and before the user agent is
        /// set, so overrides can add extra headers.
        /// </summary>
        protected virtual void setRequestHeader(ref HttpWebRequest request)
        {

        }

        /// <summary>
        /// call this method to send requst, automatically called after WebAvatarSearchSynch.executeMain
        /// </summary>
        /// <param name="reqUrl"></param>
        /// <param name="reqData"></param>
        /// <param name="creditentials"></param>
        /// <param name="resultBody"></param>
        /// <returns></returns>
        protected int executeRequest(string reqUrl, string reqData, string creditentials, out string resultBody)
        {
            resultBody = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(reqUrl);
            request.Credentials = new NetworkCredential(USER, PASSWORD);
            request.Method = "POST";
            request.Proxy = null;
            request.ContentType = "application/x-www-form-urlencoded";
            if (string.IsNullOrEmpty(creditentials) == false)
            {
                request.Headers.Add("Authorization", string.Format("Basic {0}", creditentials));
            }
            if (string.IsNullOrEmpty(Login) == false)
            {
                string textLoginInf = string.Format("{0}:{1}", Login, USER_AGENT);
                string textLogin = Md5Hasher.getHashFormated(textLoginInf);
                request.Headers.Add(DEVICE_ID_HEADER, textLogin);
            }
            setRequestHeader(ref request);
            string textAgent = string.Format("{0};{1};{2}", USER_AGENT, USER_PLATFORM, WebApiDataBase.cDv);
            request.UserAgent = textAgent;
            HttpWebResponse response = null;
            try
            {
                using (Stream dataStream = request.GetRequestStream())
                {
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                    byte[] byte1 = encoding.GetBytes(reqData);
                    dataStream.Write(byte1, 0, byte1.Length);
                    response = (HttpWebResponse)request.GetResponse();
                }
            }
            catch (System.Exception ex)
            {
                // A certificate trust failure is reported as 501 and every other send or receive
                // error as 500, so the two can be told apart.
                if (ex is WebException && (ex as WebException).Status == WebExceptionStatus.TrustFailure)
                {
                    return 501;
                }

                return 500;
            }

            // Called before the body is read, so an override can inspect the headers of the
            // response.
            processResponse(response);

            // Response and reader are closed once read, so the connection is free for the next
            // request.
            string responseText;
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
            {
                responseText = reader.ReadToEnd();
            }

            // Unlike the download variant, the result code here comes from the body: an empty body
            // means code 0.
            if (responseText.Length == 0)
            {
                resultBody = "";
                return 0;
            }
            // A three-character body that parses as an integer is a result code, and resultBody is
            // cleared; "407" gives 407, while "abc" is passed on as data.
            if (responseText.Length == 3)
            {
                try
                {
                    int resCode = Convert.ToInt32(responseText);
                    resultBody = "";
                    return resCode;
                }
                catch
                {
                }
            }
            resultBody = responseText;
            return 200;
        }

        public void processRequest()
        {
            string url = getUrl();
            string data = getData();
            string creditentials = getCreditentials();

            string jsonString;
            resCode = executeRequest(url, data, creditentials, out jsonString);
            //// resCode : valid codes: 200-203, 400-438, 500

            //// only 200-smth returns data
            if (resCode > 0 && string.IsNullOrEmpty(jsonString) == false)
            {
                WebApiResWrapper<U> resultWrapper;
                processResult(jsonString, out resultWrapper);
                resultWrapper.ReqID = reqID;

                if (PreData != null)
                {
                    resultWrapper.ReqAtt.Add("data", PreData);
                }

                this.innerDelegate(resultWrapper);
            }
            else
            {
                //// failed
                WebApiResWrapper<U> resultWrapper = new WebApiResWrapper<U>();
                resultWrapper.ReqID = reqID;
                resultWrapper.ResCode = resCode;

                if (PreData != null)
                {
                    resultWrapper.ReqAtt.Add("data", PreData);
                }

                this.innerDelegate(resultWrapper);
                CommonLogger.Warn("WebApiDataBaseString, ProcessRequest: no data obtained", null);
            }
        }
    }
}
