using GarsaRo.Infrastructure.Properties;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// The public face of this assembly's resources: web API server and account, device header,
    /// user agent, platform, short application name and the links the views open.
    /// </summary>
    public static class ConfigurationData
    {
        public static string WEBAPI_SERVER { get { return Resources.WEBAPI_SERVER; } }
        public static string WEBAPI_USER { get { return Resources.WEBAPI_USER; } }
        public static string WEBAPI_PASSWORD { get { return Resources.WEBAPI_PASSWORD; } }
        public static string WEBAPI_DEVICE_ID_HEADER { get { return Resources.WEBAPI_DEVICE_ID_HEADER; } }
        public static string WEBAPI_USER_AGENT { get { return Resources.WEBAPI_USER_AGENT; } }
        public static string WEBAPI_PLATFORM { get { return Resources.WEBAPI_PLATFORM; } }
        public static string APPLICATION_NAME_SHORT { get { return Resources.APPLICATION_NAME_SHORT; } }
        public static string LINK_APPLICATION { get { return Resources.LINK_APPLICATION; } }
        public static string LINK_EULA { get { return Resources.LINK_EULA; } }
        public static string LINK_FORGOT_PASSWORD { get { return Resources.LINK_FORGOT_PASSWORD; } }
        public static string LINK_INVITE { get { return Resources.LINK_INVITE; } }
        public static string LINK_TOPUP { get { return Resources.LINK_TOPUP; } }
    }
}
