using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.UserAccountCheck;
using NorlaLia.Properties;
using NorlaLia.View;
using NorlaLia.Wcf;

namespace NorlaLia
{
    /// <summary>
    ///  This class initializes the Host process NorlaLia. It will Configure the host catalogs, 
    ///  PELVOVAN Care Toolkit components, localization service and validate is any other Host
    ///  instances are running.
    /// </summary>
    public class NorlaLiaBootstrapper : BaseBootstrapper
    {
        #region Fields

        /// <summary>
        /// The value is compared against AvailableFreeSpace in bytes, so despite the name this is a
        /// byte count: 52428800 bytes is 50 MB.
        /// </summary>
        private const int MINIMUM_FREE_HARDDRIVE_SPACE_MB = 52428800;
        private const string VCM_LANUCH_VCD_ARG = "launchvcd://";

        //Named event instance to be used for sending a signal that the shell host is ready to display the tiles
        private static EventWaitHandle eventHandleNet;

        private bool isFromVCM;

        #endregion Fields

        #region Constructor

        public NorlaLiaBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
            //to check whether from VCM by command argument
            if (base.CommandLineArguments != null && base.CommandLineArguments.Length > 0)
            {
                // The loop stops at the first matching argument; further arguments are not
                // examined.
                foreach (string arguemnt in commandLineArguments)
                {
                    string lowerArgument = arguemnt.ToLowerInvariant();
                    // The match is a case-insensitive substring test, so the marker may appear
                    // anywhere inside an argument, such as a URI with more text after it.
                    if (lowerArgument.Contains(NorlaLiaBootstrapper.VCM_LANUCH_VCD_ARG))
                    {
                        this.isFromVCM = true;
                        break;
                    }
                }
            }
        }

        #endregion Constructor

        #region Configuration

        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            aggregateCatalog.Catalogs.Add(
                new AssemblyCatalog(typeof(NorlaLiaBootstrapper).Assembly));

