/*
 * Shows a progress window that polls two registry values once a second and mirrors them into its
 * text and its progress bar, resetting both values when it opens and when it closes. Cancelling
 * from the Cancel button or from the window's close command asks a Yes/No question. A Yes sets
 * CancelTrigger, writes the canceling text to the registry and disables the button, and the next
 * timer tick then stops the timer. WndProc also ties the maximize limits to the rectangle recorded
 * on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Styles;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace SelfHealUpdate
{
    /// <summary>
    /// vaioprogerssbar.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class VAIOPB : Window
    {
        VCCommonFunc VCComm = VCCommonFunc.Instance;
        public DispatcherTimer TimerClock;
        /// <summary>
        /// Public and set only by a Yes answer. Once it is true, the timer stops refreshing from
        /// the registry.
        /// </summary>
        public bool CancelTrigger = false;

        //define registry key
        private const string REGISTRYVALUE_PROGRESSBAR_TEXT = "PBText";
        private const string REGISTRYVALUE_PROGRESSBAR_PERCENT = "PBPercent";

        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CLOSE = 0xF060;

        MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();
        private IntPtr _hwnd;
        public VAIOPB()
        {
            InitializeComponent();
            //get main Window
            this.Owner = Application.Current.MainWindow;

            //set registry key
            VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_TEXT, " ");
            // Resetting before the timer starts makes the first tick show a blank text and 0
            // percent, not values left behind by an earlier run.
            VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT, "0");

            TimerClock = new DispatcherTimer();
            TimerClock.Interval = new TimeSpan(0, 0, 1);
            // The timer starts here, before the window is loaded, and ticks every second on the UI
            // thread.
            TimerClock.IsEnabled = true;
            TimerClock.Tick += new EventHandler(TimerClock_Tick);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logingroupchat();

            WindowInteropHelper wih = new WindowInteropHelper(this);
            _hwnd = wih.Handle;
            HwndSource src = HwndSource.FromHwnd(_hwnd);
            // The hook needs the native handle, which exists by the time Loaded fires.
            src.AddHook(new HwndSourceHook(WndProc));

            try
            {
                AccFunctions AccCode = new AccFunctions();
                Application.Current.Properties["renderSWOption"] = AccCode.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);

                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
            catch { }
        }
        // for maximum & cancel button
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //Hook WM_SYSCOMMAND,    the system will send this msg when a window is resized, closed, etc
            if (msg == WM_SYSCOMMAND)
            {
                int command = wParam.ToInt32();
                // The title-bar close button and Alt+F4 both arrive as SC_CLOSE. Marking the
                // message handled keeps the window open and shows the question instead, so even a
                // Yes answer does not close it.
                if (command == SC_CLOSE)
                {
                    showCancelQuestion();
                    handled = true;
                }
            }
            else if (msg == 0x0024/*WM_GETMINMAXINFO*/)
            {
                try
                {
                    // The recorded rectangle becomes the maximized size and position, and the
                    // 0x01000000 style bit is cleared, the same as in the message box.
                    MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));

                    //Size
                    mmi.ptMaxSize.x = (_rect.right - _rect.left);
                    mmi.ptMaxSize.y = (_rect.bottom - _rect.top);

                    /*Position*/
                    mmi.ptMaxPosition.x = _rect.left;
                    mmi.ptMaxPosition.y = _rect.top;

                    Marshal.StructureToPtr(mmi, lParam, true);

                    int style = MaxWindowStyleType.GetWindowLong(_hwnd, (int)MaxWindowStyleType.GetWindowLongConst.GWL_STYLE);
                    if (style != 0)
                        MaxWindowStyleType.SetWindowLong(_hwnd, (int)MaxWindowStyleType.GetWindowLongConst.GWL_STYLE, style & ~0x01000000);
                    handled = true;
                }
                catch (System.Exception ex) { }
            }
            return IntPtr.Zero;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            showCancelQuestion();
        }
        private void showCancelQuestion()
        {
            TaskDialogResult tr = AccFunctions.ShowTaskDialog("PELVOVAN Care", VCComm.ReadResourceValue("PELVOVANResource", "VPBcancel"), "",
            (int)(TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No),
            TaskDialogStandardIcon.None,
            new WindowInteropHelper(this).Handle);

            // A No answer changes nothing, and progress polling continues.
            if (tr == TaskDialogResult.Yes)
            {
                CancelTrigger = true;
                // The canceling text is written to the shared PBText value, so readers of the
                // registry see the request and not only this window.
                VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_TEXT, VCComm.ReadResourceValue("PELVOVANResource", "Canceling"));
                CancelButton.IsEnabled = false; 
            }
        }

        private void TimerClock_Tick(object sender, EventArgs e)
        {
            if (CancelTrigger)
            {
                // The timer turns off on the first tick after a cancel, so later registry updates
                // are no longer shown.
                TimerClock.IsEnabled = false;
                PBText.Text = VCComm.ReadResourceValue("PELVOVANResource", "Canceling");
            }
            else
            {
                PBText.Text = VCCommonFunc.GetRegistryValue(REGISTRYVALUE_PROGRESSBAR_TEXT);
                int percent;
                string per = VCCommonFunc.GetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT);
                // A missing or empty value counts as 0. Otherwise the string must parse as an
                // integer: "42" sets the bar to 42, and non-numeric text makes Convert.ToInt32
                // throw.
                if (per == null || per == "") percent = 0;
                else percent = Convert.ToInt32(per);
                PBPercent.Value = percent;
            }
        }

        /// <summary>
        /// While the timer runs, its next tick overwrites this text with the registry value, so a
        /// direct set lasts at most about a second. The same holds for SetPBPercent.
        /// </summary>
        public void SetPBText(string text)
        {
            PBText.Text = text;
        }

        public void SetPBPercent(string percent)
        {
            int _percent = 0;
            if (percent == null || percent == "")_percent = 0;
            else _percent = Convert.ToInt32(percent);
            PBPercent.Value = _percent;
        }
    

        private void Window_Initialized(object sender, EventArgs e)
        {
      
        }

        public void disableCancelButtton(bool t)
        {
            // Hidden keeps the button's layout space, so the rest of the window does not shift.
            if(t)CancelButton.Visibility=Visibility.Hidden;
            else CancelButton.Visibility = Visibility.Visible;
        }

        public void logingroupchat()
        {
            IntPtr insertAfter = new IntPtr(0);
            uint flag1 = 0x0001;     // SWP_NOSIZE
            uint flag2 = 0x0002; // SWP_NOMOVE
            AccFunctions.SetWindowPos(new WindowInteropHelper(this).Handle, insertAfter, 0, 0, 0, 0, flag1 | flag2);
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The z-order call is repeated when the source is initialized, when the window loads
            // and when it first renders.
            logingroupchat();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            logingroupchat();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing both values on close returns the registry to the blank, 0 percent state
            // that the constructor sets.
            VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_TEXT, " ");
            VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT, "0");
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            //////tempfixes for multimonitors
            if (((Window)sender).Left >= 0.00)
            {
                // As in the message box, moves that leave Left negative keep the old rectangle.
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }
    }
}
