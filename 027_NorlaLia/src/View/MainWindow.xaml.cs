/*
 * The main application window, created once by MEF and handed its view model, navigation manager
 * and layout helper, hosts navigation, search, help and close controls, and keeps the window
 * placed after display changes. It also tracks internet connectivity. After the first render,
 * CheckInternetStatus starts a background thread that runs RefreshInternetIcon,
 * ChangeInternetIconFunc, IsConnected and IsConnectedToInternetTest (a DNS lookup, then an HTTP
 * request), queues icon updates to the UI dispatcher, and publishes the state to the
 * emergency-launch process. The connectivity flags, the last published state, the DNS result and
 * two AutoResetEvents are shared between the UI thread, the detection thread and the DNS callback;
 * the close button sets _closeEvent to release a pending DNS wait.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using MiteVelToolkit;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.PubSub.ProcessBridge;
using MiteVelToolkit.Network;
using NorlaLia.Core.Layout;
using NorlaLia.ViewModel;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MainWindow : Window
    {
        #region Class Members

        /// <summary>
        /// Winsock error codes compared with SocketException.ErrorCode in DnsAnalyzeCallBack.
        /// Either one sets the name-failure flag, which lets IsConnectedToInternetTest go on to its
        /// HTTP request for that host.
        /// </summary>
        private const Int32 WSANO_DATA = 11004;
        private const Int32 WSAHOST_NOT_FOUND = 11001;

        /// <summary>
        /// Set once by the importing constructor and used to place the window on load, on every
        /// move, on display changes and on resolution changes.
        /// </summary>
        private readonly LayoutHelper _layoutHelper = null;
        /// <summary>
        /// Localized placeholder for the search box, loaded in WindowLoaded. The focus handlers
        /// compare the box text with it to decide whether the placeholder is showing.
        /// </summary>
        private string _searchString;
        private MainWindowViewModel _viewModel;

        // Optimizing Timing to Run IsConnected
        private Thread _internetStartThread;
        /// <summary>
        /// The thread running ChangeInternetIconFunc. RefreshInternetIcon checks IsAlive so that
        /// only one detection runs at a time, and CloseButtonClick aborts it.
        /// </summary>
        private Thread _internetStartDetectThread;
        /// <summary>
        /// Last connectivity result. The detection thread and the RefreshInternetIconXME handler
        /// write it, and the query handler and icon updates read it.
        /// </summary>
        private bool _isInternetConnected;
        /// <summary>
        /// True until the first detection finishes. That first result is published only after
        /// plugin loading completes; later results are published only when they change.
        /// </summary>
        private bool _isFirstRun = true;
        /// <summary>
        /// Last published connectivity state, compared with each new result so that
        /// SendInternetState runs only on a change.
        /// </summary>
        private InternetConnectionState _internetConnectionState;
        /// <summary>
        /// True while a detection is in progress. QueryInternetConnectedXME reports connected
        /// during that time.
        /// </summary>
        private bool _isInternetChecking;
        /// <summary>
        /// Set by DnsAnalyzeCallBack when a lookup fails as host-not-found or no-data, and cleared
        /// after each host that passes the DNS step.
        /// </summary>
        private bool _sonyProxy;
        /// <summary>
        /// Signalled by the DNS callback so that WaitAny in IsConnectedToInternetTest returns index
        /// 0. _closeEvent is set on close, which makes WaitAny return index 1 and ends the host
        /// loop.
        /// </summary>
        private AutoResetEvent _internalDnsEvent = new AutoResetEvent(false);
        private AutoResetEvent _closeEvent = new AutoResetEvent(false);
        /// <summary>
        /// Result of the latest DNS lookup, written on the callback thread and read by the host
        /// loop after the wait.
        /// </summary>
        private IPHostEntry _dnsHostEntry;

        #endregion

        /// <summary>
        /// Gives the process an explicit AppUserModelID, which Windows uses for taskbar identity.
        /// The constructor calls it before the window is created.
        /// </summary>
        [DllImport("Shell32.dll")]
        static extern IntPtr SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        #region Imports

        /// <summary>
        /// Filled by MEF after construction; WindowLoaded initializes it and the navigation
        /// handlers use it.
        /// </summary>
        [Import(typeof(INavigationManager))]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localService;

        /// <summary>
        /// Write-only import. Assigning it also makes the view model the DataContext and
        /// initializes it with HelpMenuHeader, so the XAML element has to exist already; MEF sets
        /// imports after the constructor's InitializeComponent.
        /// </summary>
        [Import]
        public MainWindowViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                this.DataContext = _viewModel;
                _viewModel.Initialize(HelpMenuHeader);

            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once because of the shared creation policy. AppCore.UIDispatcher is published here
        /// so that other code can marshal onto this window's thread. The layout helper gets the
        /// window now and again in WindowLoaded.
        /// </summary>
        [ImportingConstructor]
        public MainWindow(LayoutHelper layoutHelper)
        {
            SetCurrentProcessExplicitAppUserModelID("Sony.MiteVel");
            this.InitializeComponent();
            AppCore.UIDispatcher = this.Dispatcher;
            _layoutHelper = layoutHelper;
            this.Loaded += WindowLoaded;
            this.ContentRendered += WindowContentRendered;
            this.KeyDown += MainWindowKeyDown;
            _layoutHelper.SetMainWindow(this);

            // Display changes are system-wide static events; each one hides the window,
            // repositions it and shows it again through DisplaySettingsChanged.
            SystemEvents.DisplaySettingsChanged += new EventHandler(DisplaySettingsChanged);

            // Subscribe for event that triggers if the main window need to be activated
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ActivateWindow, DispatchThread.UI);
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Creates a COM object from its ProgID by late binding, calls a method with a single
        /// argument passed by reference, and reads back the value written into it. A missing
        /// ProgID, a failed call or a non-bool result all end as false.
        /// </summary>
        private bool IsSonyMachine()
        {
            bool isSony = false;
            object vcserviceObject = null;
            try
            {
                Type vcserviceType = Type.GetTypeFromProgID("VCService.VCServiceObject");

                if (vcserviceType != null)
                {
                    vcserviceObject = Activator.CreateInstance(vcserviceType);
                    if (vcserviceObject != null)
                    {
                        object[] param = new object[1];
                        // Initial value sent in the by-reference slot; the call overwrites
                        // param[0] with its result.
                        param[0] = 2;

                        System.Reflection.ParameterModifier[] parmeterModifier = new System.Reflection.ParameterModifier[1];
                        // Marks argument 0 as by-reference, so InvokeMember copies the COM
                        // method's output back into param[0].
                        parmeterModifier[0] = new ParameterModifier(1);
                        parmeterModifier[0][0] = true;
                        vcserviceType.InvokeMember("SonyCheck", BindingFlags.InvokeMethod, null, vcserviceObject, param, parmeterModifier, null, null);

                        isSony = (bool)param[0];
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Releases the runtime-callable wrapper even when the call threw, so the COM
                // object does not wait for finalization.
                if (vcserviceObject != null)
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(vcserviceObject);
            }
            return isSony;
        }

        /// <summary>
        /// Sends both network availability and address changes to ChangeIcon, so either kind of
        /// change starts a new detection through RefreshInternetIcon. Errors during subscription
        /// are ignored.
        /// </summary>
        private void AddNetworkChangeEvent()
        {
            try
            {
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(ChangeIcon);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(ChangeIcon);
            }
            catch { }
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates compare equal when they share
        /// target and method.
        /// </summary>
        private void CancelNetworkChangeEvent()
        {
            try
            {
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(ChangeIcon);
                NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(ChangeIcon);
            }
            catch { }
        }
        /// <summary>
        /// Handles RefreshInternetIconXME on a background thread. "StartAutoFix" only stops
        /// network-change handling. Any other target uses the supplied connectivity value instead
        /// of testing: it resumes change handling, queues the icon update to the UI, and publishes
        /// the state if it differs from the last one.
        /// </summary>
        private void RefreshInternetIconInNDWorking(RefreshInternetIconXME config)
        {
            if (config.EventTarget.CompareTo("StartAutoFix") == 0)
            {
                // This case should only occur if the fix is done out of emergency WiFi.  
                // Therefore only the NW Fix done and Emergency Launch WiFi Settings scenarios should call this 
                CancelNetworkChangeEvent();
            }
            else
            {
                _isInternetConnected = config.IsInternetConnected;
                AddNetworkChangeEvent();
                Action action = () => JudgeInternetChange(_isInternetConnected);
                Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Background);
                // A connected result maps to Connected. Otherwise NetworkConnect chooses between
                // LimitedConnectivity and DisConnected; for example, false with a limited
                // connection gives LimitedConnectivity.
                InternetConnectionState internetskin = InternetConnectionState.Connected;
                if (!_isInternetConnected)
                {
                    var limitedconnect = new NetworkConnect();
                    if (limitedconnect.IsLimitedConnection())
                    {
                        internetskin = InternetConnectionState.LimitedConnectivity;
                    }
                    else
                    {
                        internetskin = InternetConnectionState.DisConnected;
                    }
                }
                if (_internetConnectionState != internetskin)
                {
                    _internetConnectionState = internetskin;
                    SendInternetState(_internetConnectionState);
                }
                
            }
        }

        /// <summary>
        /// Query handler registered under "InternetConnected". It returns a boxed bool that is also
        /// true while a check is still running.
        /// </summary>
        private object QueryInternetConnectedXME(QueryInternetIsConnectedXME config)
        {
            return ((_isInternetConnected == true) || (_isInternetChecking == true));
        }
        /// <summary>
        /// At most two rounds of the host test, one second apart, so one brief failure does not
        /// report offline.
        /// </summary>
        private bool IsConnected()
        {
            bool isConnected = false;
            isConnected = IsConnectedToInternetTest();
            if (!isConnected)
            {
                Thread.Sleep(1000);
                isConnected = IsConnectedToInternetTest();
            }
            return isConnected;
        }
        /// <summary>
        /// Tries three well-known hosts in order. Each host is resolved, then fetched over HTTP
        /// with default credentials and a 10-second timeout; the first response, or a 407
        /// proxy-authentication error, counts as connected. Other HTTP errors move on to the next
        /// host. If the wait ends on the close event, or the lookup leaves no entry and the failure
        /// flag is unset, the whole loop stops and returns false.
        /// </summary>
        private bool IsConnectedToInternetTest()
        {
            bool isConnected = false;
            string[] sourceLists = { "www.google.com", "www.yahoo.com", "www.bing.com" };

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            foreach (string source in sourceLists)
            {
                bool isDone = false;
                try
                {
                    // Resolves asynchronously so that the wait can also be ended by _closeEvent
                    // when the window closes.
                    Dns.BeginGetHostEntry(source, DnsAnalyzeCallBack, null);
                    // WaitAny returns the index of the handle that was signalled: 0 for the DNS
                    // callback and 1 for the close event.
                    int event_id = WaitHandle.WaitAny(new WaitHandle[] { _internalDnsEvent, _closeEvent });
                    if (_sonyProxy || (event_id == 0 && _dnsHostEntry != null))
                    {
                        isDone = true;
                    }
                    else
                    {
                        isDone = false;
                        break;
                    }
                    // Clears the name-failure flag so that the next host is judged by its own
                    // lookup.
                    _sonyProxy = false;
                }
                catch
                {
                }
                if (isDone)
                {
                    try
                    {
                        request = WebRequest.Create("http://" + source) as HttpWebRequest;
                        request.Credentials = CredentialCache.DefaultCredentials;
                        request.Timeout = 10000;
                        response = request.GetResponse() as HttpWebResponse;
                        isConnected = true;
                        break;

                    }
                    catch (Exception e)
                    {
                        // Closes any error response so its connection goes back to the pool.
                        var webException = e as WebException;
                        if (webException != null && webException.Response != null)
                            webException.Response.Close();
                        // A 407 status shows that a proxy answered and wants credentials, so the
                        // network counts as reachable.
                        if (e.Message.Contains("407"))
                        {
                            isConnected = true;
                            break;
                        }

                    }
                    finally
                    {
                        // Closes the response so the connection is released before the next host
                        // or the return.
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }

            }
            return isConnected;
        }

        /// <summary>
        /// Runs on a thread-pool callback. On success it stores the host entry; on a host-not-found
        /// or no-data SocketException it sets the name-failure flag. After either outcome it
        /// signals the waiting host loop.
        /// </summary>
        private void DnsAnalyzeCallBack(IAsyncResult ar)
        {
            try
            {
                _dnsHostEntry = Dns.EndGetHostEntry(ar);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                if (WSAHOST_NOT_FOUND == ex.ErrorCode || WSANO_DATA == ex.ErrorCode)
                {
                    _sonyProxy = true;
                }
            }
            if (_internalDnsEvent != null)
            {
                _internalDnsEvent.Set();
            }
        }
        /// <summary>
        /// Runs on the UI thread through the dispatcher. It picks the connected or not-connected
        /// button style and its localized tooltip, and fetches the localization service from the
        /// container if MEF has not supplied it.
        /// </summary>
        private void JudgeInternetChange(bool internetConnected)
        {
            if (internetConnected)
            {
                InternetIconButton.Style = this.FindResource("InternetButtonStyle_Connected") as Style;
                if (_localService == null)
                    _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                InternetIconButton.ToolTip = _localService.GetLocalizedResource<String>("NorlaLia", "01.1_Tooltip_4a") as String;
            }
            else
            {
                InternetIconButton.Style = this.FindResource("InternetButtonStyle_NotConnected") as Style;
                if (_localService == null)
                    _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                InternetIconButton.ToolTip = _localService.GetLocalizedResource<String>("NorlaLia", "01.1_Tooltip_4c") as String;
            }
        }
        /// <summary>
        /// Adapts the NetworkChange event signatures to RefreshInternetIcon.
        /// </summary>
        private void ChangeIcon(object sender, EventArgs e)
        {
            RefreshInternetIcon();
        }
        /// <summary>
        /// Starts detection on a background STA thread unless one is still alive. Events that
        /// arrive during a run are dropped, not queued.
        /// </summary>
        private void RefreshInternetIcon()
        {
            //Cancel ChangeInternetIconFunc() that is using IsConnected() as a whole
            // to avoid comparing it with current status for decreasing connection count to Internet
            try
            {
                if (_internetStartDetectThread != null && _internetStartDetectThread.IsAlive)
                {
                    return;
                }
            }
            catch { }
            _internetStartDetectThread = new Thread(ChangeInternetIconFunc);
            _internetStartDetectThread.Name = "InternetStatusDetectingThread";
            _internetStartDetectThread.IsBackground = true;
            _internetStartDetectThread.SetApartmentState(ApartmentState.STA);
            _internetStartDetectThread.Start();
        }
        /// <summary>
        /// Shows a "checking" style, sets the checking flag around the blocking IsConnected call,
        /// queues the final icon, then works out the three-way state. On the first run the state is
        /// stored and published from a task that waits on the "PluginsLoading" handle in
        /// AppCore.PropertyBag. Later runs publish only on a change; for example, Connected
        /// followed by LimitedConnectivity sends "limitedconnectivity", while Connected twice sends
        /// nothing.
        /// </summary>
        private void ChangeInternetIconFunc()
        {
            Action action1 = () => CheckingInternetstatus(_isInternetConnected);
            Dispatcher.BeginInvoke(action1, System.Windows.Threading.DispatcherPriority.Background);
            _isInternetChecking = true;
            _isInternetConnected = IsConnected();
            _isInternetChecking = false;
            Action action2 = () => JudgeInternetChange(_isInternetConnected);
            Dispatcher.BeginInvoke(action2, System.Windows.Threading.DispatcherPriority.Background);
            InternetConnectionState internetskin = InternetConnectionState.Connected;
            if (!_isInternetConnected)
            {
                var limitedconnect = new NetworkConnect();
                if (limitedconnect.IsLimitedConnection())
                {
                    internetskin = InternetConnectionState.LimitedConnectivity;
                }
                else
                {
                    internetskin = InternetConnectionState.DisConnected;
                }
            }
            if (_isFirstRun)
            {
                _isFirstRun = false;
                _internetConnectionState = internetskin;
                Task.Factory.StartNew(() =>
                {
                    ((EventWaitHandle)AppCore.PropertyBag["PluginsLoading"]).WaitOne();
                    SendInternetState(_internetConnectionState);
                });

            }
            else
            {
                if (_internetConnectionState != internetskin)
                {
                    _internetConnectionState = internetskin;
                    SendInternetState(_internetConnectionState);
                }
            }
            
        }
        /// <summary>
        /// Turns the state into one of three parameter strings for the "InternetConnectionState"
        /// command sent to the EmergencyLaunch process. Any value other than Connected or
        /// LimitedConnectivity is sent as "disconnected".
        /// </summary>
        private void SendInternetState(InternetConnectionState internetConnectionState)
        {
            if (internetConnectionState == InternetConnectionState.Connected)
            {
                CrossProcessCommandXME CommunicationConfig = new CrossProcessCommandXME()
                {
                    Data = null,
                    Command = "InternetConnectionState",
                    Parameter = "connected",
                    TargetProcess = VCHostProcess.EmergencyLaunch
                };
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(CommunicationConfig);
            }
            else if (internetConnectionState == InternetConnectionState.LimitedConnectivity)
            {
                CrossProcessCommandXME CommunicationConfig = new CrossProcessCommandXME()
                {
                    Data = null,
                    Command = "InternetConnectionState",
                    Parameter = "limitedconnectivity",
                    TargetProcess = VCHostProcess.EmergencyLaunch
                };
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(CommunicationConfig);
            }
            else
            {
                CrossProcessCommandXME CommunicationConfig = new CrossProcessCommandXME()
                {
                    Data = null,
                    Command = "InternetConnectionState",
                    Parameter = "disconnected",
                    TargetProcess = VCHostProcess.EmergencyLaunch
                };
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(CommunicationConfig);
            }
        }
        /// <summary>
        /// The checking style follows the previous result (On if it was connected, Off if not),
        /// while the tooltip text is the same for both.
        /// </summary>
        private void CheckingInternetstatus(bool isInternetConnected)
        {
            if (isInternetConnected)
            {
                InternetIconButton.Style = this.FindResource("InternetButtonStyle_Checking_On") as Style;
            }
            else
            {
                InternetIconButton.Style = this.FindResource("InternetButtonStyle_Checking_Off") as Style;
            }
            if (_localService == null)
                _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            InternetIconButton.ToolTip = _localService.GetLocalizedResource<String>("NorlaLia", "01.1_Tooltip_4d") as String;
        }

        #endregion

        #region event handler region

        /// <summary>
        /// F1 anywhere in the window opens help through the view model.
        /// </summary>
        private void MainWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                this._viewModel.OpenHelp();
            }
        }

        /// <summary>
        /// Raised on the UI thread when command-line parameters arrive from another launch. It
        /// restores a minimized window and brings it to the front.
        /// </summary>
        private void ActivateWindow(CommandLineParametersXME xme)
        {
            this.WindowState = WindowState.Normal;
            
            this.Activate();
        }

        /// <summary>
        /// Event handler for when the display settings change: resolution or maximized window bounds value change.
        /// </summary>
        /// <param name="sender">SystemEvents</param>
        /// <param name="e">EventArgs</param>
        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            // No-op if video is playing in the video panel
            if (AppCore.PropertyBag != null
                && AppCore.PropertyBag.ContainsKey("IsVideoTestActive")
                && (bool)AppCore.PropertyBag["IsVideoTestActive"])
            {
                return;
            }

            // Hiding the window before moving it and showing it afterwards makes it reappear at
            // the recalculated location.
            this.Hide();
            _layoutHelper.SetMainWindowLocation();
            this.Show();
        }

        /// <summary>
        /// Closing this window now ends the application. Navigation is initialized before the view
        /// model subscribes to OnNavigated, and the search placeholder is read from the default
        /// resource group.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            _layoutHelper.SetMainWindow(this);
            _navigationManager.Initialize();
            _navigationManager.OnNavigated += _viewModel.UpdateNavigationItemList;

            ILocalizationService localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

            _searchString = (String)localService.GetLocalizedResource(String.Empty, "02.00_Textbox_C");

            // From here on, every move calls SetMainWindowLocation, so the layout helper decides
            // where the window settles.
            this.LocationChanged += new EventHandler(MainWindow_LocationChanged);
        }

        /// <summary>
        /// Registers the refresh message handler and the connectivity query, shows the connected
        /// style and tooltip at once, and then starts the first detection on a low-priority
        /// background thread. The checking flag covers only the thread start; the detection thread
        /// sets it again around the real test.
        /// </summary>
        private void CheckInternetStatus()
        {
            CrossModuleCommunication<RefreshInternetIconXME>.
                Subscribe(RefreshInternetIconInNDWorking, DispatchThread.RunOnBackground);

            CrossModuleCommunication<QueryInternetIsConnectedXME>.SubscribeForQuery("InternetConnected",
                QueryInternetConnectedXME);

            //Initialize Network connected icon to green
            InternetIconButton.Style = this.FindResource("InternetButtonStyle_Connected") as Style;

            _isInternetChecking = true;

            //update tooltip with the connected string
            if (_localService == null)
                _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            InternetIconButton.ToolTip = _localService.GetLocalizedResource<String>("NorlaLia", "01.1_Tooltip_4a") as String;

            //Solve the problem that wait icon may take extra time when clicked before underlying network connection is available
            _internetStartThread = new Thread(RefreshInternetIcon) { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "InternetStatus Initializer", ApartmentState = ApartmentState.STA };
            _internetStartThread.Start();

            _isInternetChecking = false;

            //Add NetworkChangeEvent
            AddNetworkChangeEvent();
        }
        /// <summary>
        /// Runs on its own background thread. If the calibration tool is present in the application
        /// folder, it runs with "CheckCalibrationRes" and no window. The external flag is raised
        /// for that time so that CloseButtonClick refuses to close, and it is lowered after a
        /// normal exit or an exception.
        /// </summary>
        public void CheckCalibrationToolRes()
        {
            try
            {
                //Start Check Calibration Tool Result 
                string calibrationToolPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "BatteryCalibrationTool.exe";
                if (File.Exists(calibrationToolPath))
                {
                    string commandLineArgument = "CheckCalibrationRes";
                    //Start Calibration Tool in Daemon service
                    MiteVelToolkit.ExternalStatus.ExternalStatus.SetExternalFlag(true);
                    Process myProcess = new Process();
                    myProcess.StartInfo.FileName = calibrationToolPath;
                    myProcess.StartInfo.Arguments = commandLineArgument;
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.RedirectStandardOutput = true;
                    myProcess.Start();
                    var readOutput = myProcess.StandardOutput;
                    // Reads the redirected output to the end before waiting, so the child cannot
                    // block on a full output pipe; the text itself is discarded.
                    readOutput.ReadToEnd();
                    myProcess.WaitForExit();
                    MiteVelToolkit.ExternalStatus.ExternalStatus.SetExternalFlag(false);

                }
            }
            catch (Exception)
            {
                MiteVelToolkit.ExternalStatus.ExternalStatus.SetExternalFlag(false);
            }
        }

        void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            _layoutHelper.SetMainWindowLocation();
        }

        /// <summary>
        /// The native window handle exists only from this point, so the message hook is attached
        /// here.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(source).AddHook(new HwndSourceHook(WindowProc));
        }

        /// <summary>
        /// Returns zero and leaves handled false, so WPF still processes every message after this
        /// hook.
        /// </summary>
        protected virtual IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x001A: //WM_SETTINGCHANGE event; informs applications when the system detects a screen resolution change
                    // For two particular wParam values, repositions the window and publishes
                    // RotateScreenXME so that other modules can adapt to the new screen layout.
                    if (wParam.ToInt32() == 0x0018 || wParam.ToInt32() == 0x002F)
                    {
                        _layoutHelper.SetMainWindowLocation();
                        RotateScreenXME rotateScreenXME = new RotateScreenXME() { EventTarget = "RotateScreen" };
                        CrossModuleCommunication<RotateScreenXME>.Publish(rotateScreenXME);
                    }
                    break;
            }

            return System.IntPtr.Zero;
        }

        /// <summary>
        /// Logs the presentation time in round-trip format, starts connectivity tracking, and
        /// launches the calibration check and the tray updater on background threads, so rendering
        /// is not held up.
        /// </summary>
        private void WindowContentRendered(object sender, EventArgs e)
        {
            var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            logger.Log(String.Format("MainWindow Presented at [{0}]", DateTime.Now.ToString("o")), Category.Info, Priority.None);
            CheckInternetStatus();

            //Start Check Calibration Tool Result 
            Thread checkCalibrationToolRes = new Thread(CheckCalibrationToolRes) { IsBackground = true, Priority = ThreadPriority.Normal, Name = "Check Calibration Result" };
            checkCalibrationToolRes.SetApartmentState(ApartmentState.STA);
            checkCalibrationToolRes.Start();

            // Launch vcsystemtray.exe with self update so that the app updater is kept up to date.
            Thread StartAppUpdater = new Thread(LaunchVCSystemTray) { Priority = ThreadPriority.BelowNormal, IsBackground = true };
            StartAppUpdater.Start();
        }

        /// <summary>
        /// Starts vcsystemtray.exe with its self-update arguments. A failure to start is logged at
        /// high priority and not rethrown.
        /// </summary>
        private void LaunchVCSystemTray()
        {
            try
            {
                Process.Start("vcsystemtray.exe", "-selfupdate -updatecontact");
            }
            catch (Exception ex)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to start VCSystemTray with Self Update check: " + ex.Message, Category.Exception, Priority.High);
            }
        }

        private void MinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Closing is refused while an external executable runs, and the user gets a localized
        /// message. Otherwise it signals the inter-process event, releases any pending DNS wait,
        /// aborts the detection thread, stops network-change handling, tells plugins to shut down,
        /// and then shuts the application down.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (AppCore.ApplicationService != null)
            {
                ILogger closeLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                closeLogger.Log("User clicks close button on NorlaLia", Category.Info, Priority.Low);
            }

            //verify if external executables are running
            if (MiteVelToolkit.ExternalStatus.ExternalStatus.IsExternalEXELaunched())
            {
                ILocalizationService localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                string titleEXECurrentlyRunning = (String)localService.GetLocalizedResource(String.Empty, "02.03_Message_1");
                string title = (String)localService.GetLocalizedResource(String.Empty, "02.00_Logo_A");
                //Warning user if any external exes are runing
                MessageBox.Show(titleEXECurrentlyRunning, title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                if (App._interProcessGlobalEvent != null)
                    App._interProcessGlobalEvent.Set();

                if (_closeEvent != null)
                    _closeEvent.Set();
                if (_internetStartDetectThread != null && _internetStartDetectThread.IsAlive)
                {
                    _internetStartDetectThread.Abort();
                    _internetStartDetectThread = null;
                }
                CancelNetworkChangeEvent();
                PublishAppShutdown();

                //Shut down the main window
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Broadcasts the "shutdownapp" command to plugins through cross-module messaging.
        /// </summary>
        private void PublishAppShutdown()
        {
            var crossModuleMessage = new CrossPluginCommandXME() { Command = "shutdownapp" };
            MiteVelToolkit.App.CrossModuleCommunication<CrossPluginCommandXME>.Publish(crossModuleMessage);
        }

        /// <summary>
        /// Needs at least one item in NavItemList. It navigates to the plugin of that item's
        /// parent, while ParentButtonClick2 uses the item's own ParentPlugin.
        /// </summary>
        private void ParentButtonClick(object sender, RoutedEventArgs e)
        {
            _navigationManager.NavigateTo(_viewModel.NavItemList[0].Parent.ParentPlugin.Value);
        }

        private void ParentButtonClick2(object sender, RoutedEventArgs e)
        {
            _navigationManager.NavigateTo(_viewModel.NavItemList[0].ParentPlugin.Value);
        }

        private void NavigateBack(object sender, ExecutedRoutedEventArgs e)
        {
            this._navigationManager.NavigateBack();
        }

        /// <summary>
        /// The command system polls these CanExecute handlers to enable or disable the back and
        /// forward commands.
        /// </summary>
        private void CanNavigateBack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._navigationManager.CanNavigateBack();
        }

        private void NavigateForward(object sender, ExecutedRoutedEventArgs e)
        {
            this._navigationManager.NavigateForward();
        }

        private void CanNavigateForward(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._navigationManager.CanNavigateForward();
        }

        /// <summary>
        /// Clears the placeholder on focus and switches to normal black text; text the user typed
        /// is left as it is.
        /// </summary>
        private void SearchTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (this.SearchTextBox.Text == _searchString)
            {
                this.SearchTextBox.Text = string.Empty;

                // Set font style and brush
                this.SearchTextBox.FontStyle = FontStyles.Normal;
                this.SearchTextBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }


        /// <summary>
        /// Puts the italic grey placeholder back when the box is left empty.
        /// </summary>
        private void SearchTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (this.SearchTextBox.Text.Length == 0)
            {
                this.SearchTextBox.Text = _searchString;

                //Set font style and brush
                this.SearchTextBox.FontStyle = FontStyles.Italic;
                this.SearchTextBox.Foreground = new SolidColorBrush(Colors.LightSlateGray);


            }
        }

        /// <summary>
        /// Touch handlers call the same actions as the matching clicks; MinimizeButtonClick ignores
        /// its event args, so null is passed.
        /// </summary>
        private void SettingsButton_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            this._viewModel.OpenConfig();
        }

        private void MinimizeButton_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            MinimizeButtonClick(sender, null);
        }

        private void btnCancelProgress_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            this._viewModel.CancelProgressTask();            
        }


        private void _btnClosePane_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            this._viewModel.CollapseContentPane();
        }

        /// <summary>
        /// Logs that the window has closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            logger.Log("NorlaLia closed by user", Category.Info, Priority.Low);
        }

        /// <summary>
        /// Writes the metrics file and logs the close. Any failure is logged as an exception, and
        /// base.OnClosing is called afterwards either way, so the Closing event is still raised.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                IMetricsLog metricsLog = AppCore.ApplicationService.GetInstanceOf<IMetricsLog>();
                if (metricsLog != null)
                {
                    //The logic is being moved to the metricsLog
                    metricsLog.UpdateMetricsFile();
                }

                ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("NorlaLia is closing by user", Category.Info, Priority.Low);
            }
            catch
            {
                ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("NorlaLia is closing by user exception", Category.Exception, Priority.Low);
            }
            base.OnClosing(e);
        }
        #endregion
    }
}
