/*
 * Numbers the dialpad buttons: digits 1 to 9 carry their own value, eDBnum0 is 10, eDBast 11,
 * eDBhas 12, eDBbck 0, and eDBvideo, eDBaudio and eDBchat 13 to 15.
 */
using RennoZa.Common.Delegates;
using RennoZa.Common.Contacts;
using RennoZa.Common.Datatypes.Events;

namespace RennoZa.Common.Delegates
{
    public enum enumDialpadButton
    {
        eDBnum1 = 1,
        eDBnum2 = 2,
        eDBnum3 = 3,
        eDBnum4 = 4,
        eDBnum5 = 5,
        eDBnum6 = 6,
        eDBnum7 = 7,
        eDBnum8 = 8,
        eDBnum9 = 9,
        eDBast = 11,
        eDBnum0 = 10,
        eDBhas = 12,
        eDBbck = 0,
        eDBvideo = 13,
        eDBaudio = 14,
        eDBchat = 15
    }
}
