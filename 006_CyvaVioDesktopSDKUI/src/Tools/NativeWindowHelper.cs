using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CyvaVio.Desktop.SDK.UI.Tools
{
    /// <summary>
    /// user32 calls for dialogs owned by a native window, and the gdi32 call that frees a GDI bitmap.
    /// </summary>
    internal static class NativeWindowHelper
    {
        private const uint GA_ROOT = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnableWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool enable);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The top-level window that holds hwnd, or IntPtr.Zero when there is none.
        /// </summary>
        public static IntPtr FindParent(IntPtr hwnd)
        {
            return GetAncestor(hwnd, GA_ROOT);
        }

        /// <summary>
        /// The window rectangle of the source, in device pixels.
        /// </summary>
        public static Rect GetWindowRectangle(HwndSource source)
        {
            RECT rect;
            GetWindowRect(source.Handle, out rect);
            return new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
        }
    }
}
