namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// Texts of the phone confirmation form of the login window.
    /// </summary>
    public static class LoginLang
    {
        public static readonly string LANG_CONFIRMTABLE = "We sent a confirmation code to your phone. Enter it to finish creating your account.";
        public static readonly string LANG_CONFIRMBUTTON = "Confirm";
        public static readonly string LANG_BUTTONCALLBACK = "Call me instead";
        public static readonly string LANG_BUTTONLOGIN = "Sign in";
        public static readonly string LANG_BUTTONTHERMS = "Terms of use";
    }
}
