using System.Collections.Generic;

namespace SipEngine
{
   /// <summary>
   /// CodecDefs class holds definitions of all video codecs.
   /// </summary>
   public class CodecDefs
   {
      /// <summary>
      /// List of codec definitions.
      /// </summary>
      public List<CodecFormats> Codecs;

      public CodecDefs()
      {
         Codecs = new List<CodecFormats>();
      }

      /// <summary>
      /// Replaces the definition of the same codec or adds it to the list.
      /// </summary>
      /// <param name="newDef">Codec definition.</param>
      public void updateCodec(CodecFormats newDef)
      {
         for (int i = 0; i < Codecs.Count; i++)
         {
            // Matches on Codec only, stores newDef by reference and replaces only the first match.
            if (Codecs[i].Codec == newDef.Codec)
            {
               Codecs[i] = newDef;
               return;
            }
         }
         Codecs.Add(newDef);
      }

      /// <summary>
      /// Finds codec definition by one of its names.
      /// </summary>
      /// <param name="newCod">Codec name.</param>
      /// <returns>Found definition or an empty one.</returns>
      public CodecFormats getCodec(string newCod)
      {
         // When several definitions share a name, the first in list order wins.
         for (int i = 0; i < Codecs.Count; i++)
         {
            if (Codecs[i].isThisCodec(newCod))
            {
               return Codecs[i];
            }
         }
         // No match yields a new empty definition rather than null, and it is not added to Codecs.
         return new CodecFormats();
      }

      /// <summary>
      /// Finds codec definition by codec identification.
      /// </summary>
      /// <param name="newCod">Codec identification.</param>
      /// <returns>Found definition or an empty one.</returns>
      public CodecFormats getCodec(EnumVideoCod newCod)
      {
         for (int i = 0; i < Codecs.Count; i++)
         {
            if (Codecs[i].Codec == newCod)
            {
               return Codecs[i];
            }
         }
         return new CodecFormats();
      }
   }
}
