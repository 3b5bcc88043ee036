/*
 * Defines contact presence states and the kinds of contact items.
 */
namespace RennoZa.Common.Enumerations
{
    public enum EnumContactState
    {
        ecsOnline=0,
        ecsPush,
        escDoNotDisturb,
        escAway,
        escOffline,
        escUnknown,

        // Names used by the presence decoder and the contacts module.
        Online = ecsOnline,
        Open = ecsOnline,
        Push = ecsPush,
        PushOnly = ecsPush,
        Offline = escOffline,
        Close = escOffline,
        Unknown = escUnknown
    }

    public enum EnumContactItemType
    { 
        ecitUndefined = 0,
        ecitPhone = 1,
        ecitEContact = 2,
        ecitAddress = 3,
        ecitCustom = 4
    }
}
