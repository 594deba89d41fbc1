/*
 * A settings window, exported through MEF as a new instance per import, that binds itself to an
 * imported ConfigViewModel and passes button, key and window events on to it. The view model must
 * be injected before any handler runs, because every handler uses it. On load the window hooks its
 * native message handling and records its own screen rectangle, refreshed as it moves. When
 * Windows asks for size limits, that rectangle is given as the maximized size and position and the
 * maximize style bit is cleared.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MiteVelToolkit.Styles;
using NorlaLia.ViewModel;
using NorlaLia.Windows.Util;

namespace NorlaLia.View
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ConfigView
    {
        /// <summary>
        /// Maximize bit of the window style, masked out in WndProc.
        /// </summary>
        private const int WS_MAXIMIZE = 0x01000000;

        private ConfigViewModel _configViewModel;

        private bool _disposed;
        private IntPtr _hwnd;
        /// <summary>
        /// Last known window rectangle in screen pixels, filled on load and after moves, and used
        /// as the maximized bounds.
        /// </summary>
        private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();

        [Import]
        public ConfigViewModel CfgViewModel
        {
            set
            {
                // Setting the view model also makes it the binding source and registers this
                // window with its navigation manager.
                _configViewModel = value;
                DataContext = _configViewModel;
                _configViewModel.ConfigurationNavigationManager.ConfigurationWindow = this;
            }
        }
        public ConfigView()
        {
            InitializeComponent();
            double targetWindowWidth;
            targetWindowWidth = SystemParameters.WorkArea.Width;
            // Example: if the work area is 1280 wide and Width is 1400, placement becomes manual
            // and the left edge goes to the work area's left.
            if (targetWindowWidth < Width)
            {
                //シェルが指定するconfigパネルのサイズが、最大ディスプレイのサイズと比較して
                //大きくなる可能性があるのでチェックする
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = SystemParameters.WorkArea.Left;
            }
            KeyDown += ConfigView_KeyDown;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {            
            // Saves first, then closes.
            _configViewModel.SaveConfig(); 
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {            
            _configViewModel.Cancel();
            Close();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            _configViewModel.SetSelectedTab(Constants.SelectedConfigTab.Support);
        }
        private void SettingsHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            _configViewModel.LaunchHelp();
        }

        private void ConfigView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                _configViewModel.LaunchHelp();
        }

        private void menuItemButton_KeyUp(object sender, KeyEventArgs e)
        {
            RadioButton rb = sender as RadioButton;

            if (rb != null)
            {
                // Enter on a focused menu radio button selects the menu named by its Tag, so Tag
                // must be non-null or ToString throws.
                if (e.Key == Key.Return)
                {
                    _configViewModel.SetSelectedMenuByTitle(rb.Tag.ToString());
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _configViewModel.Cancel();
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure is swallowed, which leaves _hwnd zero or the hook unattached, so
                // WndProc never runs.
                _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                System.Windows.Interop.HwndSource.FromHwnd(_hwnd).AddHook(WndProc);
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
            catch { }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            //-1が返却されるときがある。
            if (((Window)sender).Left >= 0.0)
            {
                // Skipped for negative Left values, so _rect keeps the last nonnegative position.
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }

        #region WndProc
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                switch (msg)
                {
                    case MaxWindowStyleType.WM_GETMINMAXINFO:
                        MaxWindowStyleType.MINMAXINFO minmax = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));

                        // Example: a rect of left 100, top 50, right 900 and bottom 650 gives an
                        // 800 by 600 maximum at (100, 50).
                        minmax.ptMaxSize.x = this._rect.right - this._rect.left;
                        minmax.ptMaxSize.y = this._rect.bottom - this._rect.top;
                        minmax.ptMaxPosition.x = this._rect.left;
                        minmax.ptMaxPosition.y = this._rect.top;

                        // Writes the edited structure back into lParam so Windows reads the new
                        // limits.
                        Marshal.StructureToPtr(minmax, lParam, true);
                        int style = MaxWindowStyleType.GetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE);

                        if (style != 0)
                        {
                            // Clears only the maximize bit and keeps every other style bit.
                            MaxWindowStyleType.SetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE, style & ~WS_MAXIMIZE);
                        }
                        // Marks the message as handled so WPF does no default processing of it.
                        handled = true;
                        break;
                }
            }
            catch (Exception)
            {
            }

            // Returns zero for every message, and messages other than WM_GETMINMAXINFO leave
            // handled unchanged.
            return IntPtr.Zero;
        }
        #endregion
    }
}
