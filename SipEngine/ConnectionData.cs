namespace SipEngine
{
   /// <summary>
   /// Result of ClassPhone.checkInterface: the server's IPv4 address and the local interface
   /// address that reaches it, both in network byte order; 0 when unknown.
   /// </summary>
   public struct ConnectionData
   {
      public uint server_addr;
      public uint interface_addr;
   }
}
