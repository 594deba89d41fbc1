/*
 * Wires the update plugin into the host's publish/subscribe bus and starts WCF hosts, depending on
 * which host process it runs in. Initialize subscribes four handlers: command-line switches on the
 * GUI thread, system log-off on the IO thread, a query handler keyed by the plugin name, and a
 * plugin-load handler on a non-GUI thread. It then opens hosts for the VCAdmin or Service process.
 * The handlers do no update work themselves; each fetches an UpdateSoftwareManager or
 * UpdateVCAdminManager from the application service and calls it. Each command-line switch acts
 * only in one specific host process.
 */
using System;
using System.ComponentModel.Composition;
using MiteVelToolkit.Plugins;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Shared creation means MEF supplies a single instance, so IsPublishedInstall guards
    /// -keeptoinstall across every command-line event this instance receives.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ManageMyUpdateModuleInit : IModuleInit
    {
        #region IModuleInit Members

        public void Initialize()
        {
            IsInitialized = true;
            // Reset before subscribing so the first -keeptoinstall seen after initialization is
            // acted on.
            IsPublishedInstall = false;
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Subscribe(ParseCommandLine, MiteVelToolkit.App.DispatchThread.GUI);
            // The same event is handled twice on different threads. ParseCommandLine blanks only
            // the switches it consumes and never -systemlogoff, so this handler still finds that
            // switch.
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Subscribe(OnSystemLogOff, MiteVelToolkit.App.DispatchThread.IO);
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.QueryMiteVelSelfUpdateXME>
                .SubscribeForQuery(Constants.PLUGIN_NAME, QuerySelfUpdateAvailable);
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.PluginLoadXME>.Subscribe(OnPluginsLoadedAndInitialized, MiteVelToolkit.App.DispatchThread.NonGUI);
            // VCAdmin and Service are separate values of HostProcess, so a process starts at most
            // one of the two host groups.
            if (MiteVelToolkit.App.AppCore.AppCore.HostProcess == MiteVelToolkit.App.VCHostProcess.VCAdmin)
            {
                StartVCAdminUpdateHosts();
            }

            if (MiteVelToolkit.App.AppCore.AppCore.HostProcess == MiteVelToolkit.App.VCHostProcess.Service)
            {
                StartUpdateDataHost();
            }
        }

        public void ConfigureLocalization()
        {
        }

        /// <summary>
        /// Acts only in the Service process, and only for a load event with no target that reports
        /// initialization; any other plugin-load event is ignored. For example, EventTarget "X"
        /// returns at once, and an empty target with InitializedEvent false also returns.
        /// </summary>
        private void OnPluginsLoadedAndInitialized(MiteVelToolkit.PubSub.PluginLoadXME obj)
        {
            if (MiteVelToolkit.App.AppCore.AppCore.HostProcess == MiteVelToolkit.App.VCHostProcess.Service)
            {
                if (!String.IsNullOrEmpty(obj.EventTarget) || !obj.InitializedEvent)
                {
                    return;
                }

                UpdateSoftwareManager softwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                softwareManager.GetAvailableSelfUpdate();
            }
        }

        #endregion

        #region handle wcf hosts

        public bool IsInitialized { get; set; }

        #region helper functions
        /// <summary>
        /// The host is opened before it is registered under the plugin name, so a registered host
        /// has already been opened.
        /// </summary>
        private void StartVCAdminUpdateHosts()
        {
            UpdateManagerVCAdminHost updateManagerVCAdminHost = new UpdateManagerVCAdminHost();
            updateManagerVCAdminHost.Open();
            MiteVelToolkit.App.AppCore.AppCore.WcfHosts.RegisterHost(Constants.PLUGIN_NAME, updateManagerVCAdminHost);
        }

        /// <summary>
        /// Both hosts are opened and registered under the same plugin name, the status host first
        /// and then the event host.
        /// </summary>
        private void StartUpdateDataHost()
        {
            UpdateStatusHost vauDataHost = new UpdateStatusHost();
            vauDataHost.Open();
            MiteVelToolkit.App.AppCore.AppCore.WcfHosts.RegisterHost(Constants.PLUGIN_NAME, vauDataHost);

            UpdateEventHost updateEventHost = new UpdateEventHost();
            updateEventHost.Open();
            MiteVelToolkit.App.AppCore.AppCore.WcfHosts.RegisterHost(Constants.PLUGIN_NAME, updateEventHost);
        }
        #endregion

        /// <summary>
        /// Checks every argument case-insensitively, and several switches in one array each run in
        /// turn. A `continue` inside the switch skips to the next argument when the process is the
        /// wrong one. -autoupdate, -keeptoinstall, -vssurunning and -vssuobjectcreate act only in
        /// VCUI; the others act only in Service.
        /// </summary>
        private void ParseCommandLine(MiteVelToolkit.PubSub.CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string param = xme.CommandLineParameters[i];
                switch (param.ToLowerInvariant())
                {
                    case "-autoupdate":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.VCUI)
                        {
                            continue;
                        }
                        // Blanking the consumed entry in the shared array keeps any later reader
                        // of these parameters from acting on it again. Only the VCUI switches
                        // other than -keeptoinstall are blanked this way.
                        xme.CommandLineParameters[i] = string.Empty;
                        UpdateSoftwareManager autoUpdateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        autoUpdateSoftwareManager.AutoUpdateSoftwares();
                        break;
                    case "-keeptoinstall":
                        // -keeptoinstall is not blanked. Instead, once IsPublishedInstall is true,
                        // a duplicate argument or any later event skips it. The flag is set before
                        // the call, so the call is not retried even if ContinueToInstallUpdates
                        // throws.
                        if ((MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.VCUI) || IsPublishedInstall)
                        {
                            continue;
                        }
                        IsPublishedInstall = true;
                        UpdateSoftwareManager contiUpdateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        contiUpdateSoftwareManager.ContinueToInstallUpdates();
                        break;
                    case "-vssurunning":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.VCUI)
                        {
                            continue;
                        }
                        xme.CommandLineParameters[i] = string.Empty;
                        UpdateSoftwareManager vSSUpdateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        // -vssurunning passes true and -vssuobjectcreate passes false; apart from
                        // that argument the two switches take the same path.
                        vSSUpdateSoftwareManager.StartVSSUUpdate(true);
                        break;
                    case "-vssuobjectcreate":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.VCUI)
                        {
                            continue;
                        }
                        xme.CommandLineParameters[i] = string.Empty;
                        UpdateSoftwareManager vSSUCreateUpdateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        vSSUCreateUpdateSoftwareManager.StartVSSUUpdate(false);
                        break;
                    case "-selfmanualupdate":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.Service)
                        {
                            continue;
                        }
                        UpdateSoftwareManager selfUpdateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        selfUpdateSoftwareManager.DownloadAndInstallSelfUpdate();
                        break;
                    case "-restartlaterprompt":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.Service)
                        {
                            continue;
                        }
                        UpdateSoftwareManager promptUpdateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        promptUpdateSoftwareManager.ShowRebootOrShutdownDlg();
                        break;
                    case "-vccheckupdate":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.Service)
                        {
                            continue;
                        }
                        UpdateSoftwareManager vSSUpdateCheckUpdateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        vSSUpdateCheckUpdateSoftwareManager.GetAvailableUpdates();
                        break;
                    case "-selfupdatecheck":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess != MiteVelToolkit.App.VCHostProcess.Service)
                            continue;
                        UpdateSoftwareManager updateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        updateSoftwareManager.GetAvailableSelfUpdate();

                        break;
                }
            }
        }

        /// <summary>
        /// Answers by EventTarget. "SelfUpdateAvailable" returns GetSelfUpdate as it stands.
        /// "CheckingSelfUpdate" and "RestartLaterPrompt" return a bool. Any other target returns
        /// false.
        /// </summary>
        private object QuerySelfUpdateAvailable(MiteVelToolkit.PubSub.QueryMiteVelSelfUpdateXME config)
        {
            var needReturn = false;
            UpdateSoftwareManager updateSoftwareManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();

            switch (config.EventTarget)
            {
                case "SelfUpdateAvailable":
                    return updateSoftwareManager.GetSelfUpdate;
                case "CheckingSelfUpdate":
                    try
                    {
                        // A 1 ms timeout polls the handle without blocking the caller. If the
                        // handle is signaled the answer is false; if it stays unsignaled the
                        // answer is true.
                        if (updateSoftwareManager.EventHandleNet.WaitOne(1, false))
                        {
                            needReturn = false;
                        }
                        else
                        {
                            needReturn = true;
                        }
                    }
                    catch
                    {
                        // Any exception from the wait, such as one from a disposed handle, is
                        // reported as false.
                        needReturn = false;
                    }
                    break;
                case "RestartLaterPrompt":
                    needReturn = updateSoftwareManager.RestartLaterPrompt;
                    break;
            }
            return needReturn;
        }

        /// <summary>
        /// Acts only in the VCAdmin process and calls UnRegistryEvent once for each -systemlogoff
        /// argument, so a duplicate argument calls it again.
        /// </summary>
        private void OnSystemLogOff(MiteVelToolkit.PubSub.CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string param = xme.CommandLineParameters[i];
                switch (param.ToLowerInvariant())
                {
                    case "-systemlogoff":
                        if (MiteVelToolkit.App.AppCore.AppCore.HostProcess == MiteVelToolkit.App.VCHostProcess.VCAdmin)
                        {
                            UpdateVCAdminManager adminManager = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<UpdateVCAdminManager>();
                            adminManager.UnRegistryEvent();
                        }
                        break;
                }
            }
        }

        public bool IsPublishedInstall { get; set; }
        #endregion
    }
}
