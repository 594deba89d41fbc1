/*
 * Drives the system-tray side of the application. It owns the tray icon's image, tooltip and
 * context menu and the fading toast windows, and runs three thread-pool timers that publish
 * commands or start a battery collection. Configure must run first, after composition has filled
 * the imported services, because most members read the TrayIcon and ToastHost it stores. Toasts go
 * through a named auto-reset event one at a time: each DisplayToast waits on it in its own thread,
 * shows a window on the UI dispatcher and fades it in, and the handle is set again when that toast
 * closes or its hide timer ends.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.APIs.Notification;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.ContextMenuLaunchApp;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.ShowHelp;
using VCSystemTray.Properties;
using VCSystemTray.View;

namespace VCSystemTray.ViewModel
{
    /// <summary>
    /// Exported under its own type and as INotificationHost, so importers of either get this
    /// instance. The Import fields are filled only after the constructor returns, so the
    /// constructor must not use them.
    /// </summary>
    [Export, Export(typeof(INotificationHost))]
    public class MainWindowViewModel: BaseViewModel, INotificationHost, IToastController
    {
        private const int INTERVAL = 3600000; // 1 hour = 60*60*1000
        public const string AUTOCHECKMESSAGE = "-autocheckmessage";
        private const string RSOCCOLLECTPARAM = "-rsoc";
        private const string MiteVelApp = "NorlaLia.exe";
        private const string CommandParamHistory = "-viewhistory";
        private const string CommandParamPerformance = "-performance";
        private const string CommandParamSecurity = "-security";
        private const string CommandParamSystemSettings = "-systemsettings";
        private const string CommandParamUpdates = "-updates";
        private const string CommandParamManageMySoftware = "ViewManageMySoftware";
        private const string NOTIFICATION_SHOW = "NotificationShow";
        public event NotificationActionChangedDelegate NotificationActionChanged;
        /// <summary>
        /// Steps the tray icon through _iconArray on each tick.
        /// </summary>
        private readonly System.Windows.Forms.Timer _animationTimer;
        /// <summary>
        /// Fires EndToastAnimation once a shown toast's time is up.
        /// </summary>
        private readonly System.Windows.Forms.Timer _toastTimer;
        private System.Threading.Timer _messageTimer;
        public System.Threading.Timer _rsocTimer;
        public System.Threading.Timer _battInfoTimer;
        private TrayIconAnimationBehavior _animationBehavior;
        private bool _animationForward;
        private int _animationIndex;
        private Icon[] _iconArray;
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        private ILaunchApp _launchApp;
        [Import]
        private ILogger _logger;
        /// <summary>
        /// Last state given to SetIcon or SetIconAnimation; LaunchMiteVelFromIconState reads it to
        /// pick the launch argument.
        /// </summary>
        private SystemStateIcon _iconState;
        private UIElement _toastContent;
        private readonly LayoutHelper _helper;
        private static object _syncLaunchVCWebServer = new object();
        /// <summary>
        /// Duration of the toast now showing. BeginToastAnimation stores it and StartHideTimer
        /// reads it after the fade-in.
        /// </summary>
        private ToastDuration _duration;
        /// <summary>
        /// Set once the user closes the current toast, so EndToastAnimation does not raise OnClose
        /// for it.
        /// </summary>
        private bool balloonClosed = false;
        private bool isCollectforAssistBtn=false;  
        private EventWaitHandle _eventHandleNet; 

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public MainWindowViewModel()
        {
            TrayIconManager.MenuChanged += OnMenuChanged;
            _toastTimer = new System.Windows.Forms.Timer();
            _toastTimer.Tick += EndToastAnimation;
            _animationTimer = new System.Windows.Forms.Timer();
            _animationTimer.Tick += SetIconAnimationFrame;

            // Each interval comes from Configuration.xml, with the constant as fallback. Due time
            // equals period, so the first callback arrives one full interval after construction.
            // The callbacks run on thread-pool threads, not the UI thread.
            var interval = GetIntervalTime("MessageTimeInterval", INTERVAL);
            _messageTimer = new System.Threading.Timer(CheckForMessages, this, interval, interval);

            // The fallback of 600000 ms is ten minutes, and the battery info timer below uses the
            // same fallback.
            var int_rsocinterval = GetIntervalTime("RSOCCollectTimeInterval", 600000);
            _rsocTimer = new System.Threading.Timer(CollectRSOCData, this, int_rsocinterval, int_rsocinterval);

            var int_battInterval = GetIntervalTime("BattInfoCollectTimeInterval", 600000);
            _battInfoTimer = new System.Threading.Timer(CollectBattInfoData, this, int_battInterval, int_battInterval);

            _helper = new LayoutHelper();
            // Created signaled with auto-reset, so the first DisplayToast passes WaitOne at once
            // and resets the event. Later toasts block until ToastClosed or EndToastAnimation sets
            // it. Because the event is named, any other process that opens the same name shares
            // it.
            _eventHandleNet = new EventWaitHandle(true, EventResetMode.AutoReset, NOTIFICATION_SHOW);
  
        }
        #region INotificationHost interface members implementation
        public UIElement ToastContent
        {
            get { return _toastContent; }
            set
            {
                _toastContent = value;
                // Raises the change notification so the toast window bound to this view model
                // shows the new content.
                OnPropertyChanged("ToastContent");
            }
        }
        private NotifyIcon TrayIcon
        {
            get;
            set;
        }
        private Window ToastHost
        {
            get;
            set;
        }
        #endregion
        #region INotificationHost interface methods implementation

        /// <summary>
        /// Each call starts a thread that blocks until the previous toast is gone, then builds and
        /// shows a new window synchronously on the UI dispatcher. ToastHost is replaced by that
        /// window, so later close and fade calls act on the newest toast. The call itself returns
        /// at once, and waiting toasts show in whatever order their threads receive the event.
        /// </summary>
        public void DisplayToast(UIElement toast, ToastDuration duration)
        {
            Thread balToastThread = new Thread(delegate()
            {
                    _eventHandleNet.WaitOne();
                Action action = () =>
                    {
                        NotifyMainWindow balloonAlert = new NotifyMainWindow();
                        balloonAlert.SetDataContext(this);
                        balloonAlert.Show();
                         ToastContent = toast;
                         _helper.SetNotifcationWindow(balloonAlert);
                        ToastHost = balloonAlert;
                        BeginToastAnimation(duration);
                    };
                    AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);

            });
            balToastThread.Start();
        }
        public void SetTooltip(string tooltip)
        {
            // NotifyIcon belongs to the UI thread, so the change is dispatched there and the
            // caller blocks until the text is set.
            Action tooltipCall = () => TrayIcon.Text = tooltip;
            AppCore.UIDispatcher.Invoke(tooltipCall, DispatcherPriority.DataBind);
        }
        /// <summary>
        /// Runs on the calling thread without the dispatcher and leaves _iconState unchanged, so a
        /// later launch from the icon still uses the last state set.
        /// </summary>
        public void ResetToIdle()
        {
            _animationTimer.Stop();
            TrayIcon.Icon = Resources._256;
        }
        public void SetIcon(SystemStateIcon iconState, object icon)
        {
            Action setIconCall = () =>
                {
                    _animationTimer.Stop();
                    var localIcon = icon as Icon;
                    // Thrown inside the dispatched action after the animation has already stopped,
                    // so a rejected icon leaves the current image frozen.
                    if (localIcon == null) throw new ArgumentException("Icon must of the type System.Drawing.Icon!", "icon");
                    TrayIcon.Icon = localIcon;
                    _iconState = iconState;
                };
            AppCore.UIDispatcher.Invoke(setIconCall, DispatcherPriority.DataBind);
        }
        
        /// <summary>
        /// Restarts the animation at frame 0 moving forward. Frame 0 is not drawn here, because
        /// each tick advances the index before drawing. msStepTime becomes the Forms timer
        /// interval, which must be positive.
        /// </summary>
        public void SetIconAnimation(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior)
        {
            Action setIconAnimationCall = () =>
                {
                    _animationTimer.Stop();
                    _iconArray = icons as Icon[];
                    if (_iconArray == null) throw new ArgumentException("Icon array must of the type System.Drawing.Icon!", "icons");
                    _animationBehavior = behavior;
                    _animationForward = true;
                    _animationIndex = 0;
                    _animationTimer.Interval = msStepTime;
                    _animationTimer.Start();
                    _iconState = iconState;
                };
            AppCore.UIDispatcher.Invoke(setIconAnimationCall, DispatcherPriority.DataBind);
        }
        public void ToastClosed()
        {
            balloonClosed = true;
            _toastTimer.Stop();
            AnimateToast(1, 0, new TimeSpan(0, 0, 0, 0, 500));
            ToastHost.Close();
            _eventHandleNet.Set();
        }
        #endregion

        /// <summary>
        /// Each tick moves _animationIndex by the rule of _animationBehavior and then draws that
        /// frame. With three frames, ForwardLoop shows 1, 2, 0, 1 and so on; ForwardSingleLoop
        /// shows 1, 2, 0 and stops; ForwardSinglePlay shows 1, 2, 2 and stops on the last frame.
        /// </summary>
        private void SetIconAnimationFrame(object sender, EventArgs e)
        {
            switch (_animationBehavior)
            {
                case TrayIconAnimationBehavior.ForwardLoop:
                    _animationIndex++;
                    if (_animationIndex >= _iconArray.Length)
                        _animationIndex = 0;
                    break;
                case TrayIconAnimationBehavior.BackwardLoop:
                    _animationIndex--;
                    if (_animationIndex <= 0)
                        _animationIndex = _iconArray.Length - 1;
                    break;
                case TrayIconAnimationBehavior.ForwardSingleLoop:
                    _animationIndex++;
                    if (_animationIndex >= _iconArray.Length)
                    {
                        _animationIndex = 0;
                        _animationTimer.Stop();
                    }
                    break;
                case TrayIconAnimationBehavior.ForwardSinglePlay:
                    _animationIndex++;
                    if (_animationIndex >= _iconArray.Length)
                    {
                        _animationIndex = _iconArray.Length - 1;
                        _animationTimer.Stop();
                    }
                    break;
                // With three frames the ticks show 1, 2, 2, 1, 1, 2 and so on, turning when the
                // index passes either end.
                case TrayIconAnimationBehavior.ForwardBackward:
                    if (_animationForward)
                    {
                        _animationIndex++;
                        if (_animationIndex >= _iconArray.Length)
                        {
                            _animationForward = false;
                            _animationIndex--;
                        }
                    }
                    else
                    {
                        _animationIndex--;
                        if (_animationIndex <= 0)
                        {
                            _animationForward = true;
                            _animationIndex++;
                        }
                    }
                    break;
            }
            // A behavior matching no case leaves the index as it is and redraws the same frame.
            TrayIcon.Icon = _iconArray[_animationIndex];
        }
        public void Configure(Window toastHost, NotifyIcon notifyIcon)
        {
            // Stores the toast window and tray icon that the rest of the class draws on.
            // OnMenuChanged reads TrayIcon.ContextMenu, so the icon must be set before any menu
            // change reaches it.
            ToastHost = toastHost;
            TrayIcon = notifyIcon;

            // _localizationService is used here, so Configure must run after composition has
            // imported it.
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(10, _localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1i"), DisplayAboutDialog));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(30, TrayMenuItem.Separator, null));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(40, _localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1e"), DisplayHelp));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(70, TrayMenuItem.Separator, null));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(80, _localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1d"), LaunchNorlaLiaHistory));
        }

        private string GetResource(string key)
        {
            // With no localization service imported, the result is an empty string, and the
            // tooltip comparison below then matches only an empty tooltip.
            if (_localizationService != null)
            {
                return ((string)_localizationService.GetLocalizedResource("", "14.01_TaskbarActive_11")).ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Picks the launch argument from _iconState. A tooltip equal to the localized resource
        /// first forces the state to WarrantyExpired, and that state stays in _iconState.
        /// BatteryBad and unlisted states give an empty argument, which LaunchMiteVel replaces with
        /// -solutioncenter.
        /// </summary>
        public void LaunchMiteVelFromIconState()
        {
            //Added for warranty remaining text to show Renew Warranty
              if (string.Equals(TrayIcon.Text,GetResource("14.01_TaskbarActive_11")))
            {
                _iconState = SystemStateIcon.WarrantyExpired;
            }

            var cmd = string.Empty;
            switch (_iconState)
            {
                case SystemStateIcon.BadConfiguration:
                    cmd = CommandParamPerformance;
                    break;
                case SystemStateIcon.BadSecurity:
                    cmd = CommandParamSecurity;
                    break;
                case SystemStateIcon.BadSettings:
                    cmd = CommandParamSystemSettings;
                    break;

                case SystemStateIcon.BatteryBad:
                    cmd = string.Empty;
                    break;
                
                case SystemStateIcon.WarrantyExpired:
                    cmd = CommandParamUpdates;
                    break;
                
                default:
                    cmd = string.Empty;
                    break;
            }
            LaunchMiteVel(cmd);
        }

        private void LaunchMiteVel(string cmdArg)
        {
            // Null or empty arguments fall back to -solutioncenter before the imported ILaunchApp
            // starts the external application.
            if(string.IsNullOrEmpty(cmdArg))
            {
                cmdArg = "-solutioncenter";
            }
            _launchApp.LaunchApplication(MiteVelApp, cmdArg);
        }

        private void LaunchNorlaLiaHistory()
        {
            LaunchMiteVel(CommandParamHistory);
        }

        private static void DisplayHelp()
        {
            var oHelp = new LaunchHelp();
           oHelp.ShowHelp(0);
        }
        private static void DisplayAboutDialog()
        {
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { Command = "ABOUT_VC" });
        }

        /// <summary>
        /// Clears and rebuilds the whole context menu from the collection on every change, so
        /// entries dropped from the collection disappear. Each click lambda captures its own copy
        /// t. TrayIcon and its ContextMenu must already exist.
        /// </summary>
        private void OnMenuChanged(object sender, TrayMenuItemCollection e)
        {
            var contextMenu = TrayIcon.ContextMenu;
            contextMenu.MenuItems.Clear();
            foreach (var trayMenuItem in e.MenuItems)
            {
                var t = trayMenuItem;
                var menuItem = contextMenu.MenuItems.Add(trayMenuItem.Text, (a, o) => t.ClickAction());
                menuItem.Enabled = t.Enabled;
            }
        }
       
        /// <summary>
        /// To handle the balloon animation
        /// </summary>
        ///<param name="duration">To display in seconds</param>
        #region Balloon Animation Methods
        private void BeginToastAnimation(ToastDuration duration)
        {
            // StartHideTimer reads this only after the 500 ms fade-in has completed.
            _duration = duration;
            // A toast the user closed before this one must not keep this one's OnClose back.
            balloonClosed = false;

            AnimateToast(0, 1, new TimeSpan(0, 0, 0, 0, 500));
        }
        /// <summary>
        /// Hide-timer tick. Stopping the timer first makes it fire once per toast. It then fades
        /// out, closes the window and releases the event for the next queued toast. OnClose is
        /// raised only when balloonClosed is not set and a handler exists, and the flag is cleared
        /// afterwards.
        /// </summary>
        private void EndToastAnimation(object sender, EventArgs e)
        {            
            _toastTimer.Stop();
            AnimateToast(1, 0, new TimeSpan(0, 0, 0, 0, 500));
            ToastHost.Close();
            _eventHandleNet.Set();
            if (NotificationActionChanged != null && !balloonClosed)
            {
                NotificationActionChanged(ActionTriggerType.OnClose);
            }
            balloonClosed = false;
        }
        /// <summary>
        /// Animates the window's opacity between the two values. Only a fade-in, where from is
        /// below to, attaches StartHideTimer, so the countdown starts once the toast is fully
        /// visible; a fade-out has no follow-up.
        /// </summary>
        private void AnimateToast(double from, double to, TimeSpan duration)
        {
            var animation = new DoubleAnimation(from, to, new System.Windows.Duration(duration));
            if (from < to)
            {
                animation.Completed += StartHideTimer;   
            }
            ToastHost.BeginAnimation(UIElement.OpacityProperty, animation);
        }
        private void StartHideTimer(object sender, EventArgs eventArgs)
        {
            // Converts the duration to milliseconds by its integer value; for example, a value of
            // 5 gives a 5000 ms timer. Infinite starts no timer, so the toast stays until it is
            // closed or RestartToastAnimation is called.
            if (_duration != ToastDuration.Infinite)
            {
                _toastTimer.Interval = 1000 * (int)_duration;
                _toastTimer.Start();
            }
        }
        public void StopToastAnimation()
        {
            // Only stops the countdown; the toast stays open until RestartToastAnimation or
            // ToastClosed runs.
            _toastTimer.Stop();
        }
        public void RestartToastAnimation()
        {
            // Always restarts with a fixed 7000 ms, whatever duration the toast was shown with.
            _toastTimer.Interval = 7000;
            _toastTimer.Start();
        }
        #endregion
        #region Timer methods
        private void CheckForMessages(object o)
        {
            // Runs on a thread-pool thread and publishes the AUTOCHECKMESSAGE flag as a
            // command-line parameter message for whichever subscriber handles it.
            var param = new CommandLineParametersXME { CommandLineParameters = new[] { AUTOCHECKMESSAGE } };

            CrossModuleCommunication<CommandLineParametersXME>.Publish(param);
        }
 
        // Reads the interval time value for a timer from the configuration xml.
        public int GetIntervalTime(string nodeName, int defaultValue)
        {
            // The path is the application base directory plus Configuration.xml. A missing file,
            // an empty node name or any exception returns defaultValue; with no file, for example,
            // the message timer keeps its one-hour default.
            var intervalTime = defaultValue;

            try
            {
                var xmlPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Configuration.xml";

                if (!string.IsNullOrEmpty(xmlPath) && File.Exists(xmlPath) && !string.IsNullOrEmpty(nodeName))
                  intervalTime= ParseXML(xmlPath, nodeName, defaultValue);                
            }
            catch
            {
                intervalTime = defaultValue;
            }
          return intervalTime;

        }
       // This method is added to parse the configuration xml and return the required value
        private int ParseXML(string fileName,string nodeName,int defaultValue)
        {
            // Every failure path, whether a load error, a missing node or a bad value, ends in
            // defaultValue. For example, a root child element named MessageTimeInterval with value
            // 60000 gives the message timer a one-minute interval.
            var timeValue = defaultValue;
            try
            {
                var configDoc = new XmlDocument();
                // With no resolver, DTDs and external entities referenced by the file are not
                // fetched while loading.
                configDoc.XmlResolver = null;
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    try
                    {
                        XmlNode intervalTimeNode = null;
                        XmlNode rootNode = null; ;
                        configDoc.Load(fileName);
                        // Get root element
                        rootNode = configDoc.DocumentElement;
                        //First child node
                        intervalTimeNode = rootNode.FirstChild;
                     
                        Boolean nodeFound = false;

                        // Walks only the root's direct children through NextSibling, at most
                        // ChildNodes.Count steps, and compares names case-sensitively; the first
                        // child with the requested name wins.
                        for (var i = 0; i < rootNode.ChildNodes.Count; i++)
                        {
                            if (intervalTimeNode != null)
                            {
                                if (intervalTimeNode.Name.Equals(nodeName))
                                {
                                    nodeFound = true;
                                    break;
                                }
                                else if (intervalTimeNode.NextSibling != null)
                                    intervalTimeNode = intervalTimeNode.NextSibling;
                            }
                        }

                         // A matching element with no "value" attribute gives defaultValue, and so
                         // does a non-numeric value, which throws. A value of 0 reaches the timer
                         // constructor as a period of 0.
                         if (nodeFound && intervalTimeNode != null && intervalTimeNode.Attributes != null )
                        {
                            var valueAttribute = intervalTimeNode.Attributes["value"];
                            if (valueAttribute != null)
                            {
                                var valueAttributeValue = valueAttribute.Value;
                                timeValue = Convert.ToInt32(valueAttributeValue);
                            }
                        }
                        else
                            timeValue = defaultValue;
                    }
                    catch (Exception)
                    {
                        timeValue = defaultValue;
                    }
                }
            }
        
            catch
            {
                timeValue= defaultValue;

            }
            return timeValue;
        }

        public void CollectRSOCData(object o)
        {
            // Each tick resolves the IHighPrivilegeCommonFunc service afresh from AppCore and asks
            // its battery module to collect. This runs on a thread-pool thread.
            var oPELVOVANFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            oPELVOVANFunc.BatteryModule("Collect");
         }
        public void CollectBattInfoData(object o)
        {
            // Publishes its flag as a command-line parameter message, the same way
            // CheckForMessages does.
            var param = new CommandLineParametersXME { CommandLineParameters = new[] { "-battinfocollect" } };

            //Invoke Publish method to collect Battery info
            CrossModuleCommunication<CommandLineParametersXME>.Publish(param);
        }

        #endregion

        private bool IsProcessRunning(string processName)
        {

            // A null or empty name returns false without querying. Otherwise the result is true
            // when at least one process with that name exists, and GetProcessesByName expects the
            // name without the .exe extension.
            var ispcsExists = false;

            if (!string.IsNullOrEmpty(processName))
            {
                var process = Process.GetProcessesByName(processName);
                if (process.Length > 0)
                {
                    ispcsExists = true;
                }
            }
            return ispcsExists;
        }
    }
}
