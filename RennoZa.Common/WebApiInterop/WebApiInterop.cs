/*
 * Names web request kinds and body content types; CT_UNDEFINED 0 is the default.
 */
namespace RennoZa.Common.WebApiInterop
{
    enum WebSubmitType
    {
        SC_DOWNLOAD,
        SC_UPLOAD,
        SC_QWWQQ
    }

    public enum WebContentType
    {
        CT_UNDEFINED = 0,
        CT_APP_X_WWW_FORM_URLENCODED,
        CT_APP_JSON
    };
}
