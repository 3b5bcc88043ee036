/*
 * Pairs an emoticon's text with its bitmap, handing the image out as a GDI+ Bitmap copy or a WPF
 * ImageSource.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Chat
{
    public class EmotCoupler
    {
        private string emotText;
        private Bitmap emotBitmap;

        public EmotCoupler() { }
        public EmotCoupler(String emotText, Bitmap emotBitmap)
        {
            this.emotText = emotText;
            this.emotBitmap = emotBitmap;
        }

        public String EmotText
        {
            get { return emotText; }
            set { emotText = value; }
        }

        /// <summary>
        /// Each read copies the stored bitmap; the caller owns the copy.
        /// </summary>
        public Bitmap EmotBitmap { get { return new Bitmap(emotBitmap); } }

        //convert to a WPF bitmap 
        public ImageSource EmotImage { get { return WpfBitmapConverter.ToWpfBitmap(emotBitmap); } }

    }
}
