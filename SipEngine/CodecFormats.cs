using System;
using System.Collections.Generic;

namespace SipEngine
{
   /// <summary>
   /// CodecFormats class describes one video codec with its names and list of formats.
   /// </summary>
   public class CodecFormats
   {
      /// <summary>
      /// Codec identification.
      /// </summary>
      public EnumVideoCod Codec;
      /// <summary>
      /// Names under which the codec is known.
      /// </summary>
      public List<string> Names;
      /// <summary>
      /// Formats available for the codec.
      /// </summary>
      public List<CodecOneFormat> Formats;
      /// <summary>
      /// Friendly name of the codec.
      /// </summary>
      public string FriendlyName = "";

      /// <summary>
      /// Starts with one name and no formats; more names come from AddName.
      /// </summary>
      public CodecFormats(EnumVideoCod newCodec, string newFriendlyName, string newName)
      {
         Codec = newCodec;
         FriendlyName = newFriendlyName;
         Names = new List<string>();
         Names.Add(newName);
         Formats = new List<CodecOneFormat>();
      }

      public CodecFormats()
      {
         // CodecDefs.getCodec returns such an instance when nothing matches: Codec keeps its enum
         // default and both lists are empty.
         FriendlyName = "";
         Names = new List<string>();
         Formats = new List<CodecOneFormat>();
      }

      /// <summary>
      /// Replaces the format with the same resolution or adds it to the list.
      /// </summary>
      /// <param name="newFormat">Format to store.</param>
      public void updateFormat(CodecOneFormat newFormat)
      {
         // Matches on Res only and stores newFormat by reference, not a copy, so later edits to it
         // show in this list. With duplicate resolutions already present, only the first is
         // replaced.
         for (int i = 0; i < Formats.Count; i++)
         {
            if (Formats[i].Res == newFormat.Res)
            {
               Formats[i] = newFormat;
               return;
            }
         }
         Formats.Add(newFormat);
      }

      /// <summary>
      /// Finds format by its name. Returns the last format when not found.
      /// </summary>
      /// <param name="newRes">Format name.</param>
      /// <returns>Found format.</returns>
      public CodecOneFormat getFormat(string newRes)
      {
         for (int i = 0; i < Formats.Count; i++)
         {
            // Exact, case-sensitive name comparison.
            if (Formats[i].Name == newRes)
            {
               return Formats[i];
            }
         }
         // No match falls back to the last format; an empty list yields a new blank format that is
         // not added to Formats.
         if (Formats.Count > 0)
         {
            return Formats[Formats.Count - 1];
         }
         return new CodecOneFormat();
      }

      /// <summary>
      /// Finds format by its resolution. Returns the last format when not found.
      /// </summary>
      /// <param name="newRes">Video resolution.</param>
      /// <returns>Found format.</returns>
      public CodecOneFormat getFormat(EnumVideoRes newRes)
      {
         for (int i = 0; i < Formats.Count; i++)
         {
            if (Formats[i].Res == newRes)
            {
               return Formats[i];
            }
         }
         // Same fallback as the lookup by name.
         if (Formats.Count > 0)
         {
            return Formats[Formats.Count - 1];
         }
         return new CodecOneFormat();
      }

      /// <summary>
      /// Adds a name of the codec.
      /// </summary>
      /// <param name="newName">Codec name.</param>
      public void AddName(string newName)
      {
         Names.Add(newName);
      }

      /// <summary>
      /// Checks whether the codec is known under given name.
      /// </summary>
      /// <param name="newName">Codec name.</param>
      /// <returns>True when the name belongs to the codec.</returns>
      public bool isThisCodec(string newName)
      {
         // List.Contains compares strings ordinally, so the lookup is case-sensitive.
         return Names.Contains(newName);
      }
   }
}
