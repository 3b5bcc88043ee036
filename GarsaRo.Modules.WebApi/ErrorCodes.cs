/*
 * Holds the display texts that ErrorCodeSelector.getString maps result codes to, one public static
 * string per code. The fields are not readonly, so any assignment at run time changes the text
 * that later lookups return. The numbers are not stored here. Each field's code exists only as a
 * case in getString's switch, so a new field needs a matching case there before it can be
 * selected.
 */
namespace GarsaRo.Modules.WebApi
{
    /// <summary>
    /// strings for codes in ResCode portion of WebApi
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// Prefix for codes with no case in getString; it ends in a space, and getString appends a
        /// further space and the number.
        /// </summary>
        public static string _UNKNOWN = "Unknown error code: ";
        /// <summary>
        /// Codes 200–203, from this field through MAIL_SEND, are the success group. Only 200 is
        /// paired with parsed data, because executeRequest clears the body for every
        /// three-character numeric reply, so 201–203 reach the caller as wrappers without data.
        /// </summary>
        public static string OK = "OK";
        public static string SMS_SEND = "SMS sent";
        public static string CALLBACK = "callback";
        public static string MAIL_SEND = "E-mail sent";
        /// <summary>
        /// Codes 400 to 426 follow in field order, one code per field, from this field down to
        /// RECOMMENDATION_ALREADY_EXIST.
        /// </summary>
        public static string INVALID_PARAMETER = "Invalid parameter";
        public static string INVALID_PASSWORD = "Invalid password";
        public static string INVALID_PHONE_NUMBER = "Invalid phone number";
        public static string TOO_MANY_REQUESTS = "To many requests";
        public static string INVALID_HTTP_METHOD = "Invalid HTTP method";
        public static string INVALID_CODE = "Invalid code";
        public static string INVALID_LOGIN_PASSWORD = "Invalid login password";
        /// <summary>
        /// Selected for 407. WebApiDataBaseSendFile.processRequest also sets 407 itself when
        /// opening the file or starting the upload throws, so this text covers local upload
        /// failures as well as a server reply.
        /// </summary>
        public static string INVALID_CONTENT_TYPE = "Invalid content type";
        public static string USERNAME_ALREADY_EXIST = "Username already exists";
        public static string EMAIL_ALREADY_EXIST = "E-mail already exists";
        public static string INVALID_EMAIL = "Invalid e-mail";
        public static string FILE_TOO_LARGE = "File to large";
        public static string TOO_MANY_ATTEMPTS = "Too many attempts";
        public static string UNEQUAL_VALUE = "Unequal value";
        public static string ERROR_API_WHEN_SENDING_SMS = "Error API when sending SMS";
        public static string LAST_REMAINING_ATTEMPTS = "Last remaining attempts";
        public static string NO_INFO_ABOUT_VERSION = "No version info";
        public static string INVALID_VERSION = "Invalid version";
        public static string INVALID_USERNAME = "Invalid username";
        public static string INVALID_COUNTRY = "Invalid country";
        public static string INVALID_JSON_FORMAT = "Invalid json format";
        public static string ERROR_PROVIDER_WHEN_SENDING_SMS = "Error provider when sending SMS";
        public static string ERROR_BLACKLIST_WHEN_SENDING_SMS = "Error blacklist when sending SMS";
        public static string INVALID_AUTHENTICATION_HEADER = "Invalid authentication header";
        public static string INVALID_USER_AGENT = "Invalid useragent";
        public static string INVALID_RESOURCE_KEY = "Invalid resource key";
        /// <summary>
        /// Last of the 400–426 run. getString maps codes from 427 up, skipping 428, to the fields
        /// that follow.
        /// </summary>
        public static string RECOMMENDATION_ALREADY_EXIST = "Recomendation already exists";

        /// <summary>
        /// API only
        /// </summary>
        public static string SIP_CLIENT_DOES_NOT_EXIST = "SIP client does not exist";

        /// <summary>
        /// API only
        /// </summary>
        public static string LOCAL_CONTACT_DOES_NOT_EXIST = "Local contact does not exists";

        /// <summary>
        /// API only
        /// </summary>
        public static string TRANSACTION_ALREADY_FINALIZED = "Transaction already finalized";

        /// <summary>
        /// API only
        /// </summary>
        public static string APPLE_REQUEST_FAILED = "Apple request failed";

        /// <summary>
        /// API only
        /// </summary>
        public static string FRAUD_ATTEMPT = "Fraud attempt";

        /// <summary>
        /// API only
        /// </summary>
        public static string INVALID_PRODUCT_ID = "Invalid product ID";

        /// <summary>
        /// API only
        /// </summary>
        public static string INVALID_PURCHASE_STATE = "Invalid purchase state";

        /// <summary>
        /// API only
        /// </summary>
        public static string PURCHASE_CANCELED = "Purchase canceled";

        /// <summary>
        /// API only
        /// </summary>
        public static string PHONE_NUMBER_ALREADY_EXIST = "Phone number already exists";

        /// <summary>
        /// API only
        /// </summary>
        public static string CLIENT_PASS_ALREADY_EXIST = "Client pass already exists";

        /// <summary>
        /// API only
        /// </summary>
        public static string CLIENT_PASS_DOES_NOT_EXIST = "Client pass does not exists";

        /// <summary>
        /// API only
        /// </summary>
        public static string CLIENT_PASS_MUST_BE_DIFFERENT = "Client pass must be different";

        /// <summary>
        /// API only
        /// </summary>
        public static string CLIENT_PASS_DOES_NOT_MATCH = "Client pass does not match";

        /// <summary>
        /// API only
        /// </summary>
        public static string PHONE_NUMBER_ALREADY_ASSIGNED = "Phone numner already assigned";

        /// <summary>
        /// API only
        /// </summary>
        public static string NOT_ENOUGH_FUNDS = "Not enough funds";

        /// <summary>
        /// API only
        /// </summary>
        public static string GROUP_CHAT_TOO_MANY_MEMBERS = "Group chat to many members";

        /// <summary>
        /// API only
        /// </summary>
        public static string GROUP_CHAT_DOES_NOT_EXIST = "Group chat does not exists";

        /// <summary>
        /// API only
        /// </summary>
        public static string CLIENT_IS_NOT_ACTIVE = "Client is not active";

        /// <summary>
        /// Selected for 446; the fields from here to TOO_MANY_DEVICES map to 446–451 in order.
        /// </summary>
        public static string PLAN_ALREADY_ASSIGN = "Plan already assigned";

        /// <summary>
        /// API only
        /// </summary>
        public static string PLAN_NOT_AVAILABLE = "Plan not available";

        /// <summary>
        /// API only
        /// </summary>
        public static string METHOD_DISABLED = "Method disabled";

        /// <summary>
        /// API only
        /// </summary>
        public static string INVITE_NOT_ALL_SEND = "Invite not all send";

        public static string INVITE_SEND_LIMIT = "Invite send limit";

        /// <summary>
        /// Selected for 451, the highest 400-range code getString knows; 452 and above get the
        /// _UNKNOWN text.
        /// </summary>
        public static string TOO_MANY_DEVICES = "Too many devices";

        /// <summary>
        /// Selected for 500, the code executeRequest reports when sending or reading fails; its
        /// text is the number itself, unlike every other field here.
        /// </summary>
        public static string INTERNAL_ERROR = "500";
    }
}
