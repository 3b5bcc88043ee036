using System;

namespace SipEngine
{
   /// <summary>
   /// One server entry of an account: a destination or an outbound proxy. Prefix and suffix are
   /// the number parts a destination is chosen by; the port stays text as the profile keeps it.
   /// </summary>
   public class PjsuaServerDef
   {
      public String prefix;
      public String server;
      public String port;
      public String suffix;
      public bool enabled;

      public PjsuaServerDef(String newServer, String newPort)
         : this("", newServer, newPort, "", true)
      {
      }

      public PjsuaServerDef(String newPrefix, String newServer, String newPort, String newSuffix)
         : this(newPrefix, newServer, newPort, newSuffix, true)
      {
      }

      public PjsuaServerDef(String newPrefix, String newServer, String newPort, String newSuffix, bool newEnabled)
      {
         prefix = newPrefix;
         server = newServer;
         port = newPort;
         suffix = newSuffix;
         enabled = newEnabled;
      }
   }
}
