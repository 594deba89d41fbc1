/*
 * Gathers the Win32 pieces for handling WM_GETMINMAXINFO: the message number, the style index, the
 * native POINT, RECT and MINMAXINFO layouts as sequential structs, and user32 imports that read a
 * window's rectangle and read or write its style bits.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteVelToolkit.Styles
{
    /// <summary>
    /// The Win32 calls and structures the suite's windows use to keep their maximized size and
    /// position to their own bounds (WM_GETMINMAXINFO).
    /// </summary>
    public static class MaxWindowStyleType
    {
        public const int GWL_STYLE = -16;
        public const int WM_GETMINMAXINFO = 0x0024;

        /// <summary>
        /// WM.GETMINMAXINFO and GetWindowLongConst.GWL_STYLE are built from the top-level
        /// constants, so every spelling gives the same number.
        /// </summary>
        public enum WM
        {
            GETMINMAXINFO = WM_GETMINMAXINFO
        }

        public static class GetWindowLongConst
        {
            public const int GWL_STYLE = MaxWindowStyleType.GWL_STYLE;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Field order and int pairs must match the native MINMAXINFO that the message's lParam
        /// points to; reordering them would misread every size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
    }
}
