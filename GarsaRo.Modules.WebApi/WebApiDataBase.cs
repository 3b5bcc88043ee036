using System.Collections.Generic;
using System.Reflection;

namespace GarsaRo.Modules.WebApi
{
    #region abstract WebApi classes
    /// <summary>
    /// Base class for WebApi calls;
    /// </summary>
    public class WebApiDataBase
    {
        /// <summary>
        /// static variables until credentials are created for production version
        /// </summary> 

        public static string SERVER = "";
        public static string USER = "";
        public static string PASSWORD = "";
        public static string DEVICE_ID_HEADER = "";
        public static string USER_AGENT = "";
        public static string USER_PLATFORM = "";
        public static string cOs = "win";

        //// Deklaration
        public static System.Version _ver = Assembly.GetEntryAssembly().GetName().Version;
        public static string cDv = _ver.Major.ToString() + "." + _ver.Minor.ToString() + "." + _ver.Build.ToString();

        public static string cOsvn = System.Environment.OSVersion.Platform.ToString();

        protected int resCode;
        public int ResCode
        {
            get { return resCode; }
        }

        /// <summary>
        /// Joins pairs as key=value separated by '&amp;' in dictionary enumeration order, with
        /// keys and values URL encoded. An empty dictionary gives an empty string; {l=a, p=b}
        /// gives "l=a&amp;p=b".
        /// </summary>
        public string CreateGeneric(Dictionary<string, string> reqList)
        { 
            string data = "";
            foreach (KeyValuePair<string, string> val in reqList)
            {
                data += System.Uri.EscapeDataString(val.Key) + "=" + System.Uri.EscapeDataString(val.Value ?? "") + "&";
            }

            // Drops the trailing '&' left by the loop; encoded values contain no '&' of their own.
            data = data.TrimEnd(new char[] { '&' });
            return data;
        }

        protected string Login = "";
    }
    #endregion
}
