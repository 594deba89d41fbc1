using System;
using System.Runtime.InteropServices;

namespace TerraPL
{
    public class Utilities
    {
        /// <summary>
        /// These widths are public, mutable statics; any change affects every later reader.
        /// </summary>
        public static int PROBLEM_GRID_WIDTH = 340;
        public static int MARGIN_WIDTH = 120;
        public static int SOLUTION_MARGIN_WIDTH = 112;
        public static int SOLUTION_COLUMN_WIDTH_OFF_SET = 80;
        public static int SOLUTION_COLUMN_DEFAULT_WIDTH = 696;
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// "Defines active windows layout."
        /// </summary>
        /// 
        public enum ActiveWindowsLayout
        {
            NormalScreen,
            PortraitScreen
        };


        /// <Summary>
        /// Peform calculation for the needed dpi scaling factor.
        /// </Summary>
        /// <Param name ="dpiX"> dpi value for x coord</Param>
        /// <Param name ="dpiY"> dpi value for y coord</Param>
        /// 

        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps", CharSet = CharSet.Unicode)]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetDC", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC", CharSet = CharSet.Unicode)]
        private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        public static void GetDeviceCaps(ref double dpiX, ref double dpiY)
        {
            // Both outputs are reset first, so callers never see their old values.
            dpiX = dpiY = 0;
            IntPtr activeHdc = GetDC(IntPtr.Zero);
            int dpiDPIX = GetDeviceCaps(activeHdc, LOGPIXELSX);
            int dpiDPIY = GetDeviceCaps(activeHdc, LOGPIXELSY);
            // The screen DC is released right after both reads so it is not held; a desktop DC
            // from GetDC(IntPtr.Zero) is released with a zero window handle.
            ReleaseDC(IntPtr.Zero, activeHdc);
            const double _buildInDPI = 96.0; // default scale is 96 DPI.
            // Results are scale factors, not raw DPI: 144 DPI gives 144 / 96 = 1.5, and 96 DPI
            // gives 1.0.
            dpiX = dpiDPIX / _buildInDPI;
            dpiY = dpiDPIY / _buildInDPI;
        }
    }
}