            AddSystemInfoCatalogs(aggregateCatalog);
        }

        private void AddSystemInfoCatalogs(AggregateCatalog aggregateCatalog)
        {
            try
            {
                //get path of SystemInfoPanel.dll
                string currentPath = AppDomain.CurrentDomain.BaseDirectory;
                currentPath = Path.Combine(currentPath, @"Libraries");
                currentPath = Path.Combine(currentPath, @"SystemInfoPanel.dll");

                if (File.Exists(currentPath))
                {
                    //load assembly for this dll
                    Assembly systemInfoPluginAssembly = Assembly.LoadFrom(currentPath);
                    if (systemInfoPluginAssembly != null)
                    {
                        //add a catalog with the plugins of system info.
                        AssemblyCatalog assemblyCatalog = new AssemblyCatalog(systemInfoPluginAssembly);
                        aggregateCatalog.Catalogs.Add(assemblyCatalog);
                    }
                }
            }
            catch (Exception exp)
            {
                this.Logger.Log("Add systemInfo catalogs failed: " + exp.Message, Category.Exception, Priority.High);
            }
        }

        protected override void ConfigureHost()
        {
            AppCore.HostProcess = VCHostProcess.NorlaLia;
            ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            ILocalizationSupport localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            localizationService.SetUICulture(new CultureInfo(localizationSupport.GetCurrentCultureName()));

            localizationService.AssignResourcesForPlugin(null, NorlaLia.Properties.Resources.ResourceManager);
            localizationService.LocalizationScope = LocalizationScope.TrayAndHelpMenuOnly;
            // The subscription is dispatched on the UI thread, so SignalHostReady runs there after
            // the plugins report that loading is done.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalHostReady, DispatchThread.UIThread);
        }

        private static void SignalHostReady(PluginLoadXME obj)
        {
            // This is a manual-reset named event, so once it is set it stays signalled for every
            // other process that opens it, until it is reset.
            eventHandleNet = new EventWaitHandle(false, EventResetMode.ManualReset, "norlaliastateevent");
            eventHandleNet.Set();
        }

        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();

            // WCF hosts open on a below-normal background thread so that startup does not block,
            // and the thread does not keep the process alive at exit.
            Thread oInitializationThread = new Thread(StartHosts);
            oInitializationThread.Priority = ThreadPriority.BelowNormal;
            oInitializationThread.Name = "PELVOVAN Shell Host Initialization Thread";
            oInitializationThread.IsBackground = true;
            oInitializationThread.Start();
        }

        /// <summary>
        /// Open Wcf services required by other PELVOVAN Care Host instances.
        /// </summary>
        private void StartHosts()
        {
            ProgressDataHost progressService = new ProgressDataHost();
            progressService.Open();

            //WCF Host process for PELVOVAN Care specific IPC communication.
            CrossProcessCommunicationHost wcfHost = new CrossProcessCommunicationHost();
            wcfHost.Open();
        }

        protected override Window CreateShell()
        {
            // Returning null means no shell window is created when the loader runs or disk space
            // is short.
            if (IsVCLoaderRunning())
            {
                //VCM is running now
                ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                MessageBox.Show(localizationService.GetLocalizedResource<string>(null, "11.10_Message_1"), localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.OK);
                return null;
            }

            // Check whether disk space is enough
            string driveLetter = Path.GetPathRoot(Assembly.GetExecutingAssembly().Location);
            if (driveLetter != null)
            {
                DriveInfo drv = new DriveInfo(driveLetter);
                long harddriveFreeSpace = drv.AvailableFreeSpace;
                if (harddriveFreeSpace < NorlaLiaBootstrapper.MINIMUM_FREE_HARDDRIVE_SPACE_MB)
                {
                    ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                    MessageBox.Show(
                        string.Format(localizationService.GetLocalizedResource<string>(null, "HDDSpaceNotEnoughRunVC"),
                                    (NorlaLiaBootstrapper.MINIMUM_FREE_HARDDRIVE_SPACE_MB-harddriveFreeSpace)/(1024 * 1024) + " MB"));
                    return null;
                }
            }
            
            //First, check whether to show IntroWindow
            if (!isFromVCM && IntroWindow.CanShowIntroWinodw())
            {
                IntroWindow introWindow = new IntroWindow();
                introWindow.ShowDialog();
            }

            return this.Container.GetExportedValue<MainWindow>();
        }

        /// <summary>
        /// Checks if other instances of the Host process are running are not and takes necessary action.
        /// </summary>
        protected override bool ValidateRunningHostProcesses()
        {
            bool isNewInstanceOfHostAllowed = true;
            bool isRunning = false;
            bool isGlobalRunning = false;
            bool isCreated = false;
            string[] args = Environment.GetCommandLineArgs();

            // Validate the named event may be null if there is any error in opening/creating the named event
            App._interProcessLocalEvent = GetEventHandle("Local_NorlaLia_Sync_Eevent", out isRunning);
            App._interProcessGlobalEvent = GetEventHandle("Global\\Inter_NorlaLia_Sync_Eevent", out isGlobalRunning);

            // Is this instance expected to halt all process, including a potentially running UI
            if (args.Length > 1 && args[1].ToLowerInvariant().Equals("/haltall"))
            {
                // Request to halt everything, but are there any running instances
                if (!isGlobalRunning)
                {
                    // No running app, so raise flag here, then terminate
                    if (App._interProcessGlobalEvent != null)
                    {
                        // The global event is manual-reset, so setting it wakes every instance
                        // blocked on it in HaltAllThreadStart.
                        App._interProcessGlobalEvent.Set();
                    }
                }
                // Terminate here
                Environment.Exit(0);
    }

            // When the local event already existed, the arguments are forwarded over WCF to the
            // running instance and this process then exits below.
            if (!isRunning)
            {
                //passing command line argunments to second instance
                isNewInstanceOfHostAllowed = false;

                args = Environment.GetCommandLineArgs();

                MiteVelToolkit.CrossProcessCommunication.CrossProcessCommunicationProxy wcfClient = new MiteVelToolkit.CrossProcessCommunication.CrossProcessCommunicationProxy();
                wcfClient.SendCommand(VCHostProcess.NorlaLia, args);
            }
            else
            {
                // Handle the Global version of the app
                if (!isGlobalRunning)
                {
                    // This is NOT a running instance, but a running UI instance is detected, not
                    // allow this startup
                    isCreated = true;
                    // A local event created here while the global one already existed means
                    // another session's instance is running, so this start is refused with a
                    // message.
                    isNewInstanceOfHostAllowed = false;
                }
            }

            // Validate that there is only a single running app at this point
            if (isCreated)
            {
                ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                string textToshow = localizationService.GetLocalizedResource<string>(null, "Error_Already_Running");
                MessageBox.Show(textToshow);
            }

            // Check if app already running
            if (!isNewInstanceOfHostAllowed)
            {
                Environment.Exit(0);
            }

            // Start up a monitor to halt all process
            HaltAllThreadStart();

            // Reached only when the instance is allowed, because every refusal calls
            // Environment.Exit first.
            return isNewInstanceOfHostAllowed;
        }

        /// <summary>
        /// 判断VCL程序是否正在运行
        /// </summary>
        private bool IsVCLoaderRunning()
        {
            bool bIsVCLoaderRunning = false;

            int iProcessCount = 0;
            // Matches by process name without the .exe extension, in any session visible to this
            // user.
            iProcessCount = Process.GetProcessesByName("VCLoader").Length;
            if (iProcessCount > 0)
            {
                bIsVCLoaderRunning = true;
            }

            return bIsVCLoaderRunning;
        }
        #endregion Configuration

        #region Halt all threads

        /// <summary>
        /// Start up a separate thread to monitor and halt.
        /// </summary>
        private void HaltAllThreadStart()
        {
            Thread haltAllThread = new Thread(() =>
            {
                if (App._interProcessGlobalEvent != null)
                {
                    // Run this monitoring thread
                    App._interProcessGlobalEvent.WaitOne();
                    // Invoke is synchronous and CloseMainWindow shows UI, so the call must run on
                    // the dispatcher thread.
                    AppCore.UIDispatcher.Invoke(new Action(() =>
                    {
                        // Signalled, request exit here
                        // Needs to be executed in UI thread
                        CloseMainWindow();
                    }),
                    System.Windows.Threading.DispatcherPriority.DataBind);
                }
            });

            haltAllThread.Priority = ThreadPriority.Normal;
            haltAllThread.IsBackground = true;
            // Start thread
            haltAllThread.Start();
        }

        /// <summary>
        /// Close NorlaLia main window
        /// </summary>
        private void CloseMainWindow()
        {
            //if the PELVOVAN care agent is working, show a message indicating that NorlaLia can only be exited when PELVOVAN care agent is finished
            if (MiteVelToolkit.ExternalStatus.ExternalStatus.IsExternalEXELaunched())
            {
                ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                string cannotExitmessage = (string)localizationService.GetLocalizedResource("", "02.03_Message_1");
                string cannotExitCaption = (string)localizationService.GetLocalizedResource("", "02.00_Logo_A");
                MessageBox.Show(cannotExitmessage, cannotExitCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // Otherwise just close
            else
            {
                Application.Current.Shutdown();
            }
        }

        #endregion

        /// <summary>
        /// Gets a named event handle and returns it to the caller
        /// </summary>
        private EventWaitHandle GetEventHandle(string ewhName, out bool isCreated)
        {
            EventWaitHandle ewh = null;

            // Need to validate that EventWaitHandle is pointing to the right locations 
            // for the app to work
            bool waitHandleCannotBeOpened = false;
            bool unauthorizedAccessException = false;
            // isCreated stays false on every path except a successful create in the first branch.
            isCreated = false;

            // Attempt to open EventWaitHandle if already created
            try
            {
                // Open
                ewh = EventWaitHandle.OpenExisting(ewhName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                waitHandleCannotBeOpened = true;
            }
            catch (UnauthorizedAccessException)
            {
                // Should only catch this error when a different uses created the EventWaitHandle
                unauthorizedAccessException = true;
            }

            // Get the security identifier of the world user
            // Admin needs to set via the WorldSid so all users can have access
            // If not done so, an "UnauthorizedAccessException will be thrown upon creation
            // by were any user
            SecurityIdentifier securityIdentifier =
        new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            IdentityReference identityReference = securityIdentifier.
        Translate(typeof(NTAccount));
            NTAccount verifiedUserAccount = identityReference as NTAccount;
            string userName = verifiedUserAccount.ToString();

            if (waitHandleCannotBeOpened)
            {
                try
                {
                    EventWaitHandleSecurity ewhSecurity = new EventWaitHandleSecurity();
                    EventWaitHandleAccessRule ewhRule;

                    // Deny everyone the ability to do things
                    ewhRule = new EventWaitHandleAccessRule(userName,
                                                            EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                                                          AccessControlType.Deny);
                    ewhSecurity.AddAccessRule(ewhRule);

                    // Allow the user to view/modify security
                    ewhRule = new EventWaitHandleAccessRule(userName,
                                                            EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions,
                                                          AccessControlType.Allow);
                    ewhSecurity.AddAccessRule(ewhRule);

                    // Create now, preset and open
                    ewh = new EventWaitHandle(false, EventResetMode.ManualReset, ewhName, out isCreated, ewhSecurity);
                }
                catch
                {
                    // Unable to create as well, so treat this app as though it does not exist already
                    // WAKE UP CALL: Error in calling this method, may be wrong permissions or user also 
                    // not permitted, or in Vista or Windows 7 with UAC has already denied entry
                    ewh = null;
                }
            }
            else if (unauthorizedAccessException)
            {
                try
                {
                    // Open with rights to read and change the permissions
                    ewh = EventWaitHandle.OpenExisting(ewhName,
                                                         EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);
                    // Get the current security settings
                    EventWaitHandleSecurity ewhSecurity = ewh.GetAccessControl();
                    EventWaitHandleAccessRule ewhRule;

                    // Remove the earlier deny permission for the current user
                    ewhRule = new EventWaitHandleAccessRule(userName,
                                                            EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                                                          AccessControlType.Deny);
                    ewhSecurity.RemoveAccessRule(ewhRule);

                    // Add in rule to allow the user full access
                    ewhRule = new EventWaitHandleAccessRule(userName,
                                                            EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                                                            AccessControlType.Allow);
                    ewhSecurity.AddAccessRule(ewhRule);

                    // Request change
                    ewh.SetAccessControl(ewhSecurity);

                    // Update the EventWaitHandle
                    ewh = EventWaitHandle.OpenExisting(ewhName);
                }
                catch (UnauthorizedAccessException)
                {
                    // For normal users, return nothing and have it fallback
                    ewh = null;
                }
                catch
                {
                }
            }

            // A null result means the event could be neither opened nor created; callers must
            // handle null.
            return ewh;
        }
    }
}
