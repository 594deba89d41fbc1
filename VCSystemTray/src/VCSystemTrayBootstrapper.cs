/*
 * Starts the tray process: it registers for restart, sets the host type and UI culture, starts
 * cross-process communication on a background thread, and builds the main window from the
 * composition container. ValidateRunningHostProcesses uses two named events to keep one instance
 * per session, to pass a later launch's arguments to the running one, and to let a /haltall launch
 * stop instances. The /transformsettings and /launchbyvcloader switches run one-shot settings
 * migrations and then end the process. After plugins report loaded, a launch metric is logged and
 * the agent service is opened.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using System.ComponentModel.Composition.Hosting;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.APIs;
using VCSystemTray.Properties;
using System.Windows.Shell;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using System.ComponentModel.Composition.Primitives;
using MiteVelToolkit.CrossProcessCommunication;
using Microsoft.Win32;
using VCSystemTray.Wcf;
using System.IO;
using System.Reflection;
using System.Xml;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using VUAgentLib;

namespace VCSystemTray
{
    public class VCSystemTrayBootstrapper : BaseBootstrapper
    {
        /// <summary>
        /// Win32 call that asks Windows to relaunch the process with the given command line after a
        /// crash, hang or update restart. The flags choose which of those cases to exclude.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern uint RegisterApplicationRestart(string strCommandLine, RestartFlags restartFlag);

        /// <summary>
        /// Bit flags of the Win32 restart API, combined with OR; ZERO excludes no case.
        /// </summary>
        public enum RestartFlags
        {
            ZERO = 0,
            RESTART_NO_CRASH = 1,
            RESTART_NO_HANG = 2,
            RESTART_NO_PATCH = 4,
            RESTART_NO_REBOOT = 8
        }

        /// <summary>
        /// Key read by TransformSettings; its Options subkey is deleted after a successful
        /// migration.
        /// </summary>
        private const string MITEVEL_OPTION_KEY = @"SOFTWARE\Sony Corporation\PELVOVAN Care\Options";

        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        /// <summary>
        /// The path ends in a backslash, so relative names such as "Config\..." or "features.xml"
        /// are appended by plain concatenation after ExpandEnvironmentVariables.
        /// </summary>
        private const string VC_DATA_PATH = @"%Programdata%\Sony Corporation\PELVOVAN Care\";

        /// <summary>
        /// Lowercase literals written into the XML config files; Features.xml "Enabled" values are
        /// also compared against STR_TRUE.
        /// </summary>
        private const string STR_TRUE = "true";
        private const string STR_FALSE = "false";

        //SCCM Flag Name
        private const string NOTIFY_NEWINFO_ATREGULARINTERVALS = "NotifyNewInfoAtRegularIntervals";
        /// <summary>
        /// Element names that SaveUpdateSettingToVU looks up in the notification and update config
        /// files; SaveUpdateSetting also writes the two AUTO_INSTALL names.
        /// </summary>
        private const string NOTIFY_ONLYHIGHPRIORITYINFORMATION = "NotifyOnlyHighPriorityInformation";
        private const string AUTO_INSTALL_UPDATES = "AutoInstallUpdates";
        private const string AUTO_INSTALL_ONLY_CRITICAL_UPDATES = "AutoInstallOnlyCriticalUpdates";
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";
        /// <summary>
        /// Name of the attribute that holds each setting's value in the config XML, used both when
        /// reading and when writing.
        /// </summary>
        private const string VAULE = @"value";

        /// <summary>
        /// Command line passed to RegisterApplicationRestart in ConfigureHost.
        /// </summary>
        private const string RESTART_STR = "VCSystemTray";

        public VCSystemTrayBootstrapper(string[] commandLineArguments) : base(commandLineArguments)
        {
            // The help handler runs on the UI thread because it opens help windows; the launch
            // handler runs asynchronously.
            MiteVelToolkit.App.CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ShowHelpFromVC, DispatchThread.UI);
            MiteVelToolkit.App.CrossModuleCommunication<PluginLoadXME>.Subscribe(LogVCSystemTrayLaunch, DispatchThread.Async);
        }

        /// <summary>
        /// Acts only when both the initialized and loaded flags are set. The agent service is then
        /// opened on its own thread, so this handler does not block on it.
        /// </summary>
        void LogVCSystemTrayLaunch(PluginLoadXME obj)
        {
            if (obj.InitializedEvent == true && obj.LoadEvent == true)
            {
                MiteVelToolkit.Metrics.MetricsController.LogItem("MiteVelLaunch", "VCSystemTrayLaunch", "Start");
                OpenVCAgentServer();
            }
        }

        /// <summary>
        /// Assigned by StartHosts on its background thread.
        /// </summary>
        private IMetricsUploadController _metricsUploadController;

        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {

            // Adds the assembly that contains MainWindow, so that CreateShell can get that window
            // from the container.
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(VCSystemTray.View.MainWindow).Assembly));

        }

        /// <summary>
        /// Static field, so the named event handle stays referenced after SignalHostReady returns.
        /// The OS object lives only while some process holds a handle to it.
        /// </summary>
        static EventWaitHandle eventHandleNet;

        /// <summary>
        /// Registers for restart, marks this process as the tray host, and applies the culture that
        /// localization support reports. It then waits for the plugin-load message to signal
        /// readiness.
        /// </summary>
        protected override void ConfigureHost()
        {
            //register restart 
            RegisterApplicationRestart(VCSystemTrayBootstrapper.RESTART_STR, RestartFlags.ZERO);

            AppCore.HostProcess = VCHostProcess.TRAY;

            var localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            var localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            localizationService.SetUICulture(new CultureInfo(localizationSupport.GetCurrentCultureName()));
            localizationService.AssignResourcesForPlugin(null, Resources.ResourceManager);
            localizationService.LocalizationScope = LocalizationScope.Manual;

            MiteVelToolkit.App.CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalHostReady, DispatchThread.Async);
        }

        /// <summary>
        /// Creates or opens the manual-reset event "vcsystemtraystateevent" and sets it. A
        /// manual-reset event stays signaled, so a waiter that starts later still sees the ready
        /// state. Each PluginLoadXME message replaces the handle in the field.
        /// </summary>
        private static void SignalHostReady(PluginLoadXME obj)
        {
            eventHandleNet = new EventWaitHandle(false, EventResetMode.ManualReset, "vcsystemtraystateevent");
            eventHandleNet.Set();
        }

        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();

            // The log name is set after the base services are configured.
            Logger.SetLogName("VCSystemTray.log");

            // A background thread at below-normal priority starts the hosts without holding up the
            // UI, and it does not keep the process alive at exit.
            Thread startHostThread = new Thread(StartHosts) { Priority = System.Threading.ThreadPriority.BelowNormal, Name = "PELVOVAN SystemTray Initialization Thread", IsBackground = true };
            startHostThread.Start();
        }

        private void StartHosts()
        {
            _metricsUploadController = new MetricsUploadController();

            CrossProcessCommunicationHost host = new CrossProcessCommunicationHost();
            host.Open();
        }

        private void OpenVCAgentServer()
        {
            // The lambda catches every exception. An unhandled exception on any thread would end
            // the whole process, so a failure to open the agent service is ignored instead.
            Thread openVCAgentServerThread = new Thread(() =>
                {
                    try
                    {
                        LaunchProcess launchProcess = new LaunchProcess();
                        launchProcess.OpenVCAgentServic();
                    }
                    catch { }
                }
            )
            { Priority = System.Threading.ThreadPriority.Normal, Name = "PELVOVAN SystemTray Open VCAgent Thread", IsBackground = true };
            openVCAgentServerThread.Start();
        }

        protected override System.Windows.Window CreateShell()
        {
            Logger.Log("Application Command Line Parameters:", MiteVelToolkit.Logger.Category.General, MiteVelToolkit.Logger.Priority.Low);
            // The guard is needed because Aggregate throws on an empty sequence. For example,
            // {"/a", "/b"} is logged as "/a /b".
            if (CommandLineArguments != null && CommandLineArguments.Length > 0)
            {
                Logger.Log(CommandLineArguments.Aggregate((sentence, next) => sentence + " " + next), MiteVelToolkit.Logger.Category.General, MiteVelToolkit.Logger.Priority.Medium);
            }

            // The window comes from the container populated in ConfigureHostCatalogs. Hooking Exit
            // makes its AppClosing handler run when the application ends.
            var mainWindow = Container.GetExportedValue<VCSystemTray.View.MainWindow>();
            Application.Current.Exit += mainWindow.AppClosing;

            return mainWindow;
        }

        /// <summary>
        /// Decides whether this process becomes the instance. A /haltall launch signals the global
        /// event and exits. A second launch in the same session forwards its arguments and exits.
        /// Only the first instance goes on to start the halt waiter and check the migration
        /// switches. Every path that would return false calls Environment.Exit first, so a return
        /// always yields true.
        /// </summary>
        protected override bool ValidateRunningHostProcesses()
        {
            bool result = true;

            bool bEWHCurrentUserCreated = false;
            bool bEWHGlobalCreated = false;

            // GetCommandLineArgs puts the executable path at index 0, so args[1] is the first real
            // switch.
            string[] args = Environment.GetCommandLineArgs();

            // The global event is obtained first, so that a /haltall launch can reach instances
            // waiting on it in any session.
            App._interProcessGlobalEvent = GetEventHandle("Global\\VCSystemTray_Snyc_Event", ref bEWHGlobalCreated);
            if ((args.Length > 1) && args[1].ToLowerInvariant().Equals("/haltall"))
            {
                // The event is set only if it already existed. If this call had just created it,
                // no instance would be waiting on it.
                if (bEWHGlobalCreated == false)
                {
                    if (App._interProcessGlobalEvent != null)
                    {
                        App._interProcessGlobalEvent.Set();
                    }
                }

                Environment.Exit(0);
            }

            // Without the "Global\" prefix the name is per session, which limits the app to one
            // instance per user session.
            App._interProcessEvent = GetEventHandle("VCSystemTray_Snyc_Event", ref bEWHCurrentUserCreated);

            // isCreated is false whenever this call did not create the event: when an existing
            // event was opened, and also when creating or opening it failed. In each case the
            // arguments are forwarded and this process exits.
            if (bEWHCurrentUserCreated == false)
            {
                result = false;

                var communicationProxy = new CrossProcessCommunicationProxy();
                communicationProxy.SendCommand(VCHostProcess.TRAY, args);

                Environment.Exit(0);
            }

            // Only the first instance in a session gets here, and it starts waiting on the global
            // event.
            HaltAllThreadStart();

            // May end the process if a migration switch is present.
            TransformSettings(args);

            return result;
        }

        /// <summary>
        /// Blocks a thread on the global event until a /haltall launch sets it. Shutdown is then
        /// invoked through the UI dispatcher, because the Application must be shut down on its own
        /// thread.
        /// </summary>
        private void HaltAllThreadStart()
        {
            Thread openVCAgentServerThread = new Thread(() =>
            {
                // The handle is null when GetEventHandle could not obtain the global event; then
                // no waiter is started and /haltall cannot stop this instance.
                if (App._interProcessGlobalEvent != null)
                {
                    App._interProcessGlobalEvent.WaitOne();
                    Action shutdown = () => { Application.Current.Shutdown(); };
                    AppCore.UIDispatcher.Invoke(shutdown);
                }
            })
            { Priority = ThreadPriority.Normal };

            openVCAgentServerThread.Start();
        }

        /// <summary>
        /// Opens or creates a named manual-reset event and reports through isCreated whether this
        /// call created it. It returns null when the event can neither be created nor reopened
        /// after an access denial.
        /// </summary>
        private static EventWaitHandle GetEventHandle(string ewhName, ref bool isCreated)
        {
            EventWaitHandle ewh = null;
            bool noEWH = false;
            bool noAccess = false;
            bool ewhCreated = false;
            try
            {
                // Opens with default rights. A missing event raises
                // WaitHandleCannotBeOpenedException, and an ACL that denies those rights raises
                // UnauthorizedAccessException.
                ewh = EventWaitHandle.OpenExisting(ewhName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                noEWH = true;
            }
            catch (UnauthorizedAccessException)
            {
                noAccess = true;
            }

            // Resolves the well-known world SID (Everyone) to an account name, which the access
            // rules below take as a string.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            NTAccount account = sid.Translate(typeof(NTAccount)) as NTAccount;
            string sAccount = account.ToString();

            if (noEWH)
            {
                try
                {
                    EventWaitHandleSecurity newSecurity = new EventWaitHandleSecurity();
                    // A new event denies Everyone the Modify and Synchronize rights but allows
                    // ReadPermissions and ChangePermissions. A later default open therefore fails
                    // with access denied, while the noAccess branch can still read and rewrite the
                    // ACL. The creating process keeps the handle the constructor returns.
                    EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(sAccount, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
                    newSecurity.AddAccessRule(rule);

                    rule = new EventWaitHandleAccessRule(sAccount, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions, AccessControlType.Allow);
                    newSecurity.AddAccessRule(rule);

                    ewh = new EventWaitHandle(false, EventResetMode.ManualReset, ewhName, out ewhCreated, newSecurity);
                }
                catch
                {
                    ewh = null;
                }
            }
            else if (noAccess)
            {
                try
                {
                    // Opens with only permission rights and replaces Everyone's deny with an allow
                    // for Modify and Synchronize. It writes the ACL back and reopens with default
                    // rights. After the first rewrite, later instances succeed on the first
                    // OpenExisting.
                    ewh = EventWaitHandle.OpenExisting(ewhName, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);
                    EventWaitHandleSecurity ewhSecurity = ewh.GetAccessControl();

                    EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(sAccount, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
                    ewhSecurity.RemoveAccessRule(rule);

                    rule = new EventWaitHandleAccessRule(sAccount, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                    ewhSecurity.AddAccessRule(rule);

                    ewh.SetAccessControl(ewhSecurity);

                    ewh = EventWaitHandle.OpenExisting(ewhName);
                }
                catch (UnauthorizedAccessException)
                {
                    // Access still denied gives null. Any other exception is swallowed, and ewh
                    // keeps whatever the last successful open returned.
                    ewh = null;
                }
                catch
                {
                }
            }

            // True only when the event was created in the noEWH branch.
            isCreated = ewhCreated;
            return ewh;
        }

        /// <summary>
        /// Scans all arguments. The first migration switch found does its work and ends the
        /// process, so later arguments are never processed.
        /// </summary>
        private void TransformSettings(string[] args)
        {
            foreach (var item in args)
            {
                //VCAgent use /TransformSettings launch VCSysTray
                if (item.ToLowerInvariant().Equals("/transformsettings"))
                {
                    // The features copy runs before the registry is read, so it happens even when
                    // the Options key is absent.
                    CopyFeaturesXml();

                    try
                    {
                        // Read-only open that returns null when the key is absent; then nothing is
                        // migrated, but the process still exits below.
                        RegistryKey optionsKey = Registry.LocalMachine.OpenSubKey(MITEVEL_OPTION_KEY, false);
                        if (optionsKey != null)
                        {
                            string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                            // vcDataPath ends in a backslash, so this gives ...\PELVOVAN Care\Config.
                            string strConfigPath = vcDataPath + "Config";
                            // Ensures the Config folder exists, so the template copies into
                            // Config\ in each Save method can succeed.
                            if (!Directory.Exists(strConfigPath))
                            {
                                Directory.CreateDirectory(strConfigPath);
                            }
                            // Each Save method catches its own exceptions, so one failing does not
                            // stop the ones after it or the key deletion.
                            SaveUpdateSetting(optionsKey, @"Config\UpdateSetting.config");
                            SaveOCCSetting(optionsKey, @"Config\OneClickCareSetting.config");
                            SaveSystemTuneSetting(optionsKey, @"Config\SystemTuneupSetting.config");
                            SaveMetricsSetting(optionsKey, @"Config\MetricsSetting.config");
                            SaveAdvanceSetting(optionsKey, @"Config\HDDSetting.config");
                            optionsKey.Close();

                            // Deleting Options after migration means a later run finds no key and
                            // migrates nothing. DeleteSubKey throws if Options has child keys, and
                            // the catch below then skips the deletion.
                            RegistryKey vcKey = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true);
                            if (vcKey != null)
                            {
                                vcKey.DeleteSubKey("Options");
                                vcKey.Close();
                            }
                        }
                    }
                    catch { }

                    // Runs whether or not the migration succeeded.
                    Environment.Exit(0);
                }
                else if (item.ToLowerInvariant().Equals("/launchbyvcloader"))
                {
                    // Pushes config-file settings to the agent COM object, then ends the process.
                    SaveUpdateSettingToVU();

                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Replaces features.xml in the data folder with the copy in the language folder. If the
        /// source is missing, the old file is still deleted and none is left. All exceptions are
        /// swallowed.
        /// </summary>
        private void CopyFeaturesXml()
        {
            try
            {
                string dataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                string newFeaturesFile = dataPath + "features.xml";

                if (File.Exists(newFeaturesFile))
                {
                    File.Delete(newFeaturesFile);
                }

                ILocalizationSupport localizationSupport = new LocalizationSupport();
                string strLangPath = localizationSupport.GetLangPath() + "\\features.xml";
                if (File.Exists(strLangPath))
                {
                    File.Copy(strLangPath, newFeaturesFile);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A missing registry value is read as "-1". The two download values are used only when
        /// both exist, and the check value is used on its own. Results: DLCritical/DLRecommend
        /// "0"/"0" gives auto-install false and only-critical false; "1"/"0" gives true and true;
        /// "1"/"1" gives true and false.
        /// </summary>
        private void SaveUpdateSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    object obj = rk.GetValue("DLCritical");
                    string updDLCritical = (obj == null) ? "-1" : obj.ToString();

                    obj = rk.GetValue("DLRecommend");
                    string updDLRecommend = (obj == null) ? "-1" : obj.ToString();

                    obj = rk.GetValue("OptionCheckForUpdates");
                    string optionCheckForUpdates = (obj == null) ? "-1" : obj.ToString();

                    bool hasUpdateSetting = false;
                    if ("-1" != updDLCritical && "-1" != updDLRecommend)
                    {
                        hasUpdateSetting = true;
                    }

                    bool hasCheckForUpdates = false;
                    if ("-1" != optionCheckForUpdates)
                    {
                        hasCheckForUpdates = true;
                    }

                    if (hasUpdateSetting || hasCheckForUpdates)
                    {
                        string dataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string updateConfigFile = dataPath + strConfig;

                        // The template is copied only when no config file exists, so an existing
                        // file is edited in place. If neither exists, SetConfigSetting cannot load
                        // a file and changes nothing.
                        if (!File.Exists(updateConfigFile))
                        {
                            ILocalizationSupport localizationSupport = new LocalizationSupport();
                            string sBasePath = localizationSupport.GetLangPath() + "\\";
                            if (File.Exists(sBasePath + strConfig))
                            {
                                File.Copy(sBasePath + strConfig, updateConfigFile);
                            }
                        }

                        if (hasUpdateSetting)
                        {
                            //AutoInstallUpdates
                            if ("0" == updDLCritical && "0" == updDLRecommend)
                            {
                                SetConfigSetting(updateConfigFile, AUTO_INSTALL_UPDATES, STR_FALSE);
                            }
                            else
                            {
                                SetConfigSetting(updateConfigFile, AUTO_INSTALL_UPDATES, STR_TRUE);
                            }

                            //AutoInstallOnlyCriticalUpdates
                            if ("1" == updDLCritical && "0" == updDLRecommend)
                            {
                                SetConfigSetting(updateConfigFile, AUTO_INSTALL_ONLY_CRITICAL_UPDATES, STR_TRUE);
                            }
                            else
                            {
                                SetConfigSetting(updateConfigFile, AUTO_INSTALL_ONLY_CRITICAL_UPDATES, STR_FALSE);
                            }
                        }

                        if (hasCheckForUpdates)
                        {
                            // "1" maps to true, and any other stored value, such as "0", maps to
                            // false.
                            if ("1" == optionCheckForUpdates)
                            {
                                SetConfigSetting(updateConfigFile, "MiteVelUpdates", STR_TRUE);
                            }
                            else
                            {
                                SetConfigSetting(updateConfigFile, "MiteVelUpdates", STR_FALSE);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Migrates scan scheduling and the monitor option. The four schedule values count only if
        /// all are present. OptionOneRunTime is unboxed as int, so a value stored as anything other
        /// than a DWORD throws and the catch skips the whole method.
        /// </summary>
        private void SaveOCCSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    object obj = rk.GetValue("OptionOneClick");
                    string strOption = (obj == null)?"-1": obj.ToString();

                    obj = rk.GetValue("OptionOneRun");
                    string strInterval = (obj == null)?"-1":obj.ToString();

                    obj = rk.GetValue("OptionOneRunDay");
                    string strDay = (obj == null)?"-1":obj.ToString();

                    obj = rk.GetValue("OptionOneRunTime");
                    int iTime = (obj == null)?-1:(int)obj;

                    obj = rk.GetValue("OptionPerfCare");
                    string strPerCare = (obj == null)?"-1":obj.ToString();

                    bool hasRunScanSetting = false;
                    if ("-1" != strOption && "-1" != strInterval
                        && "-1" != strDay && -1 != iTime)
                    {
                        hasRunScanSetting = true;
                    }

                    bool hasIntelCheck = false;
                    if ("-1" != strPerCare)
                    {
                        hasIntelCheck = true;
                    }

                    if (hasRunScanSetting || hasIntelCheck)
                    {
                        string dataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string configFilePath = dataPath + strConfig;

                        if (!File.Exists(configFilePath))
                        {
                            ILocalizationSupport localizationSupport = new LocalizationSupport();
                            string sBasePath = localizationSupport.GetLangPath() + "\\";
                            if (File.Exists(sBasePath + strConfig))
                            {
                                File.Copy(sBasePath + strConfig, configFilePath);
                            }
                        }

                        if (hasRunScanSetting)
                        {
                            //RunStatusCheck
                            if ("1" == strOption)
                            {
                                SetConfigSetting(configFilePath, "RunStatusCheck", STR_TRUE);
                            }
                            else
                            {
                                SetConfigSetting(configFilePath, "RunStatusCheck", STR_FALSE);
                            }
                            //OptionInterval
                            string strFrequency = string.Empty;
                            // Maps 0, 1 and 2 to the three frequencies; any other value writes an
                            // empty string.
                            switch (strInterval)
                            {
                                case "0":
                                    strFrequency = "Weekly";
                                    break;
                                case "1":
                                    strFrequency = "BiWeekly";
                                    break;
                                case "2":
                                    strFrequency = "Monthly";
                                    break;
                                default:
                                    break;
                            }
                            SetConfigSetting(configFilePath, "OptionInterval", strFrequency);
                            //OptionOneRunDay
                            SetConfigSetting(configFilePath, "OptionOneRunDay", strDay);
                            //OptionOneRunTime
                            SetConfigSetting(configFilePath, "OptionOneRunTime", ((iTime + 1) % 24).ToString());
                        }

                        if (hasIntelCheck)
                        {
                            //RunIntelMonitor
                            if ("1" == strPerCare)
                            {
                                SetConfigSetting(configFilePath, "RunIntelMonitor", STR_TRUE);
                            }
                            else
                            {
                                SetConfigSetting(configFilePath, "RunIntelMonitor", STR_FALSE);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the system-tuneup option, which the cast requires to be stored as an integer.
        /// </summary>
        private void SaveSystemTuneSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    object obj = rk.GetValue("OptionSystemCare");
                    if (obj != null)
                    {
                        int iSystemTuneSetting = (int)obj;
                        string sDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string sConfigPath = sDataPath + strConfig;

                        if (!File.Exists(sConfigPath))
                        {
                            ILocalizationSupport localizationSupport = new LocalizationSupport();
                            string sBasePath = localizationSupport.GetLangPath() + "\\";
                            if (File.Exists(sBasePath + strConfig))
                            {
                                File.Copy(sBasePath + strConfig, sConfigPath);
                            }
                        }

                        // Keeps only the low three bits: 13 (binary 1101) is written as 5.
                        SetConfigSetting(sConfigPath, "SystemTuneupOptions", (iSystemTuneSetting & 7).ToString());
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Metrics collection is set true only when the stored value is "1"; any other value sets
        /// it false.
        /// </summary>
        private void SaveMetricsSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    object obj = rk.GetValue("OptionMetric");
                    if (obj != null)
                    {
                        string sOptInPDMValue = obj.ToString();
                        string sDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string sConfigPath = sDataPath + strConfig;

                        if (!File.Exists(sConfigPath))
                        {
                            ILocalizationSupport localizationSupport = new LocalizationSupport();
                            string sBasePath = localizationSupport.GetLangPath() + "\\";
                            if (File.Exists(sBasePath + strConfig))
                            {
                                File.Copy(sBasePath + strConfig, sConfigPath);
                            }
                        }

                        if ("1" == sOptInPDMValue)
                        {
                            SetConfigSetting(sConfigPath, "EnableMetricsCollect", STR_TRUE);
                        }
                        else
                        {
                            SetConfigSetting(sConfigPath, "EnableMetricsCollect", STR_FALSE);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// "1" turns the advanced option on; any other present value turns it off, and a missing
        /// value leaves the file unchanged.
        /// </summary>
        private void SaveAdvanceSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    object obj = rk.GetValue("ShowAdvance");
                    if (obj != null)
                    {
                        string sShowAdvance = obj.ToString();
                        string sDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string sConfigPath = sDataPath + strConfig;

                        if (!File.Exists(sConfigPath))
                        {
                            ILocalizationSupport localizationSupport = new LocalizationSupport();
                            string sBasePath = localizationSupport.GetLangPath() + "\\";
                            if (File.Exists(sBasePath + strConfig))
                            {
                                File.Copy(sBasePath + strConfig, sConfigPath);
                            }
                        }

                        if ("1" == sShowAdvance)
                        {
                            SetConfigSetting(sConfigPath, "EnableAdvance", STR_TRUE);
                        }
                        else
                        {
                            SetConfigSetting(sConfigPath, "EnableAdvance", STR_FALSE);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Loads the file, starts at the first child of the root's first child, and walks its
        /// siblings for an element named strSettingNode. It then sets that element's "value"
        /// attribute and saves. Only that first group is searched. A missing file, missing element
        /// or missing attribute causes an exception that is caught, and the file is left unsaved.
        /// </summary>
        private void SetConfigSetting(string strConfigFile, string strSettingNode, string strValue)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs that the
            // file references.
            doc.XmlResolver = null;
            XmlNode node = null;

            try
            {
                doc.Load(strConfigFile);
                node = doc.DocumentElement.FirstChild.FirstChild;

                while (node != null)
                {
                    if (node.Name == strSettingNode)
                    {
                        break;
                    }
                    node = node.NextSibling;
                }

                XmlAttribute attrValue = node.Attributes[VAULE];
                attrValue.Value = strValue;
                doc.Save(strConfigFile);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Handles each argument that contains "/ShowHelp" (case-sensitive), split on '+'.
        /// "/ShowHelp+a.chm" opens the help file, and "/ShowHelp+a.chm+42" opens topic id 42. Any
        /// other number of parts is ignored.
        /// </summary>
        private void ShowHelpFromVC(CommandLineParametersXME xme)
        {
            var parameters = xme.CommandLineParameters;
            foreach (var parameter in parameters)
            {
                if (parameter.Contains("/ShowHelp"))
                {
                    var splits = parameter.Split(new char[] { '+' });
                    if (splits.Length == 2)
                    {
                        System.Windows.Forms.Help.ShowHelp(null, splits[1]);
                    }
                    else if (splits.Length == 3)
                    {
                        System.Windows.Forms.Help.ShowHelp(null, splits[1], HelpNavigator.TopicId, splits[2]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when Features.xml enables the ManageMyUpdate plugin. It reads the notification
        /// and update config files, using defaults for missing elements, and pushes each group
        /// whose file exists to a COM object. Any exception ends the method silently.
        /// </summary>
        private void SaveUpdateSettingToVU()
        {
            try
            {
                var localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                string sBasePath = AppDomain.CurrentDomain.BaseDirectory;
                // If GetLangPath returns a rooted path, Path.Combine discards the base directory.
                sBasePath = Path.Combine(sBasePath, localizationSupport.GetLangPath());
                sBasePath = Path.Combine(sBasePath, "Features.xml");

                bool IsExistMSU = false;
                if (File.Exists(sBasePath))
                {
                    var reader = new StreamReader(sBasePath);
                    var textReader = XmlReader.Create(reader);

                    while (textReader.Read())
                    {
                        // A Plugin node with no Name attribute, including an end tag, makes Equals
                        // throw on null; the catch clears the flag and reading continues.
                        if (textReader.Name == "Plugin")
                        {
                            try
                            {
                                string pluginName = textReader["Name"];
                                // A missing Enabled attribute becomes "False", which never equals
                                // the lowercase "true".
                                string pluginEnabled = textReader["Enabled"] ?? false.ToString();

                                if (pluginName.Equals("ManageMyUpdate") && pluginEnabled.Equals(STR_TRUE))
                                {
                                    IsExistMSU = true;
                                    break;
                                }
                            }
                            catch
                            {
                                IsExistMSU = false;
                            }
                        }
                    }

                    textReader.Close();
                    reader.Close();
                }

                if (!IsExistMSU)
                    return;

                string notifySettingFile = Environment.ExpandEnvironmentVariables(VC_DATA_PATH) + "Config\\NotificationSetting.config";
                string updSettingFile = Environment.ExpandEnvironmentVariables(VC_DATA_PATH) + "Config\\UpdateSetting.config";

                //NotificationSetting Default Value
                bool NotifyNewInfoAtRegularIntervals = true;
                bool NotifyOnlyHighPriorityInformation = false;

                //UpdateSetting Default Value
                bool AutoInstallUpdates = true;
                bool AutoInstallOnlyCriticalUpdates = false;
                bool EnableSelfUpdate = true;

                //IsExist Default Value
                bool IsExistNoti = false;
                bool IsExistUpd = false;

                //Read SCCM Value
                if (File.Exists(notifySettingFile))
                {
                    IsExistNoti = true;

                    var reader = new StreamReader(notifySettingFile);
                    var textReader = XmlReader.Create(reader);

                    while (textReader.Read())
                    {
                        // Skips non-element nodes, so end tags with the same names are not parsed.
                        if (textReader.NodeType != XmlNodeType.Element)
                            continue;

                        if (textReader.Name == NOTIFY_NEWINFO_ATREGULARINTERVALS)
                        {
                            string val = textReader[VAULE] ?? false.ToString();
                            // Boolean.Parse accepts "true" or "True" but throws on text such as
                            // "yes". The outer catch then ends the method before anything is
                            // pushed.
                            NotifyNewInfoAtRegularIntervals = Boolean.Parse(val);
                        }

                        if (textReader.Name == NOTIFY_ONLYHIGHPRIORITYINFORMATION)
                        {
                            string val = textReader[VAULE] ?? false.ToString();
                            NotifyOnlyHighPriorityInformation = Boolean.Parse(val);
                        }
                    }

                    textReader.Close();
                    reader.Close();
                }

                if (File.Exists(updSettingFile))
                {
                    IsExistUpd = true;

                    var reader = new StreamReader(updSettingFile);
                    var textReader = XmlReader.Create(reader);

                    while (textReader.Read())
                    {
                        if (textReader.NodeType != XmlNodeType.Element)
                            continue;

                        if (textReader.Name == AUTO_INSTALL_UPDATES)
                        {
                            string val = textReader[VAULE] ?? false.ToString();
                            AutoInstallUpdates = Boolean.Parse(val);
                        }

                        if (textReader.Name == AUTO_INSTALL_ONLY_CRITICAL_UPDATES)
                        {
                            string val = textReader[VAULE] ?? false.ToString();
                            AutoInstallOnlyCriticalUpdates = Boolean.Parse(val);
                        }

                        if (textReader.Name == ENABLE_SELF_UPDATE)
                        {
                            string val = textReader[VAULE] ?? false.ToString();
                            EnableSelfUpdate = Boolean.Parse(val);
                        }
                    }

                    reader.Close();
                    textReader.Close();
                }

               MiteVelObject obj = null;

                // The COM object is created from its CLSID only when at least one file was read,
                // and it is used only in the blocks below that are gated on the same flags.
                if (IsExistUpd || IsExistNoti)
                {
                    Type vuType = Type.GetTypeFromCLSID(new Guid("FF400668-95b6-41CA-922E-125E5482B0B7"));
                    obj = (VUAgentLib.MiteVelObject)Activator.CreateInstance(vuType);
                }

                if (IsExistNoti)
                {
                    obj.SetUpdateSetting((int)UpdateSettingType.NotifyNewInfoAtRegularIntervals, NotifyNewInfoAtRegularIntervals);
                    obj.SetUpdateSetting((int)UpdateSettingType.NotifyOnlyHighPriorityInformation, NotifyOnlyHighPriorityInformation);
                }

                if (IsExistUpd)
                {
                    obj.SetUpdateSetting((int)UpdateSettingType.AutoInstallUpdates, AutoInstallUpdates);
                    obj.SetUpdateSetting((int)UpdateSettingType.AutoInstallOnlyCriticalUpdates, AutoInstallOnlyCriticalUpdates);
                    obj.SetUpdateSetting((int)UpdateSettingType.EnableSelfUpdate, EnableSelfUpdate);
                }
            }
            catch { }
        }

    }
}
