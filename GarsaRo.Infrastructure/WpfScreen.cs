using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// The screen a WPF window is on, measured in the window's device-independent units.
    /// </summary>
    public class WpfScreen
    {
        private readonly Screen mScreen;
        private readonly Matrix mFromDevice;

        private WpfScreen(Screen screen, Matrix fromDevice)
        {
            mScreen = screen;
            mFromDevice = fromDevice;
        }

        /// <summary>
        /// The screen that holds the largest part of the window.
        /// </summary>
        public static WpfScreen GetScreenFrom(Window window)
        {
            Screen screen = Screen.FromHandle(new WindowInteropHelper(window).Handle);
            Matrix fromDevice = Matrix.Identity;
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
                fromDevice = source.CompositionTarget.TransformFromDevice;
            return new WpfScreen(screen, fromDevice);
        }

        /// <summary>
        /// The screen without the taskbar and docked bars.
        /// </summary>
        public Rect WorkingArea
        {
            get
            {
                System.Drawing.Rectangle area = mScreen.WorkingArea;
                Rect rect = new Rect(area.X, area.Y, area.Width, area.Height);
                rect.Transform(mFromDevice);
                return rect;
            }
        }
    }
}
