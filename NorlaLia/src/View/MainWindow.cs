/*
 * Code-behind for the shell window, built by MEF: the importing constructor wires window and
 * system events, the ViewModel import sets the data context, and WindowLoaded starts navigation,
 * cross-module subscriptions and the first internet check. Network change events, and
 * RefreshInternetIconXME messages, drive the internet icon through RefreshInternetIcon, which
 * starts at most one detect thread at a time. That thread probes DNS and then HTTP via IsConnected
 * and posts icon updates back to the UI dispatcher. The probe and the UI share
 * _isInternetConnected, _isInternetChecking, the DNS result fields and two AutoResetEvents, and
 * CloseButtonClick signals _closeEvent so a blocked probe can stop.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using MiteVel.Controls;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;
using NorlaLia.Core.IoC;
using NorlaLia.Core.Layout;
using NorlaLia.ViewModel;
using System.Net.NetworkInformation;

namespace NorlaLia.View
{
    /// <summary>
    ///   Interaction logic for MainWindow.xaml
    /// </summary>
    [Export]
    public partial class MainWindow
    {
        #region Consts

        /// <summary>
        /// Winsock error codes that DnsAnalyzeCallBack treats as a finished lookup with no host;
        /// either one sets the proxy flag so the HTTP probe still runs.
        /// </summary>
        private const int WSANO_DATA = 11004;
        private const int WSAHOST_NOT_FOUND = 11001;
        #endregion

        /// <summary>
        /// Sets the process-wide AppUserModelID; the constructor calls it before
        /// InitializeComponent so the taskbar groups this process's windows under that ID.
        /// </summary>
        [DllImport("Shell32.dll")]
        static extern IntPtr SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID); 

        #region Readonly and Static Fields

        private readonly LayoutHelper _layoutHelper;

        #endregion

        #region Private Fields

        private string _searchString;
        private MainWindowViewModel _viewModel;

        /// <summary>
        /// Signaled by DnsAnalyzeCallBack once per lookup, success or failure;
        /// IsConnectedToInternetTest blocks on it together with _closeEvent.
        /// </summary>
        private readonly AutoResetEvent _internalDnsEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by CloseButtonClick; wakes a probe blocked in WaitAny with index 1, which ends the
        /// host loop. Being auto-reset, it stays signaled until one wait consumes it.
        /// </summary>
        private readonly AutoResetEvent _closeEvent = new AutoResetEvent(false);
        private Thread _internetStartThread;
        /// <summary>
        /// Holds the one live detect thread; RefreshInternetIcon checks IsAlive here so checks
        /// never overlap.
        /// </summary>
        private Thread _internetStartDetectThread;

        private bool _isInternetConnected;
        /// <summary>
        /// True while IsConnected runs, so QueryInternetConnectedXME answers true during a check.
        /// </summary>
        private bool _isInternetChecking;
        /// <summary>
        /// Set when a lookup ends with one of the two Winsock codes; lets that host's HTTP probe
        /// run anyway and is cleared right after.
        /// </summary>
        private bool _sonyProxy;
        private IPHostEntry _dnsHostEntry;

        #endregion

        #region Imports

        [Import(typeof (INavigationManager))]
        private INavigationManager _navigationManager;

        /// <summary>
        /// May stay null if the import is not satisfied, so every method that uses it first fetches
        /// the service from AppCore.
        /// </summary>
        [Import]
        private ILocalizationService _localService;

        #endregion

        #region Properties

        [Import]
        public MainWindowViewModel ViewModel
        {
            #region Mutator

            // MEF sets property imports after the importing constructor has run
            // InitializeComponent, so HelpMenuHeader already exists when Initialize receives it.
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
                _viewModel.Initialize(HelpMenuHeader);
            }

            #endregion
        }

        #endregion

        #region Constructors

        [ImportingConstructor]
        public MainWindow(LayoutHelper layoutHelper)
        {
            SetCurrentProcessExplicitAppUserModelID("Sony.MiteVel");


            InitializeComponent();
            AppCore.UIDispatcher = Dispatcher;
            _layoutHelper = layoutHelper;
            Loaded += WindowLoaded;
            ContentRendered += WindowContentRendered;
            KeyDown += MainWindowKeyDown;
            _layoutHelper.SetMainWindow(this);
            SystemEvents.DisplaySettingsChanged += DisplaySettingsChanged;
            // Any CommandLineParametersXME published elsewhere brings this window forward, handled
            // on the UI thread.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ActivateWindow, DispatchThread.UI);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the COM object registered under the ProgID and calls its check member with one
        /// argument marked by-ref, returning the value written back. If the ProgID is not
        /// registered, type is null and the result is false; if the call leaves args[0] as the int
        /// 2, the bool cast throws and the catch also yields false.
        /// </summary>
        private bool IsSonyMachine()
        {
            bool isSonyMachine = false;
            object vcCOM = null;
            try
            {
                Type type = Type.GetTypeFromProgID("VCService.VCServiceObject");
                if (type != null)
                {
                    vcCOM = Activator.CreateInstance(type);
                    if (vcCOM != null)
                    {
                        bool para = false;
                        var args = new object[1] { 2 };
                        var pams = new ParameterModifier[1];
                        // Marks the single argument as by-ref so the COM call can write its answer
                        // back into args[0].
                        pams[0] = new ParameterModifier(1);
                        pams[0][0] = true;
                        type.InvokeMember("SonyCheck", BindingFlags.InvokeMethod, null, vcCOM, args, pams, null, null);
                        para = (bool)args[0];
                        isSonyMachine = para;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path, so the COM instance is released even when the call or the
                // cast throws.
                if (vcCOM != null)
                    Marshal.FinalReleaseComObject(vcCOM);
            }
            return isSonyMachine;
        }

        /// <summary>
        ///   Add an event handler for detecting network status change
        /// </summary>
        private void AddNetworkChangeEvent()
        {
            // Each call adds another subscription to both static events; it runs from WindowLoaded
            // and on every non-StartAutoFix RefreshInternetIconXME, so ChangeIcon can fire more
            // than once per network event.
            try
            {
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged +=
                    ChangeIcon;
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged +=
                    ChangeIcon;
            }
            catch
            {
            }
        }

        /// <summary>
        ///   Remove the event handler for detecting network status change
        /// </summary>
        private void CancelNetworkChangeEvent()
        {
            // Each -= removes only one subscription per event, so after two adds one handler
            // remains.
            try
            {
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -=
                    ChangeIcon;
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -=
                    ChangeIcon;
            }
            catch
            {
            }
        }

        /// <summary>
        ///   Refresh the internet icon in the nd working parth (all not start fix and recovery)
        /// </summary>
        private void RefreshInternetIconInNDWorking(RefreshInternetIconXME config)
        {
            // A null EventTarget compares unequal, so it takes the update path; only an exact
            // "StartAutoFix" unsubscribes and returns.
            if (string.Compare(config.EventTarget, "StartAutoFix") == 0)
            {
                CancelNetworkChangeEvent();
                return;
            }
            
            // Takes the status reported by the message instead of probing.
            _isInternetConnected = config.IsInternetConnected;

            #region Set the Internet icon

            // Add the network changed event
            AddNetworkChangeEvent();

            #region Integrate the label  [01.1_Label_4]

            // The lambda reads _isInternetConnected when it runs on the UI thread, not when
            // queued, so a detect thread finishing in between decides the icon.
            this.Dispatcher.BeginInvoke((Action)(() => JudgeInternetChange(this._isInternetConnected)), DispatcherPriority.Background);

            #endregion

            #endregion
        }

        /// <summary>
        /// Answers the "InternetConnected" query with a boxed bool that is true while a check runs,
        /// even if the last result was false.
        /// </summary>
        private object QueryInternetConnectedXME(QueryInternetIsConnectedXME config)
        {
            // response to those passive calls for query current internet status
            return _isInternetConnected || _isInternetChecking;
        }

        /// <summary>
        ///   Determines whether connected to the internet.
        /// </summary>
        /// <returns> <c>true</c> if connected to internet; otherwise, <c>false</c> . </returns>
        private bool IsConnected()
        {
            bool isConnected = false;

            isConnected = IsConnectedToInternetTest();
            if (!isConnected)
            {
                // One retry after one second; a full failure can take two host loops, each up to
                // two DNS waits plus 10-second HTTP timeouts.
                Thread.Sleep(1000);
                isConnected = IsConnectedToInternetTest();
            }

            return isConnected;
        }

        /// <summary>
        ///   Determines whether connected to internet.
        /// </summary>
        /// <returns> <c>true</c> if connected to internet; otherwise, <c>false</c> . </returns>
        private bool IsConnectedToInternetTest()
        {
            bool isConnected = false;
            // Hosts are tried in order; the first HTTP success, or a 407 reply, ends the loop as
            // connected.
            var hosts = new[]
                            {
                                "www.reachability-one.example",
                                "www.reachability-two.example",
                            };

            HttpWebRequest webRequest = null;
            HttpWebResponse response = null;

            foreach (var www in hosts)
            {
                bool dnsQueryResult = false;
                try
                {
                    // The lookup completes on another thread; WaitAny blocks until
                    // DnsAnalyzeCallBack signals or the window is closing.
                    Dns.BeginGetHostEntry(www, DnsAnalyzeCallBack, null);
                    int waitIndex = WaitHandle.WaitAny(new WaitHandle[]
                                                           {
                                                               _internalDnsEvent, _closeEvent
                                                           });
                    // Proceeds on a resolved entry or a no-host answer; a close signal (index 1)
                    // or a null entry stops all further hosts, leaving isConnected false.
                    if (_sonyProxy || (waitIndex == 0 && _dnsHostEntry != null))
                        dnsQueryResult = true;
                    else
                    {
                        dnsQueryResult = false;
                        break;
                    }
                    _sonyProxy = false;
                }
                catch
                {
                }

                if (dnsQueryResult)
                {
                    try
                    {
                        webRequest = (HttpWebRequest)WebRequest.Create("http://" + www);
                        webRequest.Credentials = CredentialCache.DefaultCredentials;

                        webRequest.Timeout = 10000;

                        // Any response without an exception counts as connected. For example, if
                        // the first host times out after 10 seconds, the loop tries the second
                        // host; a 200 there returns true.
                        response = (HttpWebResponse)webRequest.GetResponse();
                        isConnected = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Error responses are closed so their connection is released before the
                        // next host.
                        var webException = ex as WebException;
                        if (webException != null && webException.Response != null)
                            webException.Response.Close();
                        // A 407 reply means a proxy answered, so the network is treated as
                        // reachable.
                        if (ex.Message.Contains("407"))
                        {
                            isConnected = true;
                            break;
                        }
                    }
                    finally
                    {
                        if (response != null)
                            response.Close();
                    }
                }
            }

            return isConnected;
        }

        /// <summary>
        ///   Handler for DNS query
        /// </summary>
        /// <param name="ar"> </param>
        private void DnsAnalyzeCallBack(IAsyncResult ar)
        {
            try
            {
                // Runs on a thread-pool thread and stores the entry in a field read by the waiting
                // probe.
                _dnsHostEntry = Dns.EndGetHostEntry(ar);
            }
            catch (SocketException se)
            {
                if ((WSAHOST_NOT_FOUND == se.ErrorCode) || (WSANO_DATA == se.ErrorCode))
                {
                    _sonyProxy = true;
                }
            }
            finally
            {
                // Set in finally so the waiting probe wakes on every outcome.
                if (_internalDnsEvent != null)
                    _internalDnsEvent.Set();
            }
        }

        /// <summary>
        /// Set UI According to the internet connection status
        /// </summary>
        /// <param name="internetConnected">The flag of internet connection</param>
        private void JudgeInternetChange(bool internetConnected)
        {
            // Must run on the UI thread because it uses FindResource and the button; callers reach
            // it through Dispatcher.BeginInvoke.
            if (true == internetConnected)
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonStyle_Connected");

                if (_localService == null)
                {
                    _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                }

                this.InternetIconButton.ToolTip = _localService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4a");
            }
            else
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonStyle_NotConnected");

                if (_localService == null)
                {
                    _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                }

                this.InternetIconButton.ToolTip = _localService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4c");
            }
        }

        /// <summary>
        /// The event handler for detecting network status change
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The parameter of the event</param>
        private void ChangeIcon(object sender, EventArgs e)
        {
            // Raised by NetworkChange on a thread-pool thread; it only starts a detect thread and
            // touches no UI.
            RefreshInternetIcon();
        }

        /// <summary>
        ///   Refresh the internet icon
        /// </summary>
        private void RefreshInternetIcon()
        {
            #region Start a new thread to refresh the internet icon

            // check if the thread already started
            try
            {
                // A trigger arriving while a check runs is dropped, not queued.
                if (_internetStartDetectThread != null && _internetStartDetectThread.IsAlive == true)
                    return;
            }
            catch
            {
            }

            _internetStartDetectThread = new Thread(ChangeInternetIconFunc);
            _internetStartDetectThread.Name = "InternetStatusDetectingThread";
            // A background thread does not keep the process alive after the window closes.
            _internetStartDetectThread.IsBackground = true;
            _internetStartDetectThread.SetApartmentState(ApartmentState.STA);
            _internetStartDetectThread.Start();

            #endregion
        }

        /// <summary>
        ///   Change the internet icon
        /// </summary>
        private void ChangeInternetIconFunc()
        {
            #region Display the checking status (gif)

            // Shows the checking style chosen from the previous result before the slow probe
            // starts.
            this.Dispatcher.BeginInvoke((Action)(() => CheckingInternetstatus(this._isInternetConnected)), DispatcherPriority.Background);

            #endregion

            #region Judge the current internet status

            // The flag brackets the probe, so queries during it answer true; for example, a prior
            // false and a new true show Checking_Off, then Connected.
            this._isInternetChecking = true;
            this._isInternetConnected = IsConnected();
            this._isInternetChecking = false;

            #endregion

            #region Display the internet status corresponding with the current status

            this.Dispatcher.BeginInvoke((Action)(() => JudgeInternetChange(this._isInternetConnected)), DispatcherPriority.Background);

            #endregion
        }
       
        /// <summary>
        /// Circulation display internet check status
        /// </summary>
        /// <param name="isInternetConnected" >The flag of internet connection</param>
        private void CheckingInternetstatus(bool isInternetConnected)
        {

            // The style reflects the last known state, while the tooltip uses one checking text in
            // both cases.
            if (isInternetConnected == true)
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonStyle_Checking_On");
            }
            else
            {
                InternetIconButton.Style = (Style)FindResource("InternetButtonStyle_Checking_Off");
            }

            if (_localService == null)
            {
                _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }

            this.InternetIconButton.ToolTip = _localService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4d");
         }



        private void MainWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                _viewModel.OpenHelp();
            }
        }

        private void ActivateWindow(CommandLineParametersXME xme)
        {
            // Restores a minimized window before Activate so it is visible when focused.
            WindowState = WindowState.Normal;
            Activate();
        }
        
        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            // While "IsVideoTestActive" is true, repositioning is skipped; the cast throws if that
            // key holds a non-bool.
            if (AppCore.PropertyBag != null && AppCore.PropertyBag.ContainsKey("IsVideoTestActive") &&
                (bool)AppCore.PropertyBag["IsVideoTestActive"] )
            {
                return;
            }

            // Hides, recomputes the location through the layout helper, then shows again.
            Hide();
            _layoutHelper.SetMainWindowLocation();
            Show();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Closing this window ends the application.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            _layoutHelper.SetMainWindow(this);
            _navigationManager.Initialize();
            // Needs _viewModel, which MEF has set before Loaded fires.
            _navigationManager.OnNavigated += _viewModel.UpdateNavigationItemList;

            var resourceService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            // The placeholder text that the search box focus handlers compare against.
            _searchString = (string)resourceService.GetLocalizedResource("", "02.00_Textbox_C");
            LocationChanged += MainWindow_LocationChanged;

            //try to refresh internet icon at explorer work mode
            CrossModuleCommunication<RefreshInternetIconXME>.Subscribe(RefreshInternetIconInNDWorking, DispatchThread.InMasterThread);

            // Other modules get the current status through QueryInternetConnectedXME without
            // waiting for a probe.
            CrossModuleCommunication<QueryInternetIsConnectedXME>.SubscribeForQuery("InternetConnected", QueryInternetConnectedXME);

            #region Set the Label and the Initial Icon and Start a new thread to change the internet icon

            // Shows connected at first; the detect thread corrects it after its probe.
            InternetIconButton.Style = (Style)FindResource("InternetButtonStyle_Connected");
            _isInternetChecking = true;

            if (_localService == null)
            {
                _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }

            this.InternetIconButton.ToolTip = _localService.GetLocalizedResource<string>("NorlaLia", "01.1_Tooltip_4a");

            // This thread only calls RefreshInternetIcon, which starts the detect thread and
            // returns.
            _internetStartThread = new Thread(RefreshInternetIcon)
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
                Name = "InternetStatus Initializer",
                ApartmentState = ApartmentState.STA
            };
            _internetStartThread.Start();
            // Start returns at once, so this flag was true only briefly; ChangeInternetIconFunc
            // sets it again around the real probe.
            _isInternetChecking = false;

            AddNetworkChangeEvent();

            #endregion
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            _layoutHelper.SetMainWindowLocation();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND exists only from OnSourceInitialized onward, so the hook is added here.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);

            source.AddHook(WindowProc);
        }

        protected virtual IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x001A://WM_SETTINGCHANGE 
                    // Only these two wParam values reposition the window and publish
                    // RotateScreenXME to other modules.
                    if (wParam.ToInt32() == 0x0018 || wParam.ToInt32() == 0x002F)
                    {
                        _layoutHelper.SetMainWindowLocation();
                        var xme = new RotateScreenXME
                        {
                            EventTarget = "RotateScreen"
                        };
                        CrossModuleCommunication<RotateScreenXME>.Publish(xme);
                    }
                    break;
                default:
                    break;
            }
            // handled stays false and zero is returned, so WPF still processes every message.
            return IntPtr.Zero;
        }

        private void WindowContentRendered(object sender, EventArgs e)
        {
            var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            logger.Log(String.Format("MainWindow Presented at [{0}]", DateTime.Now.ToString("o")), Category.Info, Priority.None);

            // Starting the process on a background thread keeps Process.Start from delaying the
            // UI.
            var launchVpsysThread = new Thread(LaunchVCSystemTray) { Priority = ThreadPriority.BelowNormal, IsBackground = true };
            launchVpsysThread.Start();
        }

        /// <summary>
        /// Start VCSystemTray process with '-selfupdate' parameter, so Self Update check be raised by backgound process
        /// </summary>
        private void LaunchVCSystemTray()
        {
            try
            {
                // Failures such as a missing executable are caught and logged, since an unhandled
                // exception on this thread would end the process.
                System.Diagnostics.Process.Start("vcsystemtray.exe", "-vssuobjectcreate -selfupdate -updatecontact");
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to start VCSystemTray with Self Update check: " + e.Message, Category.Error, Priority.High);
            }
        }

        private void MinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Signaled first so a probe blocked on DNS wakes and stops before the thread is
            // aborted.
            _closeEvent.Set();

            #region Cancel the task

            if (this._internetStartDetectThread != null && this._internetStartDetectThread.IsAlive == true)
            {
                _internetStartDetectThread.Abort();
                _internetStartDetectThread = null;
            }

            // Remove the event handler for detecting network status change
            CancelNetworkChangeEvent();
            #endregion
            
            // Close still goes through OnClosing, which may cancel it.
            Close();
        }

        private void ParentButtonClick(object sender, RoutedEventArgs e)
        {
            // Needs NavItemList to hold at least one item whose Parent has a ParentPlugin;
            // ParentButtonClick2 uses the first item's own ParentPlugin instead.
            _navigationManager.NavigateTo(_viewModel.NavItemList[0].Parent.ParentPlugin.Value, null);
        }

        private void ParentButtonClick2(object sender, RoutedEventArgs e)
        {
            _navigationManager.NavigateTo(_viewModel.NavItemList[0].ParentPlugin.Value, null);
        }

        private void NavigateBack(object sender, ExecutedRoutedEventArgs e)
        {
            _navigationManager.NavigateBack();
        }

        private void CanNavigateBack(object sender, CanExecuteRoutedEventArgs e)
        {
            // Queried by the WPF command system to enable the back command bound in XAML.
            e.CanExecute = _navigationManager.CanNavigateBack();
        }

        private void NavigateForward(object sender, ExecutedRoutedEventArgs e)
        {
            _navigationManager.NavigateForward();
        }

        private void CanNavigateForward(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _navigationManager.CanNavigateForward();
        }

        private void SearchTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Both GotFocus and GotKeyboardFocus call this handler; after the first call the text
            // no longer matches, so the second does nothing.
            if (SearchTextBox.Text == _searchString)
            {
                SearchTextBox.Text = "";
                SearchTextBox.FontStyle = FontStyles.Normal;
                SearchTextBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void SearchTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets the placeholder back in italic grey; text equal to the placeholder
            // is cleared on the next focus.
            if (SearchTextBox.Text.Length == 0)
            {
                SearchTextBox.Text = _searchString;
                SearchTextBox.FontStyle = FontStyles.Italic;
                SearchTextBox.Foreground = new SolidColorBrush(Colors.LightSlateGray);
            }
        }

        private void SettingsButton_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            _viewModel.OpenConfig();
        }

        private void MinimizeButton_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // MinimizeButtonClick ignores its arguments, so passing null is enough.
            MinimizeButtonClick(sender, null);
        }

        private void btnCancelProgress_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            _viewModel.CancelProgressTask();
        }

        private void _btnClosePane_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            _viewModel.CollapseContentPane();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // While an external program launched from the app runs, closing is cancelled and a
            // localized message is shown instead.
            if (ExternalStatus.IsExternalEXELaunched())
            {
                e.Cancel = true;
                ILocalizationService resourceService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                var message = (string)resourceService.GetLocalizedResource("", "02.03_Message_1");
                var header = (string)resourceService.GetLocalizedResource("", "02.00_Logo_A");

                MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Signals the inter-process event before the base close proceeds, only when the
                // close is not cancelled here.
                if (App._interProcessGlobalEvent != null) App._interProcessGlobalEvent.Set();
                base.OnClosing(e);
            }
        }

        #endregion
    }
}
