/*
 * Shows a message dialog with up to two buttons, an optional detail text and an optional link
 * text, all set up by whichever constructor is used. Each constructor with parameters makes the
 * main window the owner, fills in the texts, and chooses which of Button1 and Button2 appear and
 * which localized captions they read from the PELVOVANResource table. Button1 stores 1 and Button2
 * stores 0 before closing, and GetResult returns that value afterwards. Once the native handle
 * exists, Window_Loaded records the window rectangle and installs WndProc, which ties the
 * maximized size and position to that rectangle.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Styles;

namespace SelfHealUpdate
{
    public partial class PELVOVANBox : Window
    {
        /// <summary>
        /// move_window uses this message and hit-test code together: a left-button press reported
        /// on the caption makes the system start dragging the window.
        /// </summary>
        public const Int32 WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();
        /// <summary>
        /// Stays 0 unless Button1 is clicked, so closing the window any other way reads the same as
        /// a Button2 click.
        /// </summary>
        private int dialogresult;
        private string linkCommand = "";
        private string linkArg = "";
        VCCommonFunc VCComm = VCCommonFunc.Instance;

        /// <summary>
        /// Last known screen rectangle of this window. WndProc copies it into the maximize limits,
        /// so it has to be filled before the first WM_GETMINMAXINFO that should take effect.
        /// </summary>
        private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();
        private IntPtr _hwnd;
        public PELVOVANBox()
        {
            InitializeComponent();
        }

        public PELVOVANBox(string msg, string msgDetail)
        {
            InitializeComponent();
            //get main Window
            this.Owner = Application.Current.MainWindow;
            // Two-button OK/Cancel layout with the detail text under the main message. The link
            // line is removed from the layout.
            Button1.Visibility = Visibility.Visible;
            Button2.Visibility = Visibility.Visible;
            popup_text2.Visibility = Visibility.Visible;
            linkText.Visibility = Visibility.Collapsed;
            Button1.Content = VCComm.ReadResourceValue("PELVOVANResource", "OK");
            Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "Cancel");
            popup_text.Text = msg;
            popup_text2.Text = msgDetail;
        }

        public PELVOVANBox(string msg, int but)
        {
            InitializeComponent();
            //get main Window
            this.Owner = Application.Current.MainWindow;
            // Layout codes: 1 is a single OK, 2 is Yes/No, 3 is OK/Cancel, 4 is centered text with
            // no buttons, and 5 is a single OK at width 410. Any other value leaves the controls
            // as the markup defines them and sets no text.
            switch (but)
            {
                case 1:
                    {
                        this.Button2.Visibility = Visibility.Visible;
                        // Hidden, unlike Collapsed, keeps Button1's space in the layout, so the
                        // lone OK button stays where Button2 sits in the two-button layouts.
                        this.Button1.Visibility = Visibility.Hidden;
                        this.popup_text2.Visibility = Visibility.Collapsed;
                        this.linkText.Visibility = Visibility.Collapsed;
                        this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "OK");
                        this.popup_text.Text = msg;
                        break;
                    }
                case 2:
                    {
                        this.Button1.Visibility = Visibility.Visible;
                        this.Button2.Visibility = Visibility.Visible;
                        this.popup_text2.Visibility = Visibility.Collapsed;
                        this.linkText.Visibility = Visibility.Collapsed;
                        this.Button1.Content = VCComm.ReadResourceValue("PELVOVANResource", "Yes");
                        this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "No");
                        this.popup_text.Text = msg;
                        break;
                    }
                case 3:
                    {
                        this.Button1.Visibility = Visibility.Visible;
                        this.Button2.Visibility = Visibility.Visible;
                        this.popup_text2.Visibility = Visibility.Collapsed;
                        this.linkText.Visibility = Visibility.Collapsed;
                        this.Button1.Content = VCComm.ReadResourceValue("PELVOVANResource", "OK");
                        this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "Cancel");
                        this.popup_text.Text = msg;
                        break;
                    }
                case 4:
                    {
                        this.Button1.Visibility = Visibility.Collapsed;
                        this.Button2.Visibility = Visibility.Collapsed;
                        this.popup_text.Visibility = Visibility.Collapsed;
                        this.popup_text2.Visibility = Visibility.Visible;
                        this.popup_text2.HorizontalAlignment = HorizontalAlignment.Center;
                        this.popup_text2.Text = msg;
                        // With no buttons and hit testing off, the window ignores the mouse and
                        // cannot be dismissed through its own controls, so whoever showed it has
                        // to close it.
                        this.IsHitTestVisible = false;
                        break;
                    }
                case 5:
                    {
                        this.Width = 410;
                        this.Button2.Visibility = Visibility.Visible;
                        this.Button1.Visibility = Visibility.Hidden;
                        this.popup_text2.Visibility = Visibility.Collapsed;
                        this.linkText.Visibility = Visibility.Collapsed;
                        this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "OK");
                        this.popup_text.Text = msg;
                        break;
                    }
            }
        }

        public PELVOVANBox(string msg, string txtLink, string command, string arg)
        {
            InitializeComponent();
            //get main Window
            this.Owner = Application.Current.MainWindow;
            this.Button1.Visibility = Visibility.Visible;
            this.Button2.Visibility = Visibility.Visible;
            this.linkText.Visibility = Visibility.Visible;
            this.Button1.Content = VCComm.ReadResourceValue("PELVOVANResource", "Retry");
            this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "Next");
            this.popup_text.Text = msg;
            this.linkText.Text = txtLink;
            // The command and argument are only stored here. The visible link text comes from
            // txtLink.
            this.linkCommand = command;
            this.linkArg = arg;
        }

        public PELVOVANBox(string msg, string txtLink, string command)
        {
            InitializeComponent();
            //get main Window
            this.Owner = Application.Current.MainWindow;
            this.Button1.Visibility = Visibility.Collapsed;
            this.Button2.Visibility = Visibility.Visible;
            this.popup_text2.Visibility = Visibility.Collapsed;
            this.linkText.Visibility = Visibility.Visible;
            this.Button1.Content = VCComm.ReadResourceValue("PELVOVANResource", "Yes");
            this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "OK");
            this.popup_text.Text = msg;
            this.linkText.Text = txtLink;
            this.linkCommand = command;
            // This overload has no argument parameter, so the argument is fixed to
            // "HelpAndSupport". Button1 gets a caption but stays collapsed.
            this.linkArg = "HelpAndSupport";
        }

        public PELVOVANBox(string msg, int but, bool tag)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // Only codes 1 and 2 are handled here. They match the two-argument overload, except
            // that Yes/No also sets the height to 300.
            switch (but)
            {
                case 1:
                    {
                        this.Button2.Visibility = Visibility.Visible;
                        this.Button1.Visibility = Visibility.Hidden;
                        this.popup_text2.Visibility = Visibility.Collapsed;
                        this.linkText.Visibility = Visibility.Collapsed;
                        this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "OK");
                        this.popup_text.Text = msg;
                        break;
                    }
                case 2:
                    {
                        this.Height = 300;
                        this.Button1.Visibility = Visibility.Visible;
                        this.Button2.Visibility = Visibility.Visible;
                        this.popup_text2.Visibility = Visibility.Collapsed;
                        this.linkText.Visibility = Visibility.Collapsed;
                        this.Button1.Content = VCComm.ReadResourceValue("PELVOVANResource", "Yes");
                        this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "No");
                        this.popup_text.Text = msg;
                        break;
                    }

            }
        }


        public PELVOVANBox(string msg, string command, bool tag)
        {
            InitializeComponent();
            //get main Window
            this.Owner = Application.Current.MainWindow;
            this.Button1.Visibility = Visibility.Collapsed;
            this.Button2.Visibility = Visibility.Visible;
            this.popup_text2.Visibility = Visibility.Collapsed;
            this.linkText.Visibility = Visibility.Visible;
            this.Button2.Content = VCComm.ReadResourceValue("PELVOVANResource", "OK");
            this.linkText.Text = VCComm.ReadResourceValue("PELVOVANResource", "MoreInfo");
            this.linkArg = "HelpAndSupport";
            this.popup_text.Text = msg;
            this.linkCommand = command;
        }

        public void move_window(object sender, RoutedEventArgs e)
        {
            // Mouse capture is released first so the system can take over the press that the
            // caption message then reports.
            ReleaseCapture();
            SendMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0); 
        }

        public int GetResult()
        {
            return this.dialogresult;
        }

        private void MyHandler(object sender, RoutedEventArgs e)
        {
        }
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            this.dialogresult = 1;
            this.Close();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            this.dialogresult = 0;
            this.Close();
        }

        public void logingroupchat()
        {
            IntPtr insertAfter = new IntPtr(0);
            // ORed together these give 0x0003, so SetWindowPos ignores the zero position and size
            // arguments and only the placement after the zero handle is requested.
            uint flag1 = 0x0001;     // SWP_NOSIZE
            uint flag2 = 0x0002; // SWP_NOMOVE
            AccFunctions.SetWindowPos(new WindowInteropHelper(this).Handle, insertAfter, 0, 0, 0, 0, flag1 | flag2);
        }
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            logingroupchat();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AccFunctions AccCode = new AccFunctions();
                // The current software-rendering option is passed in together with this window,
                // and the returned value is written back to the application property.
                Application.Current.Properties["renderSWOption"] = AccCode.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);

                // The interop handle is only non-zero once the native source exists. That is why
                // the hook and the rectangle are set up here and not in the constructors.
                _hwnd = new WindowInteropHelper(this).Handle;

                HwndSource.FromHwnd(_hwnd).AddHook(new HwndSourceHook(WndProc));
                // Records the starting rectangle. For example, left 100, top 50, right 500 and
                // bottom 350 later give a maximized size of 400 by 300 at (100, 50).
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
            catch { }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The window is topmost only while active: it stays above other windows while it has
            // focus and drops back when another window is activated.
            this.Topmost = true;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            //////tempfixes for multimonitors
            if (((Window)sender).Left >= 0.00)
            {
                // A move that leaves Left negative, such as onto a monitor to the left of the
                // primary one, keeps the previously recorded rectangle.
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }

        // maximize without toggle button
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // Answering WM_GETMINMAXINFO with the recorded rectangle makes maximizing leave
                // the window at its current place and size.
                if (msg == 0x0024/*WM_GETMINMAXINFO*/)
                {
                    // lParam points to a MINMAXINFO owned by the system. The struct is copied out,
                    // edited and written back below; without the write-back the edits would be
                    // lost.
                    MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));

                    //Size
                    mmi.ptMaxSize.x = (_rect.right - _rect.left);
                    mmi.ptMaxSize.y = (_rect.bottom - _rect.top);

                    /*Position*/
                    mmi.ptMaxPosition.x = _rect.left;
                    mmi.ptMaxPosition.y = _rect.top;

                    Marshal.StructureToPtr(mmi, lParam, true);

                    // The 0x01000000 bit is cleared from the window style only when the style read
                    // returns non-zero. Marking the message handled with a zero return ends its
                    // processing here.
                    int style = MaxWindowStyleType.GetWindowLong(_hwnd, (int)MaxWindowStyleType.GetWindowLongConst.GWL_STYLE);
                    if (style != 0)
                        MaxWindowStyleType.SetWindowLong(_hwnd, (int)MaxWindowStyleType.GetWindowLongConst.GWL_STYLE, style & ~0x01000000);
                    handled = true;
                }
            }
            catch (Exception ex) { }

            return IntPtr.Zero;
        }
    }
}
