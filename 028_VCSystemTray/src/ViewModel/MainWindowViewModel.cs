/*
 * Drives the system-tray icon: it sets static or animated icons, rebuilds the context menu, shows
 * fade-in and fade-out toast windows one after another, and launches NorlaLia.exe with an argument
 * chosen from the last icon state. The constructor starts two thread-pool timers whose periods
 * come from Configuration.xml, and each timer publishes a command-line style message. The
 * constructor also starts VCWebServer through a COM object when no process of that name exists.
 * Configure must run before the icon and menu methods, because it supplies the NotifyIcon they
 * write to. Work that touches windows or the icon is marshalled through AppCore.UIDispatcher, and
 * a named wait handle holds each new toast back until the previous one has ended.
 */
namespace VCSystemTray.ViewModel
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using MiteVelToolkit;
    using MiteVelToolkit.APIs;
    using MiteVelToolkit.APIs.Notification;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.ContextMenuLaunchApp;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Plugins;
    using MiteVelToolkit.PubSub;
    using MiteVelToolkit.ShowHelp;
    using MiteVelToolkit.App;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using Timer = System.Windows.Forms.Timer;
    using System.Xml;
    using System.IO;
    using MiteVelToolkit.Logger;
    using MiteVelToolkit.ComVCService;

    /// <summary>
    /// Model of main
    /// </summary>
    [Export]
    [Export(typeof(INotificationHost))]
    public class MainWindowViewModel : BaseViewModel, INotificationHost, IToastController
    {
        /// <summary>
        /// Default period in milliseconds for the message check (3,600,000 ms is one hour), used
        /// when Configuration.xml gives no usable value.
        /// </summary>
        private const int INTERVAL = 3600000;

        public const string AUTOCHECKMESSAGE = "-autocheckmessage";

        /// <summary>
        /// Default period in milliseconds for RSOC collection (600,000 ms is ten minutes). The same
        /// default is used when MainWindow restarts the timer after resume.
        /// </summary>
        private const int RSOCINTERVAL = 600000;

        private const string RSOCCOLLECTPARAM = "-rsoc";

        private const string MiteVelApp = "NorlaLia.exe";

        private const string CommandParamHistory = "-viewhistory";

        private const string CommandParamPerformance = "-performance";

        private const string CommandParamSecurity = "-security";

        private const string CommandParamSystemSettings = "-systemsettings";

        private const string CommandParamUpdates = "-updates";

        private const string CommandParamManageMySoftware = "ViewManageMySoftware";

        #region Constants

        private const string VCWEBSERVER_NAME = "VCWebServer";
        #endregion

        #region Fields

        /// <summary>
        /// A WinForms timer, so its Tick is raised through the message loop of the thread that
        /// created it. Its interval is set per animation in SetIconAnimation.
        /// </summary>
        private readonly Timer _animationTimer;

        private readonly Timer _toastTimer;

        private System.Threading.Timer _messageTimer;

        /// <summary>
        /// Public because MainWindow's power handler disposes it on suspend and replaces it with a
        /// new timer on resume.
        /// </summary>
        public System.Threading.Timer _rsocTimer;

        private TrayIconAnimationBehavior _animationBehavior;

        private bool _animationForward;

        private int _animationIndex;

        private Icon[] _iconArray;

        /// <summary>
        /// The localised strings.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// The Launch Manager
        /// </summary>
        [Import]
        private ILaunchApp _launchApp;

        [Import]
        private ILogger _logger;

        /// <summary>
        /// Holds the last state passed to SetIcon or SetIconAnimation. LaunchMiteVelFromIconState
        /// reads it to pick the launch argument.
        /// </summary>
        private SystemStateIcon _iconState;

        private UIElement _toastContent;

        /// <summary>
        /// Static, so every instance in this process shares one lock around the check-and-launch in
        /// OpenVCWebServer.
        /// </summary>
        private readonly static object _syncLaunchVCWebServer = new object();

        private readonly LayoutHelper _helper;

        /// <summary>
        /// Holds the duration given to BeginToastAnimation until StartHideTimer reads it after the
        /// fade-in.
        /// </summary>
        private ToastDuration _duration;

        private EventWaitHandle _eventHandleNet;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class.
        /// </summary>
        public MainWindowViewModel()
        {
            // OnMenuChanged reads TrayIcon, which only Configure sets, so a menu change raised
            // before Configure would find it null.
            TrayIconManager.MenuChanged += this.OnMenuChanged;
            this._toastTimer = new Timer();
            this._toastTimer.Tick += this.EndToastAnimation;

            this._animationTimer = new Timer();
            this._animationTimer.Tick += this.SetIconAnimationFrame;

            // Example: with <MessageTimeInterval value="60000"/> the first check runs after one
            // minute and then every minute. Without the file or node, the first check waits the
            // one-hour default.
            int intervalTime = GetIntervalTime("MessageTimeInterval", INTERVAL);
            // Due time and period are equal, so the first callback waits one full period. A value
            // of -1 disables the timer, a value of 0 fires once at once, and any other negative
            // value makes this constructor throw.
            this._messageTimer = new System.Threading.Timer(CheckForMessages, this, intervalTime, intervalTime);

            // Rsoc Collection
            int rsocIntervalTime = GetIntervalTime("RSOCCollectTimeInterval", RSOCINTERVAL);
            _rsocTimer = new System.Threading.Timer(CollectRSOCData, this, rsocIntervalTime, rsocIntervalTime);

            this._helper = new LayoutHelper();            
            // Starts signalled, so the first toast shows without waiting. Auto-reset means each
            // Set releases exactly one waiting toast thread. The name makes the event system-wide,
            // shared by any process that opens "NotificationShow".
            _eventHandleNet = new EventWaitHandle(true, EventResetMode.AutoReset, NOTIFICATION_SHOW);
            
            // Runs last; it swallows its own errors, so a failed launch never aborts construction.
            OpenVCWebServer();            
        }        

        #endregion

        #region Methods

        private const string NOTIFICATION_SHOW = "NotificationShow";

        public UIElement ToastContent
        {
            get
            {
                return this._toastContent;
            }
            set
            {
                this._toastContent = value;
                this.OnPropertyChanged("ToastContent");
            }
        }

        /// <summary>
        /// Gets or sets the tray icon.
        /// </summary>
        private NotifyIcon TrayIcon { get; set; }

        /// <summary>
        /// Gets or sets the host window used for toast.
        /// </summary>
        private Window ToastHost { get; set; }

        /// <summary>
        /// Display toast
        /// </summary>
        /// <param name="toast">The Toast</param>
        /// <param name="duration">Duration</param>
        public void DisplayToast(UIElement toast, ToastDuration duration)
        {
            // A new thread per call lets the caller return at once, even while an earlier toast
            // still holds the wait handle.
            System.Threading.Thread toastThread = new System.Threading.Thread(delegate()
            {
                // Blocks this thread until EndToastAnimation of the previous toast calls Set, or
                // at once if no toast is showing.
                _eventHandleNet.WaitOne();
                System.Action displayToast = () =>
                {
                    // Creates the window everytime these it is needed.
                    var mainWindow = new VCSystemTray.View.NotifyMainWindow();
                    // The toast window uses this view model as its data context, so it shows the
                    // ToastContent set just below.
                    mainWindow.SetDataContext(this);
                    mainWindow.Show();

                    // Set the content
                    this.ToastContent = toast;

                    this._helper.SetNotifcationWindow(mainWindow);
                    // Replaces the host given to Configure, so AnimateToast and EndToastAnimation
                    // act on this newest toast window.
                    this.ToastHost = mainWindow;

                    this.BeginToastAnimation(duration);                  
                };
                // Invoke is synchronous, so the window is created and shown on the UI thread
                // before this helper thread ends.
                AppCore.UIDispatcher.Invoke(displayToast, DispatcherPriority.DataBind);
            });
            toastThread.Start();
        }

        /// <summary>
        /// Set tool top
        /// </summary>
        /// <param name="tooltip">tooltip</param>
        public void SetTooltip(string tooltip)
        {
            // Marshalled to the UI dispatcher like the other icon setters, so callers on any
            // thread can use it.
            System.Action set = () =>
            {
                ///  The tooltip text can only be 64 characters long.
                this.TrayIcon.Text = tooltip;
            };

            AppCore.UIDispatcher.Invoke(set, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Set the icon to the default idle image.
        /// </summary>
        public void ResetToIdle()
        {
            // Unlike SetIcon, this leaves _iconState unchanged and does not go through the
            // dispatcher.
            this._animationTimer.Stop();
            this.TrayIcon.Icon = Properties.Resources._256;
        }

        /// <summary>
        /// Sets the icon for a static icon.
        /// </summary>
        /// <param name="iconState">The iconState.</param>
        /// <param name="icon">The icon.</param>
        public void SetIcon(SystemStateIcon iconState, object icon)
        {
            System.Action set = () =>
            {
                // Stops first so a pending animation tick cannot overwrite the static icon. If the
                // type check below throws, the animation has already stopped, but the icon and
                // state keep their old values.
                this._animationTimer.Stop();

                var bitmap = icon as Icon;
                if (bitmap == null)
                {
                    throw new ArgumentException("Icon must of the type System.Drawing.Icon!", "icon");
                }

                this.TrayIcon.Icon = bitmap;
                this._iconState = iconState;
            };

            AppCore.UIDispatcher.Invoke(set, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Sets the animation for the icon.
        /// </summary>
        /// <param name="iconState"></param>
        /// <param name="icons">The icons.</param>
        /// <param name="msStepTime">The interval time used between each frame.</param>
        /// <param name="behavior">The behavior.</param>
        public void SetIconAnimation(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior)
        {
            System.Action set = () =>
            {
                this._animationTimer.Stop();

                // The cast works only when the array was created as Icon[] (or a derived array
                // type). An object[] that merely holds icons gives null and leads to the exception
                // below.
                this._iconArray = icons as Icon[];
                if (this._iconArray == null)
                {
                    throw new ArgumentException("Icon array must of the type System.Drawing.Icon!", "icons");
                }

                this._animationBehavior = behavior;
                this._animationForward = true;
                // Resets the index but shows no frame here. The first tick moves on before
                // drawing, so an increasing behaviour first shows index 1.
                this._animationIndex = 0;

                // A WinForms Timer rejects an interval below 1, so msStepTime must be positive.
                this._animationTimer.Interval = msStepTime;

                this._animationTimer.Start();
                this._iconState = iconState;
            };

            AppCore.UIDispatcher.Invoke(set, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Animates the icon with the next frame.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void SetIconAnimationFrame(object sender, EventArgs e)
        {
            // Moves the frame index by the chosen behaviour, then draws that frame. An unknown
            // behaviour leaves the index as it is and redraws the same frame.
            switch (this._animationBehavior)
            {
                // Example with three icons: the frames go 1, 2, 0, 1, 2, 0, looping until the
                // timer is stopped.
                case TrayIconAnimationBehavior.RepeatFromStart:
                    {
                        this._animationIndex++;
                        if (this._animationIndex >= this._iconArray.Length)
                        {
                            this._animationIndex = 0;
                        }

                        break;
                    }

                case TrayIconAnimationBehavior.RepeatReverse:
                    {
                        this._animationIndex--;
                        if (this._animationIndex <= 0)
                        {
                            this._animationIndex = this._iconArray.Length - 1;
                        }

                        break;
                    }

                // Example with three icons: the frames go 1, 2, then the index wraps to 0, and the
                // timer stops with the first icon showing.
                case TrayIconAnimationBehavior.StopAtEnd:
                    {
                        this._animationIndex++;
                        if (this._animationIndex >= this._iconArray.Length)
                        {
                            this._animationIndex = 0;
                            this._animationTimer.Stop();
                        }

                        break;
                    }

                // Example with three icons: the frames go 1, 2, then the index 3 is clamped back
                // to 2, and the timer stops on the last icon.
                case TrayIconAnimationBehavior.StopAtLast:
                    {
                        this._animationIndex++;
                        if (this._animationIndex >= this._iconArray.Length)
                        {
                            this._animationIndex = this._iconArray.Length - 1;
                            this._animationTimer.Stop();
                        }

                        break;
                    }

                case TrayIconAnimationBehavior.StopAtStart:
                    {
                        if (this._animationForward)
                        {
                            this._animationIndex++;
                            if (this._animationIndex >= this._iconArray.Length)
                            {
                                this._animationForward = false;
                                this._animationIndex--;
                            }
                        }
                        else
                        {
                            this._animationIndex--;
                            if (this._animationIndex <= 0)
                            {
                                this._animationForward = true;
                                this._animationIndex++;
                            }
                        }

                        break;
                    }
            }

            // An empty icon array makes this indexing throw on the first tick.
            this.TrayIcon.Icon = this._iconArray[this._animationIndex];
        }

        /// <summary>
        /// Configures the with the specified main window
        /// </summary>
        /// <param name="toastHost">The main window.</param>
        /// <param name="notifyIcon">The notify icon.</param>
        public void Configure(Window toastHost, NotifyIcon notifyIcon)
        {
            this.ToastHost = toastHost;
            // Every icon and menu method writes to this NotifyIcon, which MainWindow supplies when
            // the view model is imported.
            this.TrayIcon = notifyIcon;

            // Registers the menu entries and separators with TrayIconManager. The WinForms menu
            // itself is built in OnMenuChanged from the collection that manager passes.
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(10, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1i"), DisplayAboutDialog));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(30, TrayMenuItem.Separator, null));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(40, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1e"), DisplayHelp));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(70, TrayMenuItem.Separator, null));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(80, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1d"), LaunchNorlaLiaHistory));
        }

        private string GetResource(string key)
        {
            // Returns string.Empty while no localization service has been imported, so the tooltip
            // comparison then only matches an empty tooltip.
            if (this._localizationService != null)
            {
                object resourceObject = this._localizationService.GetLocalizedResource(string.Empty, "14.01_TaskbarActive_11");
                return resourceObject.ToString();
            }

            return string.Empty;
        }


        /// <summary>
        /// Launches the pelvovan care app, passing the relevant parameter based on the application state 
        /// </summary>
        public void LaunchMiteVelFromIconState()
        {
            // A tooltip that matches this localized text overrides the stored state, so the launch
            // opens the updates view whatever icon is showing.
            if (TrayIcon.Text == GetResource("14.01_TaskbarActive_11"))
            {
                _iconState = SystemStateIcon.UpdatesAreAvailable;
            }

            string state;
            // Example: after SetIcon(SecurityIssuesAreDetected, ...), a left click launches
            // NorlaLia.exe with "-security". NoSystemIssues and any unlisted state launch it with
            // an empty argument.
            switch (this._iconState)
            {
                case SystemStateIcon.PerformanceIssuesAreDetected:
                    state = CommandParamPerformance;
                    break;
                case SystemStateIcon.SecurityIssuesAreDetected:
                    state = CommandParamSecurity;
                    break;
                case SystemStateIcon.SystemSettingsHaveChanged:
                    state = CommandParamSystemSettings;
                    break;     
                case SystemStateIcon.NoSystemIssues:
                    state = string.Empty;
                    break;
                case SystemStateIcon.UpdatesAreAvailable:
                    state = CommandParamUpdates;
                    break;
                default:
                    state = string.Empty;
                    break;
            }

            this.LaunchMiteVel(state);
        }

        /// <summary>
        /// Launches pelvovan care application.
        /// </summary>
        /// <param name="cmdArg">The command argument.</param>
        private void LaunchMiteVel(string cmdArg)
        {
            // _launchApp is a MEF import, so it is null until composition has filled the field.
            this._launchApp.LaunchApplication(MiteVelApp, cmdArg);
        }

        /// <summary>
        /// Launches the PELVOVAN Care history page.
        /// </summary>
        private void LaunchNorlaLiaHistory()
        {
            LaunchMiteVel(CommandParamHistory);
        }

        /// <summary>
        /// Displays help.
        /// </summary>
        private static void DisplayHelp()
        {
            LaunchHelp help = new LaunchHelp();
            help.ShowHelp(0);
        }

        /// <summary>
        /// Displays the about dialog.
        /// </summary>
        private static void DisplayAboutDialog()
        {
            // Publishes an "ABOUT_VC" command on the cross-module channel; whichever subscriber
            // handles it shows the dialog.
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(
                new CrossPluginCommandXME()
            {
                Command = "ABOUT_VC"
            });
        }

        /// <summary>
        /// Callback for the Menu changed a 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnMenuChanged(object sender, TrayMenuItemCollection e)
        {
            // Reuse the tray icon's context menu
            ContextMenu menu = this.TrayIcon.ContextMenu;
            // Clears the old entries first, because the whole collection is added again on every
            // change.
            menu.MenuItems.Clear();

            // For each item in the collection recreate the menu.
            foreach (TrayMenuItem item in e.MenuItems)
            {
                // Each loop pass gets its own local, so each menu handler calls the ClickAction of
                // its own item rather than the last one.
                TrayMenuItem currentTrayMenu = item;

                // Add the item and get a reference to it.
                // wrap up the action, so it has updated information. 
                System.Windows.Forms.MenuItem newMenuItem = menu.MenuItems.Add(item.Text, (o, args) => currentTrayMenu.ClickAction());

                newMenuItem.Enabled = item.Enabled;
            }
        }

        /// <summary>
        /// Makes the toast visable.
        /// </summary>
        /// <param name="duration">The duration.</param>
        private void BeginToastAnimation(ToastDuration duration)
        {
            this._duration = duration;
            // Fades opacity from 0 to 1 over 500 ms. Because from is less than to, AnimateToast
            // starts the hide countdown when the fade-in completes.
            this.AnimateToast(0.0, 1.0, new TimeSpan(0, 0, 0, 0, 500));
        }

        /// <summary>
        /// Makes the toast invisable.
        /// </summary>
        /// <param name="sender">The toast timer.</param>
        /// <param name="e">The event args.</param>
        private void EndToastAnimation(object sender, EventArgs e)
        {
            // Stops the timer so this handler runs only once per toast.
            this._toastTimer.Stop();
            this.AnimateToast(1.0, 0.0, new TimeSpan(0, 0, 0, 0, 500));

            // Close is called right after the fade-out begins, without waiting for that animation
            // to finish.
            this.ToastHost.Close();
            // Releases the next toast thread waiting in DisplayToast. For an Indefinite toast this
            // runs only after RestartToastAnimation starts the timer, so later toasts wait until
            // then.
            _eventHandleNet.Set();
        }

        /// <summary>
        /// Animates the Toast
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="duration">Duration.</param>
        private void AnimateToast(double from, double to, TimeSpan duration)
        {
            DoubleAnimation animation = new DoubleAnimation(from, to, new Duration(duration));
            // Only a fade-in hooks StartHideTimer, so the fade-out in EndToastAnimation never
            // restarts the countdown.
            if (from < to)
            {
                animation.Completed += this.StartHideTimer;
            }

            this.ToastHost.BeginAnimation(UIElement.OpacityProperty, animation);
        }
        /// <summary>
        /// Enables the count down timer begin.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event args.</param>
        private void StartHideTimer(object sender, EventArgs eventArgs)
        {
            // An Indefinite toast stays visible and keeps the wait handle until
            // RestartToastAnimation is called.
            if (this._duration == ToastDuration.Indefinite)
            {
                return;
            }

            // The enum value is taken as seconds: a duration whose value is 5 gives a 5,000 ms
            // countdown before EndToastAnimation runs.
            this._toastTimer.Interval = 1000 * (int)this._duration;
            this._toastTimer.Start();
        }

        public void StopToastAnimation()
        {
            // Pauses the hide countdown. The toast stays open, and the wait handle stays held,
            // until the timer is started again.
            this._toastTimer.Stop();
        }

        public void RestartToastAnimation()
        {
            // Restarts the countdown at a fixed three seconds, whatever duration the toast was
            // shown with.
            this._toastTimer.Interval = 3000;
            this._toastTimer.Start();
        }

        /// <summary>
        /// Handles the auto check messages(tool tips&balloon) on tray icon
        /// </summary>
        /// <param name="o"></param>
        private void CheckForMessages(object o)
        {
            // Runs on a thread-pool thread from _messageTimer and publishes one message carrying
            // the single parameter "-autocheckmessage".
            string[] cmdParam = new[] { AUTOCHECKMESSAGE };

            var cmdLineParam = new CommandLineParametersXME
            {
                CommandLineParameters = cmdParam
            };

            CrossModuleCommunication<CommandLineParametersXME>.Publish(cmdLineParam);
        }

        /// <summary>
        /// Public because MainWindow calls it when rebuilding the RSOC timer on resume. A missing
        /// file, an empty node name or any exception all return defaultValue.
        /// </summary>
        public int GetIntervalTime(string nodeName, int defaultValue)
        {
            int messageInterval = defaultValue;

            try
            {
                // Configuration.xml is looked for in the application base directory, not in the
                // current working directory.
                var configFilename = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Configuration.xml";

                if (!string.IsNullOrEmpty(configFilename) && File.Exists(configFilename))
                {
                    if (!string.IsNullOrEmpty(nodeName))
                    {
                        messageInterval = ParseXML(configFilename, nodeName, defaultValue);
                    }
                }
            }
            catch
            {
                messageInterval = defaultValue;
            }
            return messageInterval;
        }

        private int ParseXML(string fileName, string nodeName, int defaultValue)
        {
            int messageInterval = defaultValue;

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the document cannot pull in external DTDs or entities while
                // loading.
                doc.XmlResolver = null;
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    try
                    {
                        XmlNode node = null;
                        XmlNode rootNode = null;

                        doc.Load(fileName);
                        rootNode = doc.DocumentElement;
                        // Walks the root's direct children in document order and stops at the
                        // first one whose name equals nodeName exactly, case included. The loop
                        // runs at most ChildNodes.Count times, so it ends even when no child
                        // matches.
                        node = rootNode.FirstChild;

                        bool firstnodeFound = false;

                        for (int i = 0; i < rootNode.ChildNodes.Count; i++)
                        {
                            if (node != null)
                            {
                                if (node.Name.Equals(nodeName))
                                {
                                    firstnodeFound = true;
                                    break;
                                }
                                else
                                {
                                    if (node.NextSibling != null)
                                    {
                                        node = node.NextSibling;
                                    }
                                }
                            }
                        }

                        // Example: <Config><RSOCCollectTimeInterval value="300000"/></Config>
                        // returns 300000. A missing value attribute leaves the default in place.
                        if (firstnodeFound && node != null && node.Attributes != null)
                        {
                            XmlAttribute attr = node.Attributes["value"];
                            if (attr != null)
                            {
                                string value = attr.Value;
                                // Non-numeric or out-of-range text throws here, and the catch
                                // below returns defaultValue instead.
                                messageInterval = Convert.ToInt32(value);
                            }
                        }
                        else
                        {
                            messageInterval = defaultValue;
                        }
                    }
                    catch (Exception)
                    {
                        messageInterval = defaultValue;
                    }
                }
            }
            catch
            {
                messageInterval = defaultValue;
            }

            return messageInterval;
        }

        #region Rsoc

        /// <summary>
        /// Handles the auto check messages(tool tips&balloon) on tray icon
        /// </summary>
        /// <param name="o"></param>
        public void CollectRSOCData(object o)
        {
            // Publishes "-rsoc" in the same way as CheckForMessages. It is public because
            // MainWindow passes it to the timer it rebuilds on resume.
            string[] cmdParam = new[] { RSOCCOLLECTPARAM };

            var cmdLineParam = new CommandLineParametersXME
            {
                CommandLineParameters = cmdParam
            };

            CrossModuleCommunication<CommandLineParametersXME>.Publish(cmdLineParam);
        }

        private void OpenVCWebServer()
        {
            object obj = null;

            try
            {
                // The process check and the launch run under one lock, so two callers in this
                // process cannot both see no server and both launch it.
                lock(_syncLaunchVCWebServer)
                {
                    // Check is VCWebServer is running or not. If it is not running then only launch.
                    if (!IsProcessRunning(VCWEBSERVER_NAME))
                    {
                        Type type = Type.GetTypeFromProgID("VCService.VCServiceObject");

                        if (type != null)
                        {
                            obj = Activator.CreateInstance(type);

                            if (obj != null)
                            {
                                string processFile = AppDomain.CurrentDomain.BaseDirectory.ToString();
                                // The server is expected in the application base directory, next
                                // to this program.
                                var commandLine = Path.Combine(processFile, "VCWebServer.exe");
                                object[] methodArgs = new object[2] { commandLine, "" };

                                // The COM service receives the full path and an empty second
                                // argument. Any failure here is swallowed by the empty catch.
                                type.InvokeMember("LaunchProgram",
                                    System.Reflection.BindingFlags.InvokeMethod, null, obj,
                                    methodArgs);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {
                if (obj != null)
                {
                    // Releases the COM object whether or not the launch succeeded.
                    Marshal.FinalReleaseComObject(obj);
                }
            }
        }

        /// <summary>
        /// Checks if the "VCWebServer is running or not"
        /// </summary>
        private bool IsProcessRunning(string processName)
        {
            bool returnValue = false;
            if (!string.IsNullOrEmpty(processName))
            {
                // The process name is given without ".exe". Any process of that name counts,
                // whichever user or session it runs in.
                Process[] miteVelBasePlusProcess = Process.GetProcessesByName(processName);
                if (miteVelBasePlusProcess.Length > 0)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
        #endregion

        #endregion
    }
}
