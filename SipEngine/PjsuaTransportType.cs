using RennoZa.Common.Enumerations;

namespace SipEngine
{
   /// <summary>
   /// SIP transport of an account. tcp is the same transport as PJSUA_TRANSPORT_TCP, so addresses
   /// built for it carry ";transport=tcp"; udp and phoenix add no transport parameter.
   /// </summary>
   public enum PjsuaTransportType
   {
      udp = 0,
      PJSUA_TRANSPORT_TCP = 1,
      PJSUA_TRANSPORT_TLS = 2,
      phoenix = 3,
      tcp = PJSUA_TRANSPORT_TCP
   }

   /// <summary>
   /// Type of PjsuaAccConfig.sip_transport. The engine takes it as a PjsuaTransportType, the user
   /// profile (RennoZa.Common) keeps it as an EnumTransportType; it converts both ways: UDP - udp,
   /// TCP - tcp, TLS - PJSUA_TRANSPORT_TLS, trpPhoenix - phoenix.
   /// </summary>
   public struct PjsuaSipTransport
   {
      private PjsuaTransportType type;

      public PjsuaSipTransport(PjsuaTransportType newType)
      {
         type = newType;
      }

      public static implicit operator PjsuaSipTransport(PjsuaTransportType newType)
      {
         return new PjsuaSipTransport(newType);
      }

      public static implicit operator PjsuaTransportType(PjsuaSipTransport transport)
      {
         return transport.type;
      }

      public static implicit operator PjsuaSipTransport(EnumTransportType newType)
      {
         switch (newType)
         {
            case EnumTransportType.TCP:
               return new PjsuaSipTransport(PjsuaTransportType.tcp);
            case EnumTransportType.TLS:
               return new PjsuaSipTransport(PjsuaTransportType.PJSUA_TRANSPORT_TLS);
            case EnumTransportType.trpPhoenix:
               return new PjsuaSipTransport(PjsuaTransportType.phoenix);
            default:
               return new PjsuaSipTransport(PjsuaTransportType.udp);
         }
      }

      public static implicit operator EnumTransportType(PjsuaSipTransport transport)
      {
         switch (transport.type)
         {
            case PjsuaTransportType.PJSUA_TRANSPORT_TCP:
               return EnumTransportType.TCP;
            case PjsuaTransportType.PJSUA_TRANSPORT_TLS:
               return EnumTransportType.TLS;
            case PjsuaTransportType.phoenix:
               return EnumTransportType.trpPhoenix;
            default:
               return EnumTransportType.UDP;
         }
      }
   }
}
