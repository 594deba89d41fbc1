using System;
using System.Runtime.InteropServices;

namespace EmbeddedWebBrowserPL.View
{
    /// <summary>Moves the browser's window over its placeholder, in screen pixels.</summary>
    internal static class LocationPoint
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(System.Windows.Point point)
            {
                X = (int)point.X;
                Y = (int)point.Y;
            }
        }

        /// <summary>Turns a point of the window's client area into a point of the screen.</summary>
        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);
    }
}
