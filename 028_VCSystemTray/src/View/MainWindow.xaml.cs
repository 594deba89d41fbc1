namespace VCSystemTray.View
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Interop;
    using MiteVel.Common.Framework;
    using MiteVelToolkit;
    using MiteVelToolkit.App;
    using VCSystemTray.ViewModel;
    using MiteVelToolkit.Localization;
    using Application = System.Windows.Application;
    using Clipboard = System.Windows.Clipboard;
    using DragEventArgs = System.Windows.DragEventArgs;
    using MessageBox = System.Windows.MessageBox;
    using System.Threading;
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [Export]
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The tray notify icon.
        /// </summary>        
        private readonly NotifyIcon _notifyIcon;

        /// <summary>
        /// Stores the View model.
        /// </summary>
        private MainWindowViewModel _viewModel;

        /// <summary>
        /// The localization service
        /// </summary>
        private ILocalizationService _localizationService;

        string[] CommandLineArguments = new string[1];/// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        /// <param name="localizationService">The localization service.</param>
        [ImportingConstructor]
        public MainWindow(ILocalizationService localizationService)
        {

            InitializeComponent();
            //loading normal and high contrast theme as application resources
            LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Normal);
            // SystemEvents is static and keeps this window alive through the handler. AppClosing
            // removes it again.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

            this._localizationService = localizationService;
            // Must be set before MEF injects the view model, which happens after this constructor.
            // Configure and every later dispatcher Invoke rely on it.
            AppCore.UIDispatcher = Dispatcher;
            
            this._notifyIcon = new NotifyIcon
            {
                Icon = new System.Drawing.Icon("256.ico"),
                Visible = true,
                Text = this._localizationService.GetLocalizedResource<string>(null, "01.3.3_Heading_2"),
                ContextMenu = new ContextMenu()
            };
            this._notifyIcon.Click += this._notifyIcon_Click;
        }


        /// <summary>
        /// Checking if the machine is Sony or not.
        /// </summary>
        private bool IsSonyMachine()
        {
            bool isSonyMachine = false;
            object vcServiceObject = null;
            try
            {
                Type type = Type.GetTypeFromProgID("VCService.VCServiceObject");

                if (type != null)
                {
                    vcServiceObject = Activator.CreateInstance(type);

                    if (vcServiceObject != null)
                    {
                        object[] methodArgs = new object[] { 2 };
                        System.Reflection.ParameterModifier[] methodParams = new System.Reflection.ParameterModifier[1];
                        methodParams[0] = new System.Reflection.ParameterModifier(1);
                        methodParams[0][0] = true;
                        type.InvokeMember("SonyCheck",
                            System.Reflection.BindingFlags.InvokeMethod, null, vcServiceObject,
                            methodArgs, methodParams, null, null);
                        isSonyMachine = (bool)methodArgs[0];
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {                
                if (vcServiceObject != null)
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(vcServiceObject);
                }
            }
            return isSonyMachine;
        }

        /// <summary>
        /// Function to change resources according to High contrast and normal. Handles User Preference Changed events and event raised when a user changes theme setting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Normal);
        }


        /// <summary>
        /// Notify icon handler
        /// </summary>
        /// <param name="sender">A reference to the object that raised the event.</param>
        /// <param name="e">Any event data.</param>
        private void _notifyIcon_Click(object sender, EventArgs e)
        {
            // Bug 14554- Added the condition to launch PELVOVAN CARE when only left click happens
            if ((e is MouseEventArgs) && (((MouseEventArgs)e).Button == MouseButtons.Left))
                this._viewModel.LaunchMiteVelFromIconState();
        }

        /// <summary>
        /// Sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        [Import]
        private MainWindowViewModel ViewModel
        {
            set
            {
                this._viewModel = value;
                // MEF sets imported properties after the importing constructor, so _notifyIcon
                // already exists when Configure receives it.
                this._viewModel.Configure(this, this._notifyIcon);
            }
        }

         /// <summary>
        /// Event handler to Exit event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AppClosing(object sender, System.Windows.ExitEventArgs e)
        {
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            if (this._notifyIcon != null)
            {
                // Hiding first removes the icon from the notification area at once, instead of
                // leaving it until the user hovers over it.
                this._notifyIcon.Visible = false;
                this._notifyIcon.Dispose();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.SourceInitialized"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data. </param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwnd = new WindowInteropHelper(this).Handle;
            var source = HwndSource.FromHwnd(hwnd);
            // The HWND exists only from SourceInitialized on, so power broadcasts can be hooked no
            // earlier than this.
            source.AddHook(WindowProc);
        }

        /// <summary>
        /// Callback handling power suspend and resume.
        /// </summary>
        /// <param name="hwnd">The hwnd.</param>
        /// <param name="msg">The MSG.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        /// <param name="handled">The handled.</param>		
        protected virtual IntPtr WindowProc(
                                          IntPtr hwnd,
                                          int msg,
                                          IntPtr wParam,
                                          IntPtr lParam,
                                          ref bool handled)
        {
            //Check for power broadcast event (WM_POWERBROADCAST)
            if (msg == 0x0218)
            {
                // Other power events are ignored, and handled stays false so WPF still processes
                // the message.
                switch ((int)wParam)
                {
                    //PBT_APMSUSPEND: stop the rsoc data collection
                    case 0x0004:
                        // Disposing stops further battery data callbacks while the machine sleeps.
                        _viewModel._rsocTimer.Dispose();
                        break;
                    //PBT_APMRESUMEAUTOMATIC: restart the rsoc data collection
                    case 0x0012:
                        {
                            // This literal has to match RSOCINTERVAL in the view model, because it
                            // is the fallback when the configuration gives no value.
                            int rsocIntervalTime = _viewModel.GetIntervalTime("RSOCCollectTimeInterval", 600000);
                            // The state argument is the window here, while the view model passes
                            // itself. CollectRSOCData does not read it.
                            _viewModel._rsocTimer = new System.Threading.Timer(_viewModel.CollectRSOCData, this, rsocIntervalTime, rsocIntervalTime);
                        }
                        break;
                }
            }
            return IntPtr.Zero;
        }
    }
}
