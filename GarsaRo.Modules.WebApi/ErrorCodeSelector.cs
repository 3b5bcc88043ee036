/*
 * Turns a numeric result code into the display text held in ErrorCodes. Such codes include those
 * WebApiDataBaseString.executeRequest returns from a three-character numeric reply or from a
 * failed send. getString is one switch that reads the current ErrorCodes field for each known
 * code. Any code without a case falls through to a built-up unknown-code message. That includes 0
 * for an empty reply and 501 for a TLS trust failure.
 */
namespace GarsaRo.Modules.WebApi
{
    public static class ErrorCodeSelector
    {
        /// <summary>
        /// Reads each ErrorCodes field at call time, so a field reassigned elsewhere changes the
        /// text returned here. Cases cover 200–203 for success-style answers, 400–451 for request
        /// errors and 500 for a failed send. 428 has no case, so it gets the fallback text.
        /// </summary>
        private static string getString(int code)
        {
            switch (code)
            {
                // 200 is also what executeRequest returns for any reply that is neither empty nor
                // a three-character number, so it is the one code that arrives together with JSON
                // data.
                case 200: return ErrorCodes.OK;
                case 201: return ErrorCodes.SMS_SEND;
                case 202: return ErrorCodes.CALLBACK;
                case 203: return ErrorCodes.MAIL_SEND;
                case 400: return ErrorCodes.INVALID_PARAMETER;
                case 401: return ErrorCodes.INVALID_PASSWORD;
                case 402: return ErrorCodes.INVALID_PHONE_NUMBER;
                case 403: return ErrorCodes.TOO_MANY_REQUESTS;
                case 404: return ErrorCodes.INVALID_HTTP_METHOD;
                case 405: return ErrorCodes.INVALID_CODE;
                case 406: return ErrorCodes.INVALID_LOGIN_PASSWORD;
                case 407: return ErrorCodes.INVALID_CONTENT_TYPE;
                case 408: return ErrorCodes.USERNAME_ALREADY_EXIST;
                case 409: return ErrorCodes.EMAIL_ALREADY_EXIST;
                case 410: return ErrorCodes.INVALID_EMAIL;
                case 411: return ErrorCodes.FILE_TOO_LARGE;
                case 412: return ErrorCodes.TOO_MANY_ATTEMPTS;
                case 413: return ErrorCodes.UNEQUAL_VALUE;
                case 414: return ErrorCodes.ERROR_API_WHEN_SENDING_SMS;
                case 415: return ErrorCodes.LAST_REMAINING_ATTEMPTS;
                case 416: return ErrorCodes.NO_INFO_ABOUT_VERSION;
                case 417: return ErrorCodes.INVALID_VERSION;
                case 418: return ErrorCodes.INVALID_USERNAME;
                case 419: return ErrorCodes.INVALID_COUNTRY;
                case 420: return ErrorCodes.INVALID_JSON_FORMAT;
                case 421: return ErrorCodes.ERROR_PROVIDER_WHEN_SENDING_SMS;
                case 422: return ErrorCodes.ERROR_BLACKLIST_WHEN_SENDING_SMS;
                case 423: return ErrorCodes.INVALID_AUTHENTICATION_HEADER;
                case 424: return ErrorCodes.INVALID_USER_AGENT;
                case 425: return ErrorCodes.INVALID_RESOURCE_KEY;
                case 426: return ErrorCodes.RECOMMENDATION_ALREADY_EXIST;
                case 427: return ErrorCodes.SIP_CLIENT_DOES_NOT_EXIST;
                case 429: return ErrorCodes.LOCAL_CONTACT_DOES_NOT_EXIST;
                case 430: return ErrorCodes.TRANSACTION_ALREADY_FINALIZED;
                case 431: return ErrorCodes.APPLE_REQUEST_FAILED;
                case 432: return ErrorCodes.FRAUD_ATTEMPT;
                case 433: return ErrorCodes.INVALID_PRODUCT_ID;
                case 434: return ErrorCodes.INVALID_PURCHASE_STATE;
                case 435: return ErrorCodes.PURCHASE_CANCELED;
                case 436: return ErrorCodes.PHONE_NUMBER_ALREADY_EXIST;
                case 437: return ErrorCodes.CLIENT_PASS_ALREADY_EXIST;
                case 438: return ErrorCodes.CLIENT_PASS_DOES_NOT_EXIST;
                case 439: return ErrorCodes.CLIENT_PASS_MUST_BE_DIFFERENT;
                case 440: return ErrorCodes.CLIENT_PASS_DOES_NOT_MATCH;
                case 441: return ErrorCodes.PHONE_NUMBER_ALREADY_ASSIGNED;
                case 442: return ErrorCodes.NOT_ENOUGH_FUNDS;
                case 443: return ErrorCodes.GROUP_CHAT_TOO_MANY_MEMBERS;
                case 444: return ErrorCodes.GROUP_CHAT_DOES_NOT_EXIST;
                case 445: return ErrorCodes.CLIENT_IS_NOT_ACTIVE;
                case 446: return ErrorCodes.PLAN_ALREADY_ASSIGN;
                case 447: return ErrorCodes.PLAN_NOT_AVAILABLE;
                case 448: return ErrorCodes.METHOD_DISABLED;
                case 449: return ErrorCodes.INVITE_NOT_ALL_SEND;
                case 450: return ErrorCodes.INVITE_SEND_LIMIT;
                case 451: return ErrorCodes.TOO_MANY_DEVICES;
                // executeRequest returns 500 when sending or reading throws for any reason other
                // than a trust failure.
                case 500: return ErrorCodes.INTERNAL_ERROR;
            }
            // Fallback text: _UNKNOWN already ends in a space and another is added here, so 501
            // gives "Unknown error code:  501" with two spaces before the number.
            return ErrorCodes._UNKNOWN + " " + code.ToString();
        }
    }
}
