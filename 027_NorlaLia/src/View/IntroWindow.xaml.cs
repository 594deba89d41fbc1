/*
 * Shows a first-run welcome window sized to the primary screen and taskbar, with an icon that
 * reports whether the internet can be reached. The constructor starts a thread that in turn starts
 * a detection thread; that thread checks DNS and then HTTP, and posts style and tooltip updates
 * back through the Dispatcher. Network change events restart detection, and desktop or icon
 * preference changes redo the layout. ChangeLayout combines the work area, the taskbar position
 * from SHAppBarMessage and the DPI scale from GetDeviceCaps to choose a landscape, snapped or
 * portrait layout. The OK button writes a flag file that CanShowIntroWinodw checks, and closing
 * the window any other way shuts down the application.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for IntroWindow.xaml
    /// </summary>
    public partial class IntroWindow
    {
        /// <summary>
        /// Both this and FIRST_FLAG_FILE_NAME begin with a backslash, so plain concatenation after
        /// the LocalApplicationData folder gives a full file path.
        /// </summary>
        private const string PELVOVAN_CARE_PATH = @"\Sony Corporation\PELVOVAN Care";
        private const string FIRST_FLAG_FILE_NAME = @"\FirstFlag.txt";
        /// <summary>
        /// Winsock error codes compared in DnsAnalyzeCallBack; a lookup that fails with either one
        /// still counts as reachable DNS in IsConnectedToInternetTest.
        /// </summary>
        private const int WSANO_DATA = 11004;
        private const int WSAHOST_NOT_FOUND = 11001;

        /// <summary>
        /// GDI indexes for logical pixels per inch; GetDeviceCaps divides the results by 96 to get
        /// a scale factor.
        /// </summary>
        private const int LOGPIXELSX = 88; // res 逻辑横向dpi
        private const int LOGPIXELSY = 90; // res 逻辑竖向dpi

        /// <summary>
        /// Passed by ref to SHAppBarMessage, which reads cbSize and uEdge and fills uEdge and rc,
        /// so the field order and types must match the native layout.
        /// </summary>
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public Int32 lParam;//message specific additional information
        };
        /// <summary>
        /// 和WindowPos对应,可能是不正确的
        /// </summary>
        public struct RECT
        {
            /// <summary>
            /// Filled by GetTaskBarPos in device pixels; ChangeLayout divides its width and height
            /// by the DPI scale before mixing them with WPF work-area units.
            /// </summary>
            public int _Left;
            public int _Top;
            public int _Right;
            public int _Bottom;
        };
        /// <summary>
        /// Only GetTaskBarPos and GetAutoHideBar are sent in this window.
        /// </summary>
        public enum AppBarMessages
        {
            New = 0x00000000,

            /// <summary>
            /// Notifies the system to remove the specified appbar from the system's list of registered appbars.
            /// </summary>
            Remove = 0x00000001,
            QueryPos = 0x00000002,
            SetPos = 0x00000003,
            GetState = 0x00000004,
            GetTaskBarPos = 0x00000005,
            Activate = 0x00000006,
            GetAutoHideBar = 0x00000007,
            SetAutoHideBar = 0x00000008,
            WindowPosChanged = 0x00000009,
            SetState = 0x0000000a
        }
        /// <summary>
        /// Cast directly from APPBARDATA.uEdge, so the values must equal the shell's edge codes.
        /// </summary>
        public enum AppBarEdge
        {
            ABE_LEFT = 0,
            ABE_TOP = 1,
            ABE_RIGHT = 2,
            ABE_BOTTOM = 3
        }
        /// <summary>
        /// GetTaskbarPosInfo sets exactly one of these values and never combines them as flags.
        /// </summary>
        public enum AppBarStates
        {
            AutoHide = 0x00000001, // Enables autohide appbar
            AlwaysOnTop = 0x00000002, // Enables always-on-top appbar
        }
        /// <summary>
        /// DnsAnalyzeCallBack sets this after every lookup; because it resets automatically, each
        /// WaitAny in IsConnectedToInternetTest consumes exactly one signal.
        /// </summary>
        private AutoResetEvent _internalDnsEvent = new AutoResetEvent(false);
        /// <summary>
        /// Second handle in the WaitAny; if it wins, the index is 1, which ends the host loop as a
        /// DNS failure.
        /// </summary>
        private AutoResetEvent _closeEvent = new AutoResetEvent(false);
        private bool _altDown;
        private ILocalizationService _localizationService;
        /// <summary>
        /// SettingInfo
        /// </summary>
        private ISystemInfomation _si;
        /// <summary>
        /// Button_Click sets this before Close so that OnClosed leaves the application running.
        /// </summary>
        private bool _isButtonClicked;
        /// <summary>
        /// InternetStatus Detect Thred.
        /// </summary>
        private Thread _internetStartThread;
        /// <summary>
        /// InternetStatus Detect Thred
        /// </summary>
        private Thread _internetStartDetectThread;
        /// <summary>
        /// InternetStatus Flag.
        /// </summary>
        private bool _isInternetConnected;

        /// <summary>
        /// Set by the DNS callback for host-not-found or no-data errors and cleared after each host
        /// is checked.
        /// </summary>
        private bool _sonyProxy;
        /// <summary>
        /// Written only when a lookup succeeds, and read together with WaitAny index 0.
        /// </summary>
        private IPHostEntry _dnsHostEntry;

        /// <summary>
        /// Constructor of IntroWindow
        /// </summary>
        public IntroWindow()
        {
            InitializeComponent();
            // Shows the connected style until the first detection result is posted.
            InternetIconButton.Style = (Style)FindResource("InternetButtonStyle_Connected");
            if (_localizationService == null)
            {
                _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            InternetIconButton.ToolTip = _localizationService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4a");
            // The thread only runs RefreshInternetIcon, which starts the detection thread, so the
            // constructor returns without waiting on the network.
            _internetStartThread = new Thread(RefreshInternetIcon) { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "InternetStatus Initializer", ApartmentState = ApartmentState.STA };
            _internetStartThread.Start();

            // These subscriptions are removed in OnClosed through CancelNetworkChangeEvent.
            AddNetworkChangeEvent();
            // Only the Desktop and Icon categories lead to ChangeLayout.
            SystemEvents.UserPreferenceChanged += DisplaySettingsChanged;
        }



        /// <summary>
        /// Resolves the localization and system-info services and runs the introduction-time system
        /// information collection; the object parameter is not used.
        /// </summary>
        private void InitSysInfoThread(object sender)
        {
            _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            _si = ApplicationService.GetInstanceOf<ISystemInfomation>();
            new SystemInfo.SystemInfoForIntroduce().GetSystemInformationForIntroduce();

        }

        #region Code for taskbar
        /// <summary>
        /// To Change Layout after Resolution Changed.
        /// </summary>
        /// <param name="taskbarRect"></param>
        /// <param name="eTaskbarEdge"></param>
        /// <param name="eTaskbarState"></param>
        public void GetTaskbarPosInfo(ref System.Drawing.Rectangle taskbarRect, ref AppBarEdge eTaskbarEdge, ref AppBarStates eTaskbarState)
        {
            // Defaults to AlwaysOnTop and switches to AutoHide only when the shell reports an
            // auto-hide bar.
            eTaskbarState = AppBarStates.AlwaysOnTop;

            APPBARDATA appBarData = new APPBARDATA();
            // The shell reads cbSize, so it is set to the marshaled size before the first call.
            appBarData.cbSize = Marshal.SizeOf(typeof(APPBARDATA));

            SHAppBarMessage((uint)AppBarMessages.GetTaskBarPos, ref appBarData);
            eTaskbarEdge = (AppBarEdge)(int)appBarData.uEdge;

            // Reuses the struct, so the query asks for an auto-hide bar on the edge that
            // GetTaskBarPos just wrote to uEdge; a non-zero handle means one exists.
            IntPtr hStatusBarHwnd = SHAppBarMessage((uint)AppBarMessages.GetAutoHideBar, ref appBarData);
            if (0 != hStatusBarHwnd.ToInt64())
            {
                eTaskbarState = (AppBarStates.AutoHide);
            }
            taskbarRect = System.Drawing.Rectangle.FromLTRB(appBarData.rc._Left, appBarData.rc._Top, appBarData.rc._Right, appBarData.rc._Bottom);
        }
        #endregion

        void DisplaySettingsChanged(object sender, UserPreferenceChangedEventArgs e)
        {

            if (e.Category == UserPreferenceCategory.Desktop || e.Category == UserPreferenceCategory.Icon)
            {
                ChangeLayout();
            }
        }

        /// <summary>
        /// Re-sizes or maximizes the window and then applies one of the three layouts, choosing by
        /// screen orientation and taskbar geometry.
        /// </summary>
        public void ChangeLayout()
        {
            // A primary screen wider than it is tall takes the landscape paths; a square or tall
            // screen is maximized with the portrait layout.
            if (System.Windows.SystemParameters.PrimaryScreenWidth > System.Windows.SystemParameters.PrimaryScreenHeight)
            {
                // A work area narrower than the screen means a taskbar on the left or right edge
                // is using part of the width.
                if (SystemParameters.WorkArea.Width < System.Windows.SystemParameters.PrimaryScreenWidth)// No Taskbar combine with edge

                {
                    double dpiX = 1;
                    double dpiY = 1;
                    GetDeviceCaps(ref dpiX, ref dpiY);
                    // Keeps the scale at 1 or more, so the divisions below never divide by zero
                    // and never enlarge the taskbar size.
                    if (dpiX < 1.0)
                        dpiX = 1.0;
                    if (dpiY < 1.0)
                        dpiY = 1.0;
                    System.Drawing.Rectangle taskbarRect = new System.Drawing.Rectangle();
                    AppBarEdge eTaskbarEdge = AppBarEdge.ABE_LEFT;
                    AppBarStates eTaskbarState = (AppBarStates)0;
                    GetTaskbarPosInfo(ref taskbarRect, ref eTaskbarEdge, ref eTaskbarState);
                    // Snapped layout if the bar auto-hides, sits on the top or bottom, or the work
                    // area plus the taskbar width still falls short of the screen width. Example:
                    // screen 1920, left taskbar 48 px at scale 1, work area 1872; 1872+48 is not
                    // less than 1920, so the window is maximized in landscape.
                    if (eTaskbarState == AppBarStates.AutoHide
                        || eTaskbarEdge == AppBarEdge.ABE_BOTTOM || eTaskbarEdge == AppBarEdge.ABE_TOP
                        || (SystemParameters.WorkArea.Width + taskbarRect.Width / dpiX < System.Windows.SystemParameters.PrimaryScreenWidth))
                    {

                        // Normal state is needed for the explicit Left, Top, Width and Height
                        // below to apply.
                        WindowState = WindowState.Normal;
                        if (eTaskbarState == AppBarStates.AlwaysOnTop)
                        {
                            // Each case widens or heightens the window by the taskbar size so it
                            // covers the taskbar's edge; for the left edge, Left moves back by the
                            // taskbar width and Width grows by the same amount.
                            switch (eTaskbarEdge)
                            {
                                case AppBarEdge.ABE_LEFT:
                                    Height = SystemParameters.WorkArea.Height;
                                    Top = SystemParameters.WorkArea.Top;
                                    Width = SystemParameters.WorkArea.Width + taskbarRect.Width / dpiX;
                                    Left = SystemParameters.WorkArea.Left - taskbarRect.Width / dpiX;
                                    break;
                                case AppBarEdge.ABE_TOP:
                                    // For a top taskbar, the top is taken from the taskbar
                                    // rectangle in WPF units instead of the work area.
                                    Top = taskbarRect.Top / dpiY;
                                    Width = SystemParameters.WorkArea.Width;
                                    Height = SystemParameters.WorkArea.Height + taskbarRect.Height / dpiY;
                                    Left = SystemParameters.WorkArea.Left;
                                    break;
                                case AppBarEdge.ABE_RIGHT:
                                    Top = SystemParameters.WorkArea.Top;
                                    Width = SystemParameters.WorkArea.Width + taskbarRect.Width / dpiX;
                                    Height = SystemParameters.WorkArea.Height;
                                    Left = SystemParameters.WorkArea.Left;
                                    break;
                                // Covers the bottom edge by adding the taskbar height below the
                                // work area.
                                default:
                                    Top = SystemParameters.WorkArea.Top;
                                    Width = SystemParameters.WorkArea.Width;
                                    Height = SystemParameters.WorkArea.Height + taskbarRect.Height / dpiY;
                                    Left = SystemParameters.WorkArea.Left;
                                    break;
                            }
                        }
                        else
                        {
                            // For an auto-hide taskbar the window simply fills the work area.
                            Height = SystemParameters.WorkArea.Height;
                            Top = SystemParameters.WorkArea.Top;
                            Width = SystemParameters.WorkArea.Width;
                            Left = SystemParameters.WorkArea.Left;

                        }

                        SetViewToSnap();
                    }
                    else
                    {
                        // Going through Minimized makes the Maximized assignment a real state
                        // change even when the window was already maximized.
                        WindowState = WindowState.Minimized;
                        WindowState = WindowState.Maximized;
                        SetViewToLands();
                    }
                }
                else
                {
                    WindowState = WindowState.Minimized;
                    WindowState = WindowState.Maximized;
                    SetViewToLands();
                }
            }
            else
            {
                WindowState = WindowState.Minimized;
                WindowState = WindowState.Maximized;
                SetViewToPortrait();
            }

        }

        /// <summary>
        /// 判断在本地应用数据文件夹中是否存在FirstFlag.txt文件,
        /// 存在则不显示欢迎页面，反之显示欢迎页面，点击OK按钮后，创建FirstFlag.txt文件。
        /// </summary>
        /// <returns>表示是否需要显示欢迎页面，而不是欢迎页面是否已显示完毕。</returns>
        public static bool CanShowIntroWinodw()
        {
            // Returns true only when the flag file is missing; File.Exists also returns false when
            // the path cannot be checked, so the intro is shown in that case.
            bool isCanShowIntroWindow = false;
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string firstFlafFilePath = localAppData + PELVOVAN_CARE_PATH + FIRST_FLAG_FILE_NAME;
            if (!File.Exists(firstFlafFilePath))
            {
                isCanShowIntroWindow = true;
            }
            return isCanShowIntroWindow;
        }


        #region Event
        /// <summary>
        /// Sets the click flag before Close so OnClosed does not shut down the application, then
        /// creates an empty flag file so later starts skip the intro.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _isButtonClicked = true;
            Close();

            string userAppData = "";
            string filePath = "";
            try
            {
                userAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                filePath = userAppData + PELVOVAN_CARE_PATH + FIRST_FLAG_FILE_NAME;
                if (!File.Exists(filePath))
                {
                    // CreateDirectory does nothing if the folder already exists, so this is needed
                    // only on the first write.
                    Directory.CreateDirectory(userAppData + PELVOVAN_CARE_PATH);
                    // 如果文件不存在，创建FirstFlag.txt文件。
                    File.Create(filePath).Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the network handlers; a close that did not come from the OK button ends the
        /// whole application.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            CancelNetworkChangeEvent();
            if (!_isButtonClicked)
            {
                Application.Current.Shutdown();
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Lays out the window once it is loaded; after that only preference changes trigger
        /// ChangeLayout.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ChangeLayout();
        }
        #endregion

        #region Layout control
        /// <summary>
        /// Landscape layout: left-aligned wide background and fixed grid sizes with the larger
        /// fonts.
        /// </summary>
        private void SetViewToLands()
        {
            //Landscape
            Uri lUri = new Uri("/NorlaLia;component/Assets/IntroBackground.png", UriKind.RelativeOrAbsolute);
            BackgroundImage.Source = new BitmapImage(lUri);
            BackgroundImage.HorizontalAlignment = HorizontalAlignment.Left;


            RowTopToTitle.Height = new GridLength(92);//Canvas.top=266,height=264, each canvas size=52.5,so 38.5
            RowTitleToBody.Height = new GridLength(40);//Canvas.top=674,height=720,canvas height=84
            ColumnMiddle.Width = new GridLength(500);//left canvas=224,left canvas width=480,width=1008,
            ColumnRight.Width = new GridLength(82);
            WelcomeTitle.FontSize = 48;
            WelcomeDescription.FontSize = 26;
        }

        /// <summary>
        /// Chooses the background and the middle column width from the work area's aspect ratio;
        /// the row heights and title size are the same in both branches.
        /// </summary>
        private void SetViewToSnap()
        {
            if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
            {
                Uri lUri = new Uri("/NorlaLia;component/Assets/IntroBackground.png", UriKind.RelativeOrAbsolute);
                BackgroundImage.Source = new BitmapImage(lUri);
                BackgroundImage.HorizontalAlignment = HorizontalAlignment.Left;
                ColumnMiddle.Width = new GridLength(418);//left canvas=224,left canvas width=418

                WelcomeDescription.FontSize = 24;
            }
            else
            {
                Uri lUri = new Uri("/NorlaLia;component/Assets/IntroBackgroundPortrail.png", UriKind.RelativeOrAbsolute);
                BackgroundImage.Source = new BitmapImage(lUri);
                BackgroundImage.VerticalAlignment = VerticalAlignment.Center;
                // A narrow column shrinks the middle width by the DPI scale, capped at 1.5; for
                // example, scale 1.25 gives 418/1.25 = 334.4, scale 2 gives 418/1.5 ≈ 278.7, and
                // scale 1 keeps 418.
                if (SystemParameters.WorkArea.Width < SystemParameters.WorkArea.Height / 1.5)
                {
                    double dpiX = 1;
                    double dpiY = 1;
                    GetDeviceCaps(ref dpiX, ref dpiY);
                    if (dpiX > 1.5)
                        ColumnMiddle.Width = new GridLength(418 / 1.5);
                    else
                        ColumnMiddle.Width = new GridLength(418 / dpiX);
                }
                else
                {
                    ColumnMiddle.Width = new GridLength(418);//left canvas=224,left canvas width=418
                }
                WelcomeDescription.FontSize = 20;

            }
            RowTopToTitle.Height = new GridLength(92);//Canvas.top=266,height=264, each canvas size=52.5,so 38.5
            RowTitleToBody.Height = new GridLength(40);//Canvas.top=674,height=720,canvas height=84

            ColumnRight.Width = new GridLength(40);
            WelcomeTitle.FontSize = 40;
        }

        /// <summary>
        /// Reads the screen DC's logical DPI and returns it as a multiple of 96, e.g. 144 gives
        /// 1.5; both outputs start at 0.
        /// </summary>
        public static void GetDeviceCaps(ref double dpiX, ref double dpiY)
        {
            dpiX = 0;
            dpiY = 0;
            IntPtr hDc = GetDC(IntPtr.Zero);
            if (hDc != null)
            {
                int lLxDPI = GetDeviceCaps(hDc, LOGPIXELSX);
                int lLyDPI = GetDeviceCaps(hDc, LOGPIXELSY);
                // Releases the screen DC right after both reads.
                ReleaseDC(IntPtr.Zero, hDc);
                dpiX = lLxDPI / 96.0;
                dpiY = lLyDPI / 96.0;
            }
        }

        /// <summary>
        /// Portrait layout: tall background centered vertically, with a wider middle column than
        /// landscape.
        /// </summary>
        private void SetViewToPortrait()
        {
            //Portrait
            Uri pUri = new Uri("/NorlaLia;component/Assets/IntroBackgroundPortrail.png", UriKind.RelativeOrAbsolute);
            BackgroundImage.Source = new BitmapImage(pUri);
            BackgroundImage.VerticalAlignment = VerticalAlignment.Center;
            RowTopToTitle.Height = new GridLength(92);//Canvas.top=152,height=150, each canvas size=37.5 ,so 38.5
            RowTitleToBody.Height = new GridLength(40);//Canvas.top=306,height=580,absolute height=80
            ColumnMiddle.Width = new GridLength(590);
            ColumnRight.Width = new GridLength(92);
            WelcomeTitle.FontSize = 48;
            WelcomeDescription.FontSize = 26;
        }

        #region Copy from StartPage Use Network Thread For Internet Status.
        /// <summary>
        /// Refresh InternetStatus.
        /// </summary>
        private void ChangeIcon(object sender, EventArgs e)
        {
            RefreshInternetIcon();
        }
        /// <summary>
        /// Cancel Network Status
        /// </summary>
        private void CancelNetworkChangeEvent()
        {
            try
            {
                NetworkChange.NetworkAddressChanged -= ChangeIcon;
                NetworkChange.NetworkAvailabilityChanged -= ChangeIcon;
            }
            catch
            {
                // ignored
            }

        }

        /// <summary>
        /// Ada NetWork Status Change Event.
        /// </summary>
        private void AddNetworkChangeEvent()
        {
            try
            {
                NetworkChange.NetworkAvailabilityChanged += ChangeIcon;
                NetworkChange.NetworkAddressChanged += ChangeIcon;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Refresh InternetIcon.
        /// </summary>
        private void RefreshInternetIcon()
        {
            try
            {
                // Allows only one detection thread at a time; a request that arrives while one is
                // running is dropped, not queued.
                if (_internetStartDetectThread != null && _internetStartDetectThread.IsAlive) return;
            }
            catch
            {
            }
            _internetStartDetectThread = new Thread(ChangeInternetIconFunc);
            _internetStartDetectThread.Name = "InternetStatusDetectingThread";
            _internetStartDetectThread.IsBackground = true;
            // The apartment state must be set before Start.
            _internetStartDetectThread.SetApartmentState(ApartmentState.STA);
            _internetStartDetectThread.Start();
        }

        /// <summary>
        /// Change Internet Icon.
        /// </summary>
        /// <param name="isInternetConnected">WhetherConnectToOnline.</param>
        private void CheckingInternetstatus(bool isInternetConnected)
        {
            // Posted first by ChangeInternetIconFunc; it sets the style from the cached status and
            // uses the same tooltip key in both cases.
            if (isInternetConnected)
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonIntroStyle_Connected");
            }
            else
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonIntroStyle_NotConnected");
            }
            if (_localizationService == null)
            {
                _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            InternetIconButton.ToolTip = _localizationService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4d");
        }
        /// <summary>
        /// ChangeInternetIconFunc.Check InternetStatus.
        /// </summary>
        private void ChangeInternetIconFunc()
        {
            // Posts the cached status to the UI, blocks in IsConnected, stores the result, then
            // posts JudgeInternetChange; both posts go through the Dispatcher because the style
            // and tooltip must be set on the UI thread.
            Action initAction = delegate
            {
                CheckingInternetstatus(_isInternetConnected);
            };
            Dispatcher.BeginInvoke(initAction, DispatcherPriority.Background);
            _isInternetConnected = IsConnected();
            initAction = delegate
            {
                JudgeInternetChange(_isInternetConnected);
            };
            Dispatcher.BeginInvoke(initAction, DispatcherPriority.Background);

        }
        /// <summary>
        /// Judge Current InternetStatus.
        /// </summary>
        /// <param name="internetConnected"></param>
        private void JudgeInternetChange(bool internetConnected)
        {
            // Applies the result of a finished check: tooltip 4a when connected, 4c when not.
            if (internetConnected)
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonIntroStyle_Connected");
                if (_localizationService == null)
                {
                    _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
                }
                InternetIconButton.ToolTip = _localizationService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4a");
            }
            else
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonIntroStyle_NotConnected");
                if (_localizationService == null)
                {
                    _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
                }
                InternetIconButton.ToolTip = _localizationService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4c");
            }
        }

        /// <summary>
        /// Detect whether can get a valid Internet status.
        /// </summary>
        /// <returns></returns>
        private bool IsConnected()
        {
            // Retries once after one second, so a failed result costs two full passes over the
            // hosts.
            bool isConnected = false;
            //check internet connection.
            isConnected = IsConnectedToInternetTest();
            if (!isConnected)
            {
                Thread.Sleep(1000);
                isConnected = IsConnectedToInternetTest();
            }
            return isConnected;
        }


        /// <summary>
        /// Checks the hosts in order: a DNS lookup first, then an HTTP GET. Any response, or an
        /// error whose message contains 407, returns true. A DNS failure stops the whole loop and
        /// returns false, while an HTTP failure moves on to the next host.
        /// </summary>
        private bool IsConnectedToInternetTest()
        {
            bool isConnected = false;
            string[] checkHostWebsiteList = { "www.google.com", "www.yahoo.com", "www.bing.com" };
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            bool isDNSConnected;
            int index;
            foreach (string webSite in checkHostWebsiteList)
            {
                isDNSConnected = false;
                try
                {

                    // The callback signals _internalDnsEvent, which lets the WaitAny below return
                    // index 0.
                    Dns.BeginGetHostEntry(webSite, DnsAnalyzeCallBack, null);
                    index = WaitHandle.WaitAny(new WaitHandle[] { _internalDnsEvent, _closeEvent });
                    if (_sonyProxy || (index == 0 && _dnsHostEntry != null))
                    {
                        isDNSConnected = true;
                    }
                    else
                    {
                        isDNSConnected = false;
                        break;
                    }
                    // Clears the proxy flag so it cannot carry over to the next host.
                    _sonyProxy = false;
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch { }if (isDNSConnected)
                {
                    // Reached only after DNS succeeded; an exception thrown by BeginGetHostEntry
                    // leaves isDNSConnected false and skips to the next host.
                    try
                    {
                        webRequest = (HttpWebRequest)WebRequest.Create("http://" + webSite);
                        webRequest.Credentials = CredentialCache.DefaultCredentials;
                        // Ten seconds per host, so three hosts and the retry can block this thread
                        // for about a minute.
                        webRequest.Timeout = 10000;
                        // GetResponse throws WebException for error status codes, so only
                        // successful responses reach the next line.
                        webResponse = (HttpWebResponse)webRequest.GetResponse();
                        isConnected = true;
                        break;
                    }
                    catch (Exception webException)
                    {
                        // An error response still holds a connection, so it is closed before the
                        // message is checked.
                        var webError = webException as WebException;
                        if (webError != null && webError.Response != null)
                            webError.Response.Close();
                        //IE also didn't see "407 need password" as unaviable.
                        if (webException.Message.Contains("407"))
                        {
                            isConnected = true;
                            break;
                        }
                    }
                    finally
                    {
                        if (webResponse != null)
                        {
                            webResponse.Close();
                        }
                    }
                }
            }
            return isConnected;
        }

        /// <summary>
        /// Runs when the lookup finishes; it stores the entry on success, sets the proxy flag on
        /// host-not-found or no-data errors, and then signals the waiting loop.
        /// </summary>
        private void DnsAnalyzeCallBack(IAsyncResult ar)
        {
            try
            {
                _dnsHostEntry = Dns.EndGetHostEntry(ar);
            }
            catch (SocketException socketException)
            {
                if (WSAHOST_NOT_FOUND == socketException.ErrorCode || WSANO_DATA == socketException.ErrorCode)
                {
                    _sonyProxy = true;
                }
            }
            // The event is signaled even after a failed lookup so that WaitAny returns.
            if (_internalDnsEvent != null)
            {
                _internalDnsEvent.Set();
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// SHAppBarMessage function
        /// </summary>
        /// <param name="dwMessage"></param>
        /// <param name="pData"></param>
        /// <returns></returns>
        [DllImport("shell32.dll", EntryPoint = "SHAppBarMessage")]
        public static extern IntPtr SHAppBarMessage(UInt32 dwMessage, ref APPBARDATA pData);
        /// <summary>
        /// Gets DC.
        /// </summary>
        /// <param name="ptr"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetDC")]
        private static extern IntPtr GetDC(IntPtr ptr);
        /// <summary>
        /// Gets Least DC.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="hDc"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "ReleaseDC")]
        private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);
        /// <summary>
        /// Gets Device Caps.
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

    }
}
