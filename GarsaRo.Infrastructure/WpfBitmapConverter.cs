using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// Turns WinForms images and image files into frozen WPF bitmaps, which any thread may show.
    /// </summary>
    public static class WpfBitmapConverter
    {
        public static BitmapSource ToWpfBitmap(this Bitmap bitmap)
        {
            return ToWpfBitmap((Image)bitmap);
        }

        /// <summary>
        /// The image is copied through a PNG stream, so transparency is kept and the source may
        /// be disposed afterwards.
        /// </summary>
        public static BitmapSource ToWpfBitmap(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return Load(stream);
            }
        }

        /// <summary>
        /// The file is read whole and closed at once, so it may be replaced or deleted while the
        /// bitmap is shown.
        /// </summary>
        public static BitmapSource ToWpfBitmap(string path)
        {
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
            {
                return Load(stream);
            }
        }

        private static BitmapSource Load(Stream stream)
        {
            BitmapImage result = new BitmapImage();
            result.BeginInit();
            result.CacheOption = BitmapCacheOption.OnLoad;
            result.StreamSource = stream;
            result.EndInit();
            result.Freeze();
            return result;
        }
    }
}
