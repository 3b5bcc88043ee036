using System.Collections.Generic;

namespace SipEngine
{
 /// <summary>
 /// CodecOneFormat class describes one specific format of the codec combined
 /// with set of parameters. Every EnumVideoRes available value has own instance of CodecOneFormat.
 /// </summary>
   public class CodecOneFormat
   {
      /// <summary>
      /// Selected video size/quality - value from EnumVideoRes.
      /// </summary>
      public EnumVideoRes Res;
      /// <summary>
      /// Textual description of video codec.
      /// </summary>
      public string Name;
      /// <summary>
      /// Horizontal size in pixels.
      /// </summary>
      public int HRes;
      /// <summary>
      /// Vertical size in pixels.
      /// </summary>
      public int VRes;
      /// <summary>
      /// Average bitrate in kbps.
      /// </summary>
      public int AvgBtr;
      /// <summary>
      /// Maximal bitrate in kbps.
      /// </summary>
      public int MaxBtr;
      /// <summary>
      /// Frames per second.
      /// </summary>
      public int Fps;
      /// <summary>
      /// List of codec specific parameters with values.
      /// </summary>
      public List<CodecOnePar> Pars;
      /// <summary>
      /// Copy constructor
      /// </summary>
      public CodecOneFormat(CodecOneFormat newFormat)
      {
         Res = newFormat.Res;
         Name = newFormat.Name;
         HRes = newFormat.HRes;
         VRes = newFormat.VRes;
         AvgBtr = newFormat.AvgBtr;
         MaxBtr = newFormat.MaxBtr;
         Fps = newFormat.Fps;
         // Deep copy: each parameter becomes a new CodecOnePar, so editing one format's Pars
         // leaves the other untouched. newFormat.Pars must not be null.
         Pars = new List<CodecOnePar>();
         for (int i = 0; i < newFormat.Pars.Count; i++)
         {
            Pars.Add(new CodecOnePar(newFormat.Pars[i]));
         }
      }
      /// <summary>
      /// Sets every field and starts with no parameters; add them with AddPar.
      /// </summary>
      public CodecOneFormat(EnumVideoRes newRes, string newName, int newHRes, int newVRes, int newAvgBtr, int newMaxBtr, int newFps)
      {
         Res = newRes;
         Name = newName;
         HRes = newHRes;
         VRes = newVRes;
         AvgBtr = newAvgBtr;
         MaxBtr = newMaxBtr;
         Fps = newFps;
         Pars = new List<CodecOnePar>();
      }
      /// <summary>
      /// Constructor with default params
      /// </summary>
      /// <param name="newRes">Selected video resolution.</param>
      /// <param name="newName">Textual description of resolution/format.</param>
      /// <param name="newHRes">Horizontal size in pixels.</param>
      /// <param name="newVRes">Vertical size in pixels.</param>
      public CodecOneFormat(EnumVideoRes newRes, string newName, int newHRes, int newVRes)
      {
         // AvgBtr, MaxBtr and Fps stay zero with this constructor.
         Res = newRes;
         Name = newName;
         HRes = newHRes;
         VRes = newVRes;
         Pars = new List<CodecOnePar>();
      }
      /// <summary>
      /// Res keeps the enum default, Name stays null and all numbers zero; CodecFormats.getFormat
      /// returns such an instance when a codec has no formats.
      /// </summary>
      public CodecOneFormat()
      {
         Pars = new List<CodecOnePar>();
      }
      /// <summary>
      /// Copy values from one Format to this Format.
      /// </summary>
      /// <param name="newFormat">Copy values from this format to this format.</param>
      public void Update(CodecOneFormat newFormat)
      {
         Res = newFormat.Res;
         Name = newFormat.Name;
         HRes = newFormat.HRes;
         VRes = newFormat.VRes;
         AvgBtr = newFormat.AvgBtr;
         MaxBtr = newFormat.MaxBtr;
         Fps = newFormat.Fps;
         // Clearing first makes this format end with exactly newFormat's parameters. Passing this
         // same format clears its own list before the copy and leaves it empty.
         Pars.Clear();
         for (int i = 0; i < newFormat.Pars.Count; i++)
         {
            Pars.Add(new CodecOnePar(newFormat.Pars[i]));
         }
      }
      /// <summary>
      /// Adds parameter name and value to list of parameters
      /// </summary>
      /// <param name="newName">Parameter name.</param>
      /// <param name="newVal">Parameter value.</param>
      public void AddPar(string newName, string newVal)
      {
         // Names are not checked for duplicates, so the same name can be added twice.
         Pars.Add(new CodecOnePar(newName, newVal));
      }
   }
}
