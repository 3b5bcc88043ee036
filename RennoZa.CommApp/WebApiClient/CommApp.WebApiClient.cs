/*
 * Sends HTTP requests to a web API and reports a numeric result code back to registered handlers.
 * WebApiDataBase holds static settings that every request reads at send time: credentials, header
 * values and the app version. It also has helpers for form encoding and MD5 hashing. Three
 * abstract request bases implement IWebRequest.processRequest: one for an asynchronous file
 * upload, and two for a synchronous form POST that read the reply either as a stream or as a
 * string. Subclasses supply the URL, the body and credentials, and parse the reply. The base
 * stores resCode and then runs processResult(), which passes the request to inner and then outer
 * handlers, on a Control's thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Reflection;


using System.Diagnostics;

using RennoZa.Common.Logger;

namespace RennoZa.CommApp.WebApiClient
{
    /// <summary>
    /// Holds the result code and the login used by every request type, plus the process-wide static
    /// settings they read.
    /// </summary>
    public class WebApiDataBase
    {
        /// <summary>
        /// Result of the last request: 200 on success, 0 for an empty reply, 500 on a transport
        /// failure, 501 on a certificate trust failure, or a numeric code sent by the server.
        /// </summary>
        protected int resCode;
        public int ResCode { get { return resCode; } }

        /// <summary>
        /// When this is non-empty, executeRequest adds a device-id header hashed from Login and
        /// headerUserAgent. When it is empty, no such header is sent.
        /// </summary>
        protected string Login = "";

        /// <summary>
        /// These static values are shared by all requests in the process and are read when each
        /// request is built, so a change affects only later requests.
        /// </summary>
        public static string serwerAddr = "";
        public static string user = "";
        public static string password = "";
        /// <summary>
        /// Used as a header name, so it must be set before any request is sent with a non-empty
        /// Login.
        /// </summary>
        public static string DEVICE_ID_HEADER = "";
        public static string headerUserAgent = "";
        public static string headerPlatform = "";

        public static Version _ver = Assembly.GetEntryAssembly().GetName().Version;
        public static string cDv = _ver.Major + "." + _ver.Minor + "." + _ver.Build;
        /// <summary>
        /// Holds the name of the PlatformID value, such as "Win32NT".
        /// </summary>
        public static string cOsvn = Environment.OSVersion.Platform.ToString();

        public WebApiDataBase()
        {
        }

        /// <summary>
        /// Keys and values are URL encoded, so a '&amp;' or '=' inside a value stays in its field. An
        /// empty dictionary gives "".
        /// </summary>
        public string CreateGeneric(Dictionary<string, string> reqList)
        {
            string str = "";
            foreach (KeyValuePair<string, string> req in reqList)
            {
                // Example: {a: "x y", b: null} builds "a=x%20y&b=&". A null value is sent as an
                // empty field.
                str = str + Uri.EscapeDataString(req.Key) + "=" + Uri.EscapeDataString(req.Value ?? "") + "&";
            }
            // Because values are escaped, the only trailing '&' is the one the loop appended, so
            // trimming removes just that separator.
            str = str.TrimEnd(new char[] { '&' });
            return str;
        }

        /// <summary>
        /// Groups the 32 hex characters as 8-4-4-4-12, in the same layout as a GUID. Example:
        /// "0123456789abcdef0123456789abcdef" becomes "01234567-89ab-cdef-0123-456789abcdef". An
        /// MD5 hex string is always 32 characters long, so the grouping always applies.
        /// </summary>
        public static string getMd5HashFormated(string input)
        {
            string mdHash = GetMd5Hash(input);
            if (mdHash.Length==32)
            {
                mdHash = mdHash.Substring(0, 8) + "-" + mdHash.Substring(8, 4) + "-" + mdHash.Substring(12, 4) + "-" + mdHash.Substring(16, 4) + "-" + mdHash.Substring(20, 12);
            }
            return mdHash;
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of input and writes the 16 hash bytes as 32 lowercase hex
        /// characters, two per byte.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int n = 0; n < data.Length; n++)
            {
                sBuilder.Append(data[n].ToString("x2"));
            }
            return sBuilder.ToString();
        }

    }

    /// <summary>
    /// Uploads one file asynchronously with WebClient. After processRequest returns, the completion
    /// and progress events set resCode and progresFactor. Each event then calls inner handlers
    /// before outer ones. U is the type the handlers receive, and this object is passed to them as
    /// that argument.
    /// </summary>
    public abstract class WebApiDataBaseSendFile<U> : WebApiDataBase, IWebRequest
    {
        /// <summary>
        /// Opened in processRequest, with reads shared, so a missing or locked file fails before
        /// the upload starts. WebClient reads the file by its name, and this stream is closed when
        /// the upload completes.
        /// </summary>
        private FileStream fileData;
        /// <summary>
        /// Fraction from 0.0 to 1.0, taken from ProgressPercentage, e.g. 37 percent gives 0.37.
        /// </summary>
        private double progresFactor;

        /// <summary>
        /// Each delegate runs only when its paired Control is non-null, and it runs on that
        /// control's thread through Invoke.
        /// </summary>
        private Action<U> innerDelegate = null;
        private Control innerCaller = null;
        private Action<U> outerDelegate = null;
        private Control outerCaller = null;

        private Action<U> innerProgressDelegate = null;
        private Control innerProgressCaller = null;
        private Action<U> outerProgressDelegate = null;
        private Control outerProgressCaller = null;

        /// <summary>
        /// When true, the outer result and outer progress handlers are skipped, but the inner ones
        /// still run.
        /// </summary>
        private bool suspendCallingOuterDelegate = false;


        /// <summary>
        /// Replaces all four result handler fields at once. A null delegate turns that handler off.
        /// </summary>
        public void setResultHandlers(Action<U> innerDelegate, Control innerCaller, Action<U> outerDelegate, Control outerCaller)
        {
            this.innerDelegate = innerDelegate;
            this.innerCaller = innerCaller;
            this.outerDelegate = outerDelegate;
            this.outerCaller = outerCaller;
        }

        public double ProgresFactor { get { return progresFactor; } }

        public Action<U> OuterDelegate { get { return outerDelegate; } }
        public Control OuterCaller { get { return outerCaller; } }

        public void setProgressHandlers(Action<U> innerProgressDelegate, Control innerProgressCaller, Action<U> outerProgressDelegate, Control outerProgressCaller)
        {
            this.innerProgressDelegate = innerProgressDelegate;
            this.innerProgressCaller = innerProgressCaller;
            this.outerProgressDelegate = outerProgressDelegate;
            this.outerProgressCaller = outerProgressCaller;
        }

        public Action<U> OuterProgressDelegate { get { return outerProgressDelegate; } }
        public Control OuterProgressCaller { get { return outerProgressCaller; } }

        public bool SuspendCallingOuterDelegate { get { return suspendCallingOuterDelegate; } set { suspendCallingOuterDelegate = value; } }

        /// <summary>
        /// Runs on completion and decodes the reply as ASCII. A failed or cancelled upload is
        /// reported as 500.
        /// </summary>
        private void UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            // Closes the file first, so it is released on the error path as well.
            if (fileData != null)
            {
                fileData.Close();
            }
            // The error and cancel check comes before reading e.Result, which must not be read for
            // a failed or cancelled upload.
            if (e.Error != null || e.Cancelled)
            {
                this.resCode = 500;
                processResult();
                return;
            }
            char[] chars = new char[Encoding.ASCII.GetCharCount(e.Result, 0, e.Result.Length)];
            Encoding.ASCII.GetChars(e.Result, 0, e.Result.Length, chars, 0);
            string ret = new string(chars);
            // An empty reply sets 0 here, but its length of 0 also enters the next branch. There,
            // Convert.ToInt32("") throws, so the code finally comes from processResult("").
            if (string.IsNullOrEmpty(ret))
            {
                this.resCode = 0;
            }
            // A reply of up to three characters is read as a status code, e.g. "406" gives 406. A
            // short reply that is not a number, such as "ok", goes to the subclass parser, and so
            // does any longer reply.
            if (ret.Length <= 3)
            {
                int code = 0;
                try
                {
                    code = Convert.ToInt32(ret);
                    this.resCode = code;
                }
                catch
                {
                    this.resCode = processResult(ret);
                }
            }
            else
            {
                this.resCode = processResult(ret);
            }
            // Handlers run only after resCode has been set, so they see the final code.
            processResult();
        }

        private void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            progresFactor = (double)e.ProgressPercentage / 100.0;
            processProgressResult();
        }

        /// <summary>
        /// Registers both event handlers before starting, takes credentials from the static
        /// settings, and then calls getFile, getUrl and getData in that order. getUrl must return
        /// an absolute URI. That call is outside the try, so a malformed URL throws to the caller.
        /// </summary>
        public void processRequest()
        {
            WebClient cl = new WebClient();
            cl.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadProgressChanged);
            cl.UploadFileCompleted += new UploadFileCompletedEventHandler(UploadFileCompleted);
            cl.Credentials = new NetworkCredential(user, password);
            string fileName = getFile();
            Uri address = new Uri(getUrl());
            string queryData = "?" + getData();
            try
            {
                // Any failure in this block, such as a missing file, sets 407 and reports at once.
                // No completion event follows in that case.
                fileData = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                string contentType = GetContentType(fileName);
                cl.Headers.Add("Content-Type", contentType);
                Uri url = new Uri(address, queryData);
                // Returns at once. The result arrives later through UploadFileCompleted.
                cl.UploadFileAsync(url, fileName);
            }
            catch
            {
                this.resCode = 407;
                processResult();
            }
        }

        /// <summary>
        /// Sends progress to the inner handler and then to the outer one. Each call's exceptions
        /// are logged and not rethrown. Unlike processResult, this method does not check
        /// IsHandleCreated.
        /// </summary>
        public void processProgressResult()
        {
            if (innerProgressDelegate != null)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessProgressRequest: resDelegate processing");
                    if (innerProgressCaller != null)
                    {
                        // Invoke blocks until the control's thread has run the delegate.
                        innerProgressCaller.Invoke(innerProgressDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessProgressRequest: resDelegate finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessProgressRequest: resDelegate error: ", ex);
                }
            }
            if (outerProgressDelegate != null && !suspendCallingOuterDelegate)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessProgressRequest: resDelegateOuter processing");
                    if (outerProgressCaller != null)
                    {
                        outerProgressCaller.Invoke(outerProgressDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessProgressRequest: resDelegateOuter finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessProgressRequest: resDelegateOuter error: ", ex);
                }
            }
        }


        /// <summary>
        /// Runs the inner and then the outer result handler. A handler is skipped without notice
        /// when its Control is null or has no window handle yet, and exceptions are only logged.
        /// </summary>
        public void processResult()
        {
            if (innerDelegate != null)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegate processing");
                    if (innerCaller != null && innerCaller.IsHandleCreated)
                    {
                        innerCaller.Invoke(innerDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegate finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessRequest: resDelegate error: ", ex);
                }
            }
            if (outerDelegate != null && !suspendCallingOuterDelegate)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegateOuter processing");
                    if (outerCaller != null && outerCaller.IsHandleCreated)
                    {
                        outerCaller.Invoke(outerDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegateOuter finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessRequest: resDelegateOuter error: ", ex);
                }
            }

        }

        /// <summary>
        /// Must return an absolute URL.
        /// </summary>
        protected abstract string getUrl();
        /// <summary>
        /// Path of the file to upload. It is also used to choose the Content-Type.
        /// </summary>
        protected abstract string getFile();
        /// <summary>
        /// Query text without the leading "?".
        /// </summary>
        protected abstract string getData();
        /// <summary>
        /// Parses a reply that is not a short numeric code and returns the code to store in
        /// resCode.
        /// </summary>
        protected abstract int processResult(string resultBody);


        /// <summary>
        /// Maps a lowercased file extension to a MIME type string, e.g. "photo.PNG" gives
        /// "image/png". An unlisted extension, or a file with no extension, gives "unknown".
        /// </summary>
        public static string GetContentType(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();

            string contentType;

            switch (extension)
            {
                case ".gif":
                case ".jpeg":
                case ".png":
                    // Substring(1) drops the dot, so ".jpeg" gives "image/jpeg".
                    contentType = "image/" + extension.Substring(1);
                    break;
                case ".jpg":
                    contentType = "image/jpeg";
                    break;
                case ".mov":
                    contentType = "video/quicktime";
                    break;
                case ".avi":
                case ".mp4":
                    contentType = "video/mp4";
                    break;
                case ".m4v":
                    contentType = "video/x-m4v";
                    break;
                case ".3gpp":
                    contentType = "video/3gpp";
                    break;
                case ".mpeg":
                case ".3gp":
                case ".wav":
                case ".amr":
                    // For example, ".wav" gives "audio/wav" and ".3gp" gives "audio/3gp".
                    contentType = "audio/" + extension.Substring(1);
                    break;
                case ".aif":
                case ".aiff":
                case ".aifc":
                    contentType = "audio/aiff";
                    break;
                case ".mp3":
                    contentType = "audio/wav";
                    break;
                default:
                    contentType = "unknown";
                    break;
            }

            return contentType;
        }

        /// <summary>
        /// Sorts by the main type: 0 for image, 1 for video, 2 for audio, and 3 for everything
        /// else. Example: "clip.mov" gives "video/quicktime", which is 1, and "doc.txt" gives
        /// "unknown", which is 3.
        /// </summary>
        public static int GetContentTypeInt(string fileName)
        {
            string ctype = GetContentType(fileName);
            if (ctype.Contains("image"))
            {
                return 0;
            }
            if (ctype.Contains("video"))
            {
                return 1;
            }
            if (ctype.Contains("audio"))
            {
                return 2;
            }
            return 3;
        }
    }

    /// <summary>
    /// Runs a synchronous form POST on the calling thread and gives the response stream to
    /// processResult(Stream). Handlers are called afterwards whether the request succeeded or
    /// failed.
    /// </summary>
    public abstract class WebApiDataBaseDownload<U> : WebApiDataBase, IWebRequest
    {
        /// <summary>
        /// Generic handlers take priority over the typed ones and are called directly on the worker
        /// thread, with no Invoke and no try. An exception in one of them leaves processRequest.
        /// The generic outer handler ignores SuspendCallingOuterDelegate.
        /// </summary>
        protected Action<object> genericInnerDelegate = null;
        protected Action<object> genericOuterDelegate = null;

        private Action<U> innerDelegate = null;
        private Control innerCaller = null;
        private Action<U> outerDelegate = null;
        private Control outerCaller = null;

        private bool suspendCallingOuterDelegate = false;

        /// <summary>
        /// Sets the generic pair and clears every typed handler, so only one kind of handler is
        /// active at a time.
        /// </summary>
        public void setResultHandlers(Action<object> innerDelegate, Action<object> outerDelegate = null)
        {
            this.genericInnerDelegate = innerDelegate;
            this.innerDelegate = null;
            this.innerCaller = null;
            this.genericOuterDelegate = outerDelegate;
            this.outerDelegate = null;
            this.outerCaller = null;
        }

        /// <summary>
        /// Sets the typed handlers and clears both generic ones.
        /// </summary>
        public void setResultHandlers(Action<U> innerDelegate, Control innerCaller, Action<U> outerDelegate, Control outerCaller)
        {
            this.genericInnerDelegate = null;
            this.innerDelegate = innerDelegate;
            this.innerCaller = innerCaller;
            this.genericOuterDelegate = null;
            this.outerDelegate = outerDelegate;
            this.outerCaller = outerCaller;
        }
        
        public Action<U> OuterDelegate { get { return outerDelegate; } }
        public Control OuterCaller { get { return outerCaller; } }
        
        public bool SuspendCallingOuterDelegate { get { return suspendCallingOuterDelegate; } set { suspendCallingOuterDelegate = value; } }

        /// <summary>
        /// Builds the POST, writes reqData as UTF-8, and derives the code. The out stream is
        /// non-null only when 200 is returned.
        /// </summary>
        protected int executeRequest(string reqUrl, string reqData, string creditentials, out Stream resultBody)
        {
            resultBody = null;
            HttpWebRequest wreq = (HttpWebRequest)HttpWebRequest.Create(reqUrl);
            wreq.Credentials = new NetworkCredential(user, password);
            wreq.Method = "POST";
            // A null Proxy sends the request straight to the server and skips any system proxy.
            wreq.Proxy = null;
            wreq.ContentType = "application/x-www-form-urlencoded";
            if (!string.IsNullOrEmpty(creditentials))
            {
                // The value is inserted as it is after "Basic ", so it must already be in the form
                // that header requires.
                wreq.Headers.Add("Authorization", string.Format("Basic {0}", creditentials));
            }
            if (!string.IsNullOrEmpty(Login))
            {
                // The device id is the formatted MD5 of "Login:UserAgent", so it stays the same
                // for one login and agent string.
                string inputToHash = Login + ":" + WebApiDataBase.headerUserAgent;
                string mdHash = WebApiDataBase.getMd5HashFormated(inputToHash);
                wreq.Headers.Add(WebApiDataBase.DEVICE_ID_HEADER, mdHash);
            }
            // Example: agent "App", platform "Windows" and version "2.5.31" give
            // "App;Windows;2.5.31".
            string headerGes = WebApiDataBase.headerUserAgent +";"+ WebApiDataBase.headerPlatform +";"+ WebApiDataBase.cDv;
            wreq.UserAgent = headerGes;

            HttpWebResponse wresp = null;
            string resContentType = "";
            try
            {
                using (Stream reqStream = wreq.GetRequestStream())
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] rawData = encoding.GetBytes(reqData);
                    reqStream.Write(rawData, 0, rawData.Length);
                    wresp = (HttpWebResponse)wreq.GetResponse();
                    resContentType = wresp.ContentType;
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    if ((ex as WebException).Status == WebExceptionStatus.TrustFailure)
                    {
                        return 501;
                    }
                }
                return 500;
            }
            // The code is read from the Content-Type header, not the body. An empty type gives 0,
            // and a type such as "406" gives 406.
            if (resContentType.Length == 0)
            {
                wresp.Close();
                return 0;
            }
            if (resContentType.Length == 3)
            {
                try
                {
                    int errorCode = Convert.ToInt32(resContentType);
                    wresp.Close();
                    return errorCode;
                }
                catch
                {
                }
            }

            // The open response stream goes to the caller. processRequest does not close it after
            // processResult(Stream).
            resultBody = wresp.GetResponseStream();
            return 200;
        }

        /// <summary>
        /// Calls getUrl, getData and getCreditentials in that order. The parser runs only when a
        /// stream came back, which means a 200 result. Its return value is ignored, so resCode
        /// stays as executeRequest set it.
        /// </summary>
        public void processRequest()
        {
            String requestAddr = getUrl();
            String requestData = getData();
            String creditentials = getCreditentials();
            Stream reStream = null;
            resCode = executeRequest(requestAddr, requestData, creditentials, out reStream);
            if ((resCode > 0) && (reStream != null))
            {
                processResult(reStream);
            }
            else
            {
                CommonLogger.Warn("WebApiDataBaseString, ProcessRequest: no data obtained");
            }
            processResult();
        }

        /// <summary>
        /// Virtual, so subclasses can replace how handlers are called. The typed branches skip
        /// handlers whose control has no handle, and they log exceptions instead of rethrowing
        /// them.
        /// </summary>
        public virtual void processResult()
        {
            if (this.genericInnerDelegate != null)
            {
                this.genericInnerDelegate(this);
            }
            else if (this.innerDelegate != null)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegate processing");
                    if (innerCaller != null && innerCaller.IsHandleCreated)
                    {
                        innerCaller.Invoke(innerDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegate finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessRequest: resDelegate error: ", ex);
                }
            }
            if (this.genericOuterDelegate != null)
            {
                this.genericOuterDelegate(this);
            }
            else if (outerDelegate != null && !suspendCallingOuterDelegate)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegateOuter processing");
                    if (outerCaller != null && outerCaller.IsHandleCreated)
                    {
                        outerCaller.Invoke(outerDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegateOuter finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessRequest: resDelegateOuter error: ", ex);
                }
            }

        }

        protected abstract string getUrl();
        protected abstract string getCreditentials();
        protected abstract string getData();
        /// <summary>
        /// Reads the successful response stream. The int it returns is not stored by
        /// processRequest.
        /// </summary>
        protected abstract int processResult(Stream resultBody);

    }


    /// <summary>
    /// Works like the stream variant, but reads the whole body as UTF-8 text and takes a short
    /// status code from the body instead of from Content-Type.
    /// </summary>
    public abstract class WebApiDataBaseString<U> : WebApiDataBase, IWebRequest
    {
        protected Action<object> genericInnerDelegate = null;
        protected Action<object> genericOuterDelegate = null;

        private Action<U> innerDelegate = null;
        private Control innerCaller = null;
        private Action<U> outerDelegate = null;
        private Control outerCaller = null;

        private bool suspendCallingOuterDelegate = false;

        public void setResultHandlers(Action<object> innerDelegate, Action<object> outerDelegate = null)
        {
            this.genericInnerDelegate = innerDelegate;
            this.innerDelegate = null;
            this.innerCaller = null;
            this.genericOuterDelegate = outerDelegate ;
            this.outerDelegate = null;
            this.outerCaller = null;
        }

        public void setResultHandlers(Action<U> innerDelegate, Control innerCaller, Action<U> outerDelegate, Control outerCaller)
        {
            this.genericInnerDelegate = null;
            this.innerDelegate = innerDelegate;
            this.innerCaller = innerCaller;
            this.genericOuterDelegate = null;
            this.outerDelegate = outerDelegate;
            this.outerCaller = outerCaller;
        }
        
        public Action<U> OuterDelegate { get { return outerDelegate; } }
        public Control OuterCaller { get { return outerCaller; } }
        
        public bool SuspendCallingOuterDelegate { get { return suspendCallingOuterDelegate; } set { suspendCallingOuterDelegate = value; } }

        protected int executeRequest(string reqUrl, string reqData, string creditentials, out string resultBody)
        {
            resultBody = null;
            HttpWebRequest wreq = (HttpWebRequest)HttpWebRequest.Create(reqUrl);
            wreq.Credentials = new NetworkCredential(user, password);
            wreq.Method = "POST";
            wreq.Proxy = null;
            wreq.ContentType = "application/x-www-form-urlencoded";
            if (!string.IsNullOrEmpty(creditentials))
            {
                wreq.Headers.Add("Authorization", string.Format("Basic {0}", creditentials));
            }
            if (!string.IsNullOrEmpty(Login))
            {
                string inputToHash = Login + ":" + WebApiDataBase.headerUserAgent;
                string mdHash = WebApiDataBase.getMd5HashFormated(inputToHash);
                wreq.Headers.Add(WebApiDataBase.DEVICE_ID_HEADER, mdHash);
            }
            string headerGes = WebApiDataBase.headerUserAgent +";"+ WebApiDataBase.headerPlatform +";"+ WebApiDataBase.cDv;
            wreq.UserAgent = headerGes;

            HttpWebResponse wresp = null;
            try
            {
                using (Stream reqStream = wreq.GetRequestStream())
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] rawData = encoding.GetBytes(reqData);
                    reqStream.Write(rawData, 0, rawData.Length);
                    wresp = (HttpWebResponse)wreq.GetResponse();
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    if ((ex as WebException).Status == WebExceptionStatus.TrustFailure)
                    {
                        return 501;
                    }
                }
                return 500;
            }
            StreamReader sr = new StreamReader(wresp.GetResponseStream(), Encoding.UTF8);
            String res = sr.ReadToEnd();
            // An empty body gives 0. A three-character numeric body such as "409" gives 409. A
            // three-character body that is not a number, such as "abc", falls through and is
            // returned with 200.
            if (res.Length == 0)
            {
                resultBody = "";
                return 0;
            }
            if (res.Length == 3)
            {
                try
                {
                    int errorCode = Convert.ToInt32(res);
                    resultBody = "";
                    return errorCode;
                }
                catch
                {
                }
            }

            resultBody = res;
            return 200;
        }

        /// <summary>
        /// The parser runs only for a non-empty body with a positive code, which in practice means
        /// 200. Its returned int is ignored, and handlers run in every case.
        /// </summary>
        public void processRequest()
        {
            String requestAddr = getUrl();
            String requestData = getData();
            String creditentials = getCreditentials();
            String reStream = null;
            resCode = executeRequest(requestAddr, requestData, creditentials, out reStream);
            if ((resCode>0)&&(!String.IsNullOrEmpty(reStream)))
            {
                processResult(reStream);
            }
            else
            {
                CommonLogger.Warn("WebApiDataBaseString, ProcessRequest: no data obtained");
            }
            processResult();
        }

        public virtual void processResult()
        {
            if (this.genericInnerDelegate != null)
            {
                this.genericInnerDelegate(this);
            }
            else if (this.innerDelegate != null)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegate processing");
                    if (innerCaller != null && innerCaller.IsHandleCreated)
                    {
                        innerCaller.Invoke(innerDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegate finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessRequest: resDelegate error: ", ex);
                }
            }
            if (this.genericOuterDelegate != null)
            {
                this.genericOuterDelegate(this);
            }
            else if (outerDelegate != null && !suspendCallingOuterDelegate)
            {
                try
                {
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegateOuter processing");
                    if (outerCaller != null && outerCaller.IsHandleCreated)
                    {
                        outerCaller.Invoke(outerDelegate, this);
                    }
                    CommonLogger.Debug("WebApiDataProfile, ProcessRequest: resDelegateOuter finished");
                }
                catch (Exception ex)
                {
                    CommonLogger.Warn("WebApiDataProfile, ProcessRequest: resDelegateOuter error: ", ex);
                }
            }

        }

        protected abstract string getUrl();
        protected abstract string getCreditentials();
        protected abstract string getData();
        /// <summary>
        /// Parses a successful body. The int it returns is not stored by processRequest.
        /// </summary>
        protected abstract int processResult(string resultBody);

    }

    /// <summary>
    /// The single entry point a queue needs, so any of the three request bases can run through it.
    /// </summary>
    public interface IWebRequest
    {
        void processRequest();
    }
}
