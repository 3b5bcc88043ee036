// Declared here, in the assembly RennoZa.App references, under the namespace RennoZa.App uses:
// ClassPhone.SetRtChatMode takes it.
namespace RennoZa.App.Enums
{
   /** Real-time text chat transport: off, SIP MESSAGE or T.140 over RTP. */
   public enum ChatRealTimeModeE
   {
      rtcDisabled,
      rtcSIP,
      rtcRTP
   }
}
