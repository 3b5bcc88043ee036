/*
 * Names in-call pad buttons, numbered from ecbEndCall 0 to ecbTransfer 8.
 */
namespace RennoZa.UI.Common.Enumerations
{
   public enum EnumCallpadButtons
    {
        ecbEndCall = 0,
        ecbHold,
        ecbVideo,
        ecbChat,
        ecbRecord,
        ecbMute,
        ecbDialpad,
        ecbMerge,
        ecbTransfer
    }
}
