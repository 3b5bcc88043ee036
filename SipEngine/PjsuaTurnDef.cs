using System;

namespace SipEngine
{
   /// <summary>
   /// One TURN server of an account with the credentials it asks for.
   /// </summary>
   public class PjsuaTurnDef
   {
      public String server;
      public String port;
      public String realm;
      public String user;
      public String password;

      public PjsuaTurnDef(String newServer, String newPort, String newRealm, String newUser, String newPassword)
      {
         server = newServer;
         port = newPort;
         realm = newRealm;
         user = newUser;
         password = newPassword;
      }
   }
}
