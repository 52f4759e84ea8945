/*
 * Wraps the Win32 FlashWindowEx call. The public overload fills a FLASHWINFO for the given handle
 * and passes it by reference to the user32 import, returning that call's result. It returns false
 * without calling anything when the platform is not Windows NT.
 */
using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// Flashes a window's taskbar button until the window comes to the front (Windows only;
    /// elsewhere nothing happens).
    /// </summary>
    internal static class FlashWindow
    {
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static bool FlashWindowEx(IntPtr handle)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;

            // The flags combine caption-and-taskbar flashing with flashing until the window comes
            // to the foreground. cbSize must hold the struct's own size for the call to accept it.
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = handle,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue,
                dwTimeout = 0,
            };
            return FlashWindowEx(ref info);
        }
    }
}
