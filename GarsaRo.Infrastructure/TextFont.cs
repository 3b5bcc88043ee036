using System.Windows.Media;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// The font of the login window's texts.
    /// </summary>
    public static class TextFont
    {
        public static readonly FontFamily Instance = new FontFamily("Segoe Sans");
    }
}
