using System;
using System.Collections.Generic;

namespace SipEngine
{
   /// <summary>
   /// Account settings handed to ClassPhone.AddAccount: SIP identity (id, reg_uri, domain),
   /// credentials, destination/proxy/TURN servers and the application's own login data. The
   /// *_cnt fields follow the lists through the Add and Clear methods.
   /// </summary>
   public class PjsuaAccConfig
   {
      /** Account URI, "Display" <sip:user@domain> */
      public String id;
      /** Registrar URI */
      public String reg_uri;
      public String domain;
      public int domainPort = 5060;
      public bool domainEnabled = true;
      public String UserID;
      public String displayName;
      public String userName;
      public String AppUser;
      public String AppPassword;
      public bool AppPasswordRem;
      public String AppEmail;
      public String AppRegCode;
      public String countryIso;
      public String rfc5626_instance_id;
      public String app_instance;
      /// <summary>
      /// Registers with the registrar unless cleared before AddAccount.
      /// </summary>
      public bool doRegistation = true;
      /** Registration expiration in seconds; 0 takes the engine's default. */
      public int expires;
      public bool use_ice;
      public bool use_tunnel;
      public PjTunnelConfig tunnelCfg;
      public PjsuaSipTransport sip_transport = PjsuaTransportType.udp;

      public int cred_count;
      public List<PjsipCredInfo> cred_info = new List<PjsipCredInfo>();

      public List<PjsuaServerDef> dest_srv = new List<PjsuaServerDef>();
      public int proxy_srv_cnt;
      public List<PjsuaServerDef> proxy_srv = new List<PjsuaServerDef>();
      public int turn_srv_cnt;
      public List<PjsuaTurnDef> turn_srv = new List<PjsuaTurnDef>();

      public void AddDest(PjsuaServerDef newDest)
      {
         dest_srv.Add(newDest);
      }

      public void ClearDest()
      {
         dest_srv.Clear();
      }

      public void AddProxy(PjsuaServerDef newProxy)
      {
         proxy_srv.Add(newProxy);
         proxy_srv_cnt = proxy_srv.Count;
      }

      public void ClearProxy()
      {
         proxy_srv.Clear();
         proxy_srv_cnt = 0;
      }

      public void AddTurn(PjsuaTurnDef newTurn)
      {
         turn_srv.Add(newTurn);
         turn_srv_cnt = turn_srv.Count;
      }

      public void ClearTurn()
      {
         turn_srv.Clear();
         turn_srv_cnt = 0;
      }
   }
}
