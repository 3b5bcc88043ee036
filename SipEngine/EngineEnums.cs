using System;

namespace SipEngine
{
   /** Video sizes a codec format is defined for. */
   public enum EnumVideoRes
   {
      vrQCIF,
      vrQVGA,
      vrCIF,
      vrVGA,
      vrHD
   }

   /** Video codecs known to CodecDefs. */
   public enum EnumVideoCod
   {
      vcH263,
      vcH263P,
      vcH264,
      vcVP8
   }

   /** Predefined behaviour of the engine set by the application. */
   [Flags]
   public enum EnumAppPredefConf
   {
      appRequireServerParams = 1
   }

   /** Basic presence status sent by PUBLISH. */
   public enum EnumPresenceStatusE
   {
      open,
      closed
   }
}
