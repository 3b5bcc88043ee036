using System;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Phone entry kind; the server sends 1 for a phone number and 0 for a SIP login.
    /// </summary>
    public enum EnumPhoneType
    {
        Sip = 0,
        PhoneInt = 1,
        phTypeSIP = Sip,
        phTypeTelephone = PhoneInt
    }

    /// <summary>
    /// What a profile entry of an unknown contact holds (ContactItemProfile.Type); both bits may
    /// be set.
    /// </summary>
    [Flags]
    public enum ContactsDataType
    {
        Login = 1,
        Number = 2
    }

    /// <summary>
    /// Bits of ContactItemProfile.Type telling which URI kinds a profile carries.
    /// </summary>
    public static class ProfileTypes
    {
        public const int SIPURI = 1;
        public const int PHONEURI = 2;
    }
}
