/*
 * Supplies the folder that holds the running assembly, and converts between device pixels and
 * 96-DPI units using the screen's DPI. The folder is resolved on the first read of AppFolder and
 * cached per instance. The DPI is read through GDI from the screen device context and cached in a
 * static field shared by all callers. The pixel converters scale by 96/DPI one way and by DPI/96
 * the other. The Rectangle overload applies the first to every coordinate except those its
 * ConvertionMode says to leave as they are.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace NorlaLia.Core
{
    public class ApplicationInfoHelper
    {
        #region Private Member

        private string _appFolder = string.Empty;
        private string _localeAssembly = string.Empty;
        /// <summary>
        /// Zero means the DPI has not been read yet, and DPI queries GDI on each read while it
        /// stays zero.
        /// </summary>
        private static int _dpi = 0;

        [DllImport("User32.dll")]
        static extern IntPtr GetDC(HandleRef hWnd);
        [DllImport("User32.dll")]
        static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);

        [DllImport("GDI32.dll")]
        static extern int GetDeviceCaps(HandleRef hDC, int nIndex);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        #endregion   

        #region Public Properties

        public string AppFolder
        {
            get
            {
                // Empty means the folder is not resolved yet; the lookup runs again on each read
                // while the result stays empty.
                if (string.IsNullOrEmpty(_appFolder))
                {
                    _appFolder = GetApplicationFolder();
                }

                return _appFolder;
            }
        }

        #endregion       

        #region Public Methods

        /// <summary>
        /// Takes the assembly's CodeBase URI, unescapes its path so escaped characters such as %20
        /// become real characters, and returns the directory part of that path.
        /// </summary>
        private string GetApplicationFolder()
        {
            String codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

        public static int DPI 
        {
            get
            {
                if (_dpi == 0)
                {
                    // GetDC with a null window handle returns the device context of the whole
                    // screen. The context is released right after the capability value is read.
                    HandleRef nullPtr = new HandleRef(null, System.IntPtr.Zero);
                    HandleRef ptrDc = new HandleRef(null, GetDC(nullPtr));
                    _dpi = GetDeviceCaps(ptrDc, 88);
                    ReleaseDC(nullPtr, ptrDc);
                }

                return _dpi;
            }
        }

        public static double ConvertPixelsToDpiPixels(double pixels)
        {
            // Scales device pixels to 96-DPI units: at 144 DPI, 300 pixels become 300*96/144 =
            // 200.
            return (pixels * 96) / ApplicationInfoHelper.DPI;
        }

        public static int ConvertDpiPixelsToPixels(double dpiPixels)
        {
            // Inverse scaling, truncated toward zero by the int cast: at 144 DPI, 200.7 gives
            // (int)(200.7*144/96) = (int)301.05 = 301.
            return (int)(dpiPixels * ApplicationInfoHelper.DPI / 96);
        }

        /// <summary>
        /// Each mode names the coordinates that are copied as they are; all others are scaled and
        /// truncated to int. At 120 DPI with IgnoreH, (100, 50, 250, 40) becomes (80, 40, 200, 40).
        /// </summary>
        public static System.Drawing.Rectangle ConvertPixelsToDpiPixels(System.Drawing.Rectangle rectangle, ConvertionMode mode = ConvertionMode.None)
        {
            switch (mode)
            {
                case ConvertionMode.IgnoreH:
                    return new System.Drawing.Rectangle((int)ConvertPixelsToDpiPixels(rectangle.X),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Y),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Width),
                                                        (int)rectangle.Height);
                case ConvertionMode.IgnoreW:
                    return new System.Drawing.Rectangle((int)ConvertPixelsToDpiPixels(rectangle.X),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Y),
                                                        (int)rectangle.Width,
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Height));
                case ConvertionMode.IgnoreWH:
                    return new System.Drawing.Rectangle((int)ConvertPixelsToDpiPixels(rectangle.X),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Y),
                                                        (int)rectangle.Width,
                                                        (int)rectangle.Height);
                case ConvertionMode.IgnoreX:
                    return new System.Drawing.Rectangle((int)rectangle.X,
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Y),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Width),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Height));
                case ConvertionMode.IgnoreXY:
                    return new System.Drawing.Rectangle((int)rectangle.X,
                                                        (int)rectangle.Y,
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Width),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Height));
                case ConvertionMode.IgnoreY:
                    return new System.Drawing.Rectangle((int)ConvertPixelsToDpiPixels(rectangle.X),
                                                        (int)rectangle.Y,
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Width),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Height));
                // None, and any unlisted mode value, scales all four values.
                case ConvertionMode.None:
                default:
                    return new System.Drawing.Rectangle((int)ConvertPixelsToDpiPixels(rectangle.X),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Y),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Width),
                                                        (int)ConvertPixelsToDpiPixels(rectangle.Height));
            }
        }

        #endregion
    }
}
