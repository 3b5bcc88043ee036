/*
 * Turns a result code, as stored in resCode, into a short English message. 500 and 501 are also
 * the codes that the request classes set on transport failures and certificate trust failures.
 */
using System;

namespace RennoZa.CommApp.WebApiClient
{
    public class ErrorCodes
    {
        /// <summary>
        /// Unlisted codes, including 0 for an empty reply, fall to the default, e.g. 418 gives
        /// "Unrecognized error :418". 403 and 404 return the same text.
        /// </summary>
        public static string getErr(int eCode)
        {
            switch (eCode)
            {
                case 200:
                    return "OK";
                case 400:
                    return "Invalid parameters";
                case 401:
                    return "Invalid password";
                case 402:
                    return "Invalid login";
                case 403:
                    return "Invalid method";
                case 404:
                    return "Invalid method";
                case 405:
                    return "Invalid verification code";
                case 406:
                    return "Invalid Login/Password";
                case 407:
                    return "Invalid Content-Type header";
                case 408:
                    return "Username already used";
                case 409:
                    return "E-mail already exists";
                case 420:
                    return "Invalid Json format";
                case 410:
                    return "Envalid e-mail format";
                case 419:
                    return "Invalic country code";
                case 500:
                    return "Internal server error";
                case 501:
                    return "Connection security error";
                default:
                    return "Unrecognized error :" + eCode.ToString();
            }
        }

    }
}
