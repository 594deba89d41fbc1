/*
 * Places a WPF window in the bottom-right corner of the primary screen's work area. The static
 * helpers scale Windows Forms pixel values by 96 over the desktop DPI so they can be mixed with
 * WPF sizes. SetNotifcationWindow stores the scaled screen bounds and work area in fields, then
 * computes the window's Top and Left from them and from the window's rendered size.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace VCSystemTray
{
    /// <summary>
    /// Three process states with explicit values 0 to 2: present for the current user, present but
    /// not for the current user, or absent.
    /// </summary>
    public enum ProcessStatus
    {
        EXIST_CURRENTUSER = 0,
        EXIST_NOT_CURRENTUSER = 1,
        NOT_EXIST = 2, // Not exist at all
    }


    internal class LayoutHelper
    {
        /// <summary>
        /// Primary screen bounds, scaled to WPF units by SetNotifcationWindow.
        /// </summary>
        private System.Drawing.Rectangle _bounds;
        private Window _mainWindow;
        /// <summary>
        /// Desktop work area (the screen minus reserved bars), scaled the same way as _bounds.
        /// </summary>
        private System.Drawing.Rectangle _workingArea;

        /// <summary>
        ///     Pixel size
        /// </summary>
        public static System.Drawing.Size ToPixelSize(double width, double height)
        {
            System.Drawing.Size size = default(System.Drawing.Size);

            // A Graphics object for the zero window handle reports the desktop DPI, and the using
            // block disposes it.
            using (System.Drawing.Graphics graphic = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // Multiplies by 96 and divides by the DPI. At 144 DPI a width of 1920 becomes
                // 1920*96/144 = 1280; the int cast drops any fraction.
                var physicalWidth = (int)((width * 96.0) / graphic.DpiX);
                var physicalHeight = (int)((height * 96.0) / graphic.DpiY);

                size.Height = physicalHeight;
                size.Width = physicalWidth;
            }

            return size;
        }

        public static System.Drawing.Size ToPixelSize(System.Drawing.Size sz)
        {
            return ToPixelSize(sz.Width, sz.Height);
        }

        public static System.Drawing.Point ScreenPointToLogicalPoint(System.Drawing.Point p)
        {
            // Coordinates reuse the size scaling, so X and Y get the same 96/DPI factor as widths
            // and heights.
            var log = ToPixelSize(p.X, p.Y);
            return new System.Drawing.Point(log.Width, log.Height);
        }

        /// <summary>
        /// Sets the notifcation window.
        /// </summary>
        /// <param name="mainWindow">The main window.</param>
        /// <exception cref="System.ArgumentNullException">mainWindow</exception>
        public void SetNotifcationWindow(Window mainWindow)
        {
            // Both rectangles are refreshed and scaled on every call, before the null check, so
            // the fields change even when the call then throws.
            _bounds = Screen.PrimaryScreen.Bounds;
            _bounds.Size = ToPixelSize(_bounds.Size);

            _workingArea = SystemInformation.WorkingArea;
            _workingArea.Location = ScreenPointToLogicalPoint(_workingArea.Location);
            _workingArea.Size = ToPixelSize(_workingArea.Size);

            if (null == mainWindow)
            {
                throw new ArgumentNullException("mainWindow");
            }

            _mainWindow = mainWindow;
            // Forces a layout pass so that ActualHeight and ActualWidth below reflect the current
            // content.
            _mainWindow.UpdateLayout();
            _mainWindow.WindowState = WindowState.Normal;
            _mainWindow.Visibility = Visibility.Visible;
            // A positive work-area Y means space is reserved above it, so the bottom edge is taken
            // from the full screen height; otherwise the work-area height already stops above any
            // bottom bar.
            if (_workingArea.Y > 0)
            {
                _mainWindow.Top = _bounds.Height - _mainWindow.ActualHeight;
            }
            else
            {
                _mainWindow.Top = _workingArea.Height - _mainWindow.ActualHeight;
            }

            // Same rule horizontally: a positive X means space is reserved on the left, so the
            // full screen width gives the right edge.
            if (_workingArea.X > 0)
            {
                _mainWindow.Left = _bounds.Width - _mainWindow.ActualWidth;
            }
            else
            {
                _mainWindow.Left = _workingArea.Width - _mainWindow.ActualWidth;
            }
        }

    }
}
