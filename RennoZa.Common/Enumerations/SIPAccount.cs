/*
 * Holds presence modes and transports; trpUDP and trpTCP equal UDP (0) and TCP (1), and trpPhoenix
 * is 3.
 */
namespace RennoZa.Common.Enumerations
{
    public enum EnumPresenceType
    {
        ptDisabled = 0,
        ptSipSimple = 1,
        ptWatcherInfo = 2
    }

    public enum EnumTransportType
    {
        UDP = 0,
        TCP,
        TLS,
        trpPhoenix,

        trpUDP = UDP,
        trpTCP = TCP
    }
}
