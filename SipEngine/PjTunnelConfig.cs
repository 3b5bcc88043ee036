/*
 * Holds tunnel configuration: server, SIP server and registrar addresses, each with its own
 * unsigned 16-bit port.
 */
namespace SipEngine
{
/** Tunnel configuration */   
public class PjTunnelConfig
   {
      public string srvIpAddr;
      public ushort srvPort;
      public string srvSipIpAddr;
      public ushort srvSipPort;
      public string registrarDnsAddr;
      public ushort registrarPort;

      public PjTunnelConfig()
      {
         
      }
   }
}
