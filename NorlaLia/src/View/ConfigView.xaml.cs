using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using MiteVelToolkit.Styles;
using NorlaLia.ViewModel;
using WinForms = System.Windows.Forms;
using System.Windows.Input;
using MiteVelToolkit;
using NorlaLia.Core;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using NorlaLia.Model;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ConfigView : System.Windows.Window
    {
        /// <summary>
        /// Last known window bounds, used as the maximized size and position in WndProc.
        /// </summary>
        private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();
        private ConfigViewModel _configViewModel;
        private bool _disposed;
        private IntPtr _hwnd;

        public ConfigView()
        {
            InitializeComponent();

            this.KeyDown += new KeyEventHandler(ConfigView_KeyDown);
        }

        /// <summary>
        /// MEF sets this after construction. It also hands this window to the navigation manager so
        /// the view model can control it.
        /// </summary>
        [Import]
        public ConfigViewModel CfgViewModel
        {
            set
            {
                _configViewModel = value;
                this.DataContext = _configViewModel;

                //Set this reference in teh viewmodel so that teh view model can control this view.
                _configViewModel.ConfigurationNavigationManager.ConfigurationWindow = this;
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnSave control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            _configViewModel.SaveConfig();
            // Close raises Closed, which calls Cancel after the save; Cancel must not undo a save
            // that is already done.
            Close();
        }

        /// <summary>
        /// Handles the Click event of the BtnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _configViewModel.Cancel();
            Close();
        }

        /// <summary>
        /// Handles the Loaded event of the Grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the first tab each time the grid loads.
            _configViewModel.SetSelectedTab(0);
        }

        /// <summary>
        /// Handles the Click event of the SettingsHelpBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SettingsHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            _configViewModel.LaunchHelp();
        }

        /// <summary>
        /// Handles the KeyDown event of the ConfigView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void ConfigView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                _configViewModel.LaunchHelp();
            }
        }
        
        /// <summary>
        /// Handles the menuItemButton_KeyUp event of the button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void menuItemButton_KeyUp(object sender, KeyEventArgs e)
        {
            RadioButton clickedButton = sender as RadioButton;
            // Only Return acts, and the button's Tag must hold the menu title; a null Tag would
            // throw here.
            if(clickedButton != null && e.Key == Key.Return)
                _configViewModel.SetSelectedMenuByTitle(clickedButton.Tag.ToString());
        }
        
        /// <summary>
        /// Handles the Closed event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing by any route, including the title bar, runs Cancel, so unsaved changes are
            // dropped.
            _configViewModel.Cancel();
            Close();
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The handle exists only once the window is loaded, so the hook and first rect
                // capture wait for Loaded.
                _hwnd = new WindowInteropHelper(this).Handle;

                HwndSource hwndSource = HwndSource.FromHwnd(_hwnd);
                hwndSource.AddHook(WndProc);

                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
            catch { }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Off-screen positions with a negative left edge are ignored, so the last on-screen
            // bounds are kept.
            if (((Window)sender).Left < 0.0f)
                return;

            MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
        }

      

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // On WM_GETMINMAXINFO the maximized size and position are set to the saved rect.
                // For example, left 100 and right 900 give a width of 800.
                if (msg == (int)MaxWindowStyleType.WM.GETMINMAXINFO)
                {
                    // We got our new structure, let's fill it in.
                    MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam,
                                                                              typeof(MaxWindowStyleType.MINMAXINFO));

                    mmi.ptMaxSize.x = _rect.right - _rect.left;
                    mmi.ptMaxSize.y = _rect.bottom - _rect.top;
                    mmi.ptMaxPosition.x = _rect.left;
                    mmi.ptMaxPosition.y = _rect.top;

                    Marshal.StructureToPtr(mmi, lParam, true);
                                        
                    int style = MaxWindowStyleType.GetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE);
                    // Clears bit 0x01000000 from the window style whenever a nonzero style is
                    // read.
                    if (style != 0)
                        MaxWindowStyleType.SetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE, style & ~0x01000000);
                    
                    // Marked handled so default processing does not overwrite the written
                    // MINMAXINFO.
                    handled = true;
                }
            }

            catch (Exception)
            {

            }
            
            // Zero is returned for every message, and any error in the hook is swallowed.
            return IntPtr.Zero;
            
        }
    }
}
