/*
 * A borderless, non-resizable window laid over the application's main window. It has an outer
 * rectangle covering its full size and an inner rectangle placed over a given screen region.
 * SetMaskWindow matches position and size to the main window on each call and makes the region
 * relative to the main window's top-left corner. Preview key handlers track whether Alt is held,
 * so Alt+F4 shuts down the whole application rather than closing only this window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiteVelToolkit.App;

namespace TerraPL.View
{
    /// <summary>
    /// Interaction logic for MaskWindow.xaml
    /// </summary>
    public partial class MaskWindow : Window
    {
        /// <summary>
        /// Set when Alt is pressed and cleared when it is released. Alt is reported as a system
        /// key, which is why the handlers check SystemKey.
        /// </summary>
        private bool _altDown;

        public MaskWindow()
        {
            InitializeComponent();

            this.WindowState = System.Windows.WindowState.Normal;
            this.WindowStyle = System.Windows.WindowStyle.None;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;

            // Application.Current.MainWindow must already exist when this window is constructed.
            this.Left = Application.Current.MainWindow.Left;
            this.Top = Application.Current.MainWindow.Top;
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;

            this.OuterMaskRect.Rect = new Rect(0, 0, Application.Current.MainWindow.Width, Application.Current.MainWindow.Height);
        }

        /// <summary>
        /// Shuts down the application when Alt+F4 is pressed
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                _altDown = true;
                return;
            }
            if (e.SystemKey == Key.F4 && _altDown)
            {
                e.Handled = true;
                // Marking the event handled stops its further WPF routing, and then the
                // application exits with code 0.
                Application.Current.Shutdown(0);
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                _altDown = false;
            }
        }

        public void SetMaskWindow(Rect rect)
        {
            double dpiX = 1.0;
            double dpiY = 1.0;
            Utilities.GetDeviceCaps(ref dpiX, ref dpiY);

            this.Left = Application.Current.MainWindow.Left;
            this.Top = Application.Current.MainWindow.Top;
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;
            // For example, with the main window at Left 100 and Top 50, a rect of (300, 200, 80,
            // 40) gives an inner rectangle of (200, 150, 80, 40). The rect must use the same units
            // as MainWindow.Left and Top.
            this.InerMaskRect.Rect = new Rect(rect.X - Application.Current.MainWindow.Left, rect.Y - Application.Current.MainWindow.Top, rect.Width, rect.Height);
            // Reset to the main window's current size so the outer mask still covers it after that
            // window has been resized.
            this.OuterMaskRect.Rect = new Rect(0, 0, Application.Current.MainWindow.Width, Application.Current.MainWindow.Height);
        }
    }
}
