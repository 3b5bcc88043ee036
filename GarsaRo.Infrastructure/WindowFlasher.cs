using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// Flashes a window's caption and taskbar button to ask for the user's attention.
    /// </summary>
    public static class WindowFlasher
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the window count times (uint.MaxValue: until stopped). False when the window
        /// has no handle yet, so nothing flashes.
        /// </summary>
        public static bool FlashWindow(Window window, uint count)
        {
            return Flash(window, FLASHW_ALL, count);
        }

        public static bool StopFlashingWindow(Window window)
        {
            return Flash(window, FLASHW_STOP, 0);
        }

        private static bool Flash(Window window, uint flags, uint count)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
                return false;

            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO));
            info.hwnd = handle;
            info.dwFlags = flags;
            info.uCount = count;
            info.dwTimeout = 0;
            FlashWindowEx(ref info);
            return true;
        }
    }
}
