using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.CrossProcessCommunication;
using ManageMyUpdateAPI.DataContract;
using ManageMyUpdateAPI.UpdateAPI;
using ManageMyUpdateBL.UpdateMechanism;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.APIs.PELVOVANUpdate;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using UpdateCheckAPI;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Manage My Update as the update page and the other plug-ins of a process see it (IUpdate). It
    /// checks the update agent and the self-heal catalog for updates itself, keeps the list and the
    /// user's ticks, and has the administrative service (UpdateVCAdminManager) download and install
    /// them; that service's reports come back through the update status and event services of the
    /// shell (UpdateStatusData, UpdateEventData), which hand them to this object. It also checks the
    /// suite's own update and keeps the restart the user put off.
    /// </summary>
    [Export]
    [Export(typeof(IUpdate))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UpdateSoftwareManager : IUpdate, IUpdateEventContract
    {
        /// <summary>The product's registry value that holds the restart or shutdown put off ("Restart", "ShutDown").</summary>
        private const string NEED_RESTART_OR_SHUTDOWN = "NeedRebootOrShutDown";

        private readonly object _sync = new object();
        private Utilities _utilities;
        private IUpdateMechanism _vuMechanism;
        private IUpdateMechanism _selfHealMechanism;
        private UpdateManagerVCAdminProxy _adminProxy;
        private List<UpdateSoftwareItem> _updateSoftware = new List<UpdateSoftwareItem>();
        private List<UpdateSoftwareItem> _softwareOriginal = new List<UpdateSoftwareItem>();
        private List<string> _selfhealList = new List<string>();
        private List<string> _vuList = new List<string>();
        private SelfUpdateStatus _selfUpdateStatus = SelfUpdateStatus.NotFound;
        private RestartShutDown _pendingRestart = RestartShutDown.None;
        private Action<bool> _onUpdateComplete;

        public UpdateSoftwareManager()
        {
            // Signalled while no check for the suite's own update runs; processes share it by name.
            EventHandleNet = new EventWaitHandle(true, EventResetMode.ManualReset, Constants.VC_CHECKING_SELF_UPDATE);
        }

        #region IUpdateEvents Members
        public event CheckUpdateSoftwareListsEventHandler CheckUpdateSoftwareListsEvent;
        public event InternetConnectionEventHandler OnInternetConnectionEvent;
        public event DownloadProgressEventHandler OnDownloadProgressEvent;
        public event DownloadRemainingTimeEventHandler OnDownloadRemainingTimeEvent;
        public event UpdateErrorEventHandler OnUpdateErrorEvent;
        public event UpdateSuccessedEventHandler OnUpdateSuccessedEvent;
        public event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;
        public event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;
        public event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;
        public event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;
        public event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;
        public event NotifyVUBusyEventHandler OnNotifyVUBusyEventHandler;
        public event NotifyWindowsUpdateBusyEventHandler OnNotifyWindowsUpdateBusyEventHandler;
        public event NotifyResumeUpdateEventHandler OnNotifyResumeUpdateEventHandler;
        public event NotifySelfUpdateEventHandler OnNotifySelfUpdateEventHandler;
        public event ChangeUpdateBtnStateWhileVSSUEventHandler OnChangeUpdateBtnStateWhileVSSUEventHandler;
        #endregion

        #region The update list
        public List<UpdateSoftwareItem> UpdateSoftware
        {
            get { return _updateSoftware; }
        }

        public List<UpdateSoftwareItem> SoftwareOriginal
        {
            get { return _softwareOriginal; }
        }

        /// <summary>
        /// The list as the last check left it, merged with what is new (the update page opens on
        /// it); the Gate's notice of automatic updates is taken back, since the user looks at them.
        /// </summary>
        public void GetAvailableUpdates(Action<bool> CheckUpdateComplete)
        {
            new Thread(() => Utility.RemoveAtoNoswNtfFormVG()) { IsBackground = true }.Start();
            CheckUpdateComplete(RefreshUpdates(false));
        }

        /// <summary>Asks the agent and the catalog again, whatever they answered before.</summary>
        public void CheckAndRefreshAvailableUpdates(Action<bool> onComplete)
        {
            onComplete(RefreshUpdates(true));
        }

        public bool AreUpdatesAvailable()
        {
            EnsureMechanisms();
            return _vuMechanism.AreUpdatesAvailable() || _selfHealMechanism.AreUpdatesAvailable();
        }

        /// <summary>
        /// The background check (-vccheckupdate): when the agent's interval has passed since the
        /// last one, the list is checked and, if it holds updates, the user is told; the notice
        /// opens the update page.
        /// </summary>
        public void GetAvailableUpdates()
        {
            if (Utility.IsRunningVAUUpdate(null) == 0 && RefreshUpdates(false) && _updateSoftware.Count > 0)
            {
                INotification notification = Service<INotification>();
                ILocalizationService localization = Service<ILocalizationService>();
                if (notification != null && localization != null)
                {
                    notification.NotifyUserAsync(true, localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "14.01_Notification_1"), "ViewManageMyUpdate");
                }
            }
        }

        /// <summary>
        /// Checks the agent (updates, new software) and the self-heal catalog, merges what they offer
        /// into the list (what they no longer offer expires, the suite's own item is left out), puts
        /// back the user's ticks and tells My Software which of its programs have updates.
        /// </summary>
        private bool RefreshUpdates(bool forceRefresh)
        {
            lock (_sync)
            {
                try
                {
                    EnsureMechanisms();
                    ILocalizationSupport support = Service<ILocalizationSupport>();
                    _vuMechanism.SetCurrentCultureName(support != null ? support.GetCurrentCultureName() : string.Empty);
                    List<UpdateSoftwareItem> updates = new List<UpdateSoftwareItem>();
                    _vuMechanism.GetAvailableUpdates(false, forceRefresh, ref updates);
                    List<UpdateSoftwareItem> patches = new List<UpdateSoftwareItem>();
                    _selfHealMechanism.GetAvailableUpdates(false, forceRefresh, ref patches);
                    _vuList = updates.Select(u => u.Id).ToList();
                    _selfhealList = patches.Select(p => p.Id).ToList();
                    updates.AddRange(patches);

                    _softwareOriginal = updates;
                    List<UpdateSoftwareItem> list = new List<UpdateSoftwareItem>(_updateSoftware);
                    Utility.AddItemToSoftwareList(updates, ref list);
                    Utility.RefreshSoftwareList(ref list);
                    Utility.GetUpdatesCheckStatus(ref list);
                    foreach (UpdateSoftwareItem item in list)
                    {
                        item.OnCheckedUpdateChange -= OnCheckedUpdateChange;
                        item.OnCheckedUpdateChange += OnCheckedUpdateChange;
                    }
                    _updateSoftware = list;
                    Utility.PublishUpdateInfoToMySoftware(list, true);

                    if (updates.Count == 0 && !CUpdateEnvironmentCheck.IsInternetAvailable() && OnInternetConnectionEvent != null)
                    {
                        OnInternetConnectionEvent(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Log(ex.Message);
                    return false;
                }
            }
            if (CheckUpdateSoftwareListsEvent != null)
            {
                CheckUpdateSoftwareListsEvent(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>The user's tick of an update is kept for the next check.</summary>
        private void OnCheckedUpdateChange(object sender, CheckedUpdateChangeEventArgs e)
        {
            Utility.SaveUpdateCheckStatus(e);
        }
        #endregion

        #region Download and install
        /// <summary>
        /// Downloads and installs the ticked updates of the list, unless Windows Update or the
        /// agent is busy or the disk lacks room; a broken download is continued if the user wants.
        /// onUpdateComplete gets whether all of them went through (with none ticked, at once).
        /// </summary>
        public void ExecuteUpdates(ref List<UpdateSoftwareItem> updates, Action<bool> onUpdateComplete)
        {
            List<UpdateSoftwareItem> selected = updates.Where(u => u.CheckedUpdate).ToList();
            bool resume;
            if (selected.Count == 0 || !CanUpdate(selected, out resume))
            {
                onUpdateComplete(selected.Count == 0);
                return;
            }
            _onUpdateComplete = onUpdateComplete;
            IUpdateVCAdminServiceContract admin = PrepareAdminService(false);
            if (resume)
            {
                admin.ResumeUpdateASoftware(ToContracts(selected));
            }
            else
            {
                admin.UpdateAllSoftware(ToContracts(selected));
            }
        }

        /// <summary>
        /// Follows the batch the administrative service runs, if there is one (its items are ticked
        /// in the list); otherwise runs the ticked updates of the list.
        /// </summary>
        public void GetUpdatesInProgress(ref List<UpdateSoftwareItem> updateInProgress, Action<bool> CheckUpdateComplete)
        {
            List<UpdateSoftwareItemContract> running = new List<UpdateSoftwareItemContract>();
            List<string> selfheal = new List<string>();
            List<string> vu = new List<string>();
            if (AdminService().GetUpdatesInProgress(ref running, ref selfheal, ref vu) && running.Count > 0)
            {
                _onUpdateComplete = CheckUpdateComplete;
                foreach (UpdateSoftwareItem item in _updateSoftware.Where(u => running.Any(r => r.Id == u.Id)))
                {
                    item.CheckedUpdate = true;
                }
                return;
            }
            ExecuteUpdates(ref updateInProgress, CheckUpdateComplete);
        }

        /// <summary>
        /// Installs one update; one the user installs himself (IsManualUpdate) is downloaded and its
        /// folder opened.
        /// </summary>
        public void InstallSoftwareItemAsync(ref UpdateSoftwareItem softwareItem, Action<bool> CheckInstallComplete)
        {
            List<UpdateSoftwareItem> selected = new List<UpdateSoftwareItem> { softwareItem };
            bool resume;
            if (!CanUpdate(selected, out resume))
            {
                CheckInstallComplete(false);
                return;
            }
            _onUpdateComplete = CheckInstallComplete;
            PrepareAdminService(false).ManualUpateASoftware(ToContracts(selected), softwareItem.IsManualUpdate);
        }

        public void AbortUpdates(Action<bool> onAbortComplete)
        {
            AdminService().AbortUpdates(true);
            onAbortComplete(true);
        }

        public bool IsUpdateAlreadyRunning
        {
            get { return AdminService().IsUpdateRunning(); }
        }

        /// <summary>
        /// The automatic run (-autoupdate): the administrative service installs, as the settings
        /// allow, the agent's automatic updates and the week's self-heal patches.
        /// </summary>
        public void AutoUpdateSoftwares()
        {
            PrepareAdminService(true).AutoUpdateSoftwares();
        }

        /// <summary>
        /// After the restart an update needed (-keeptoinstall, from the scheduled task): the task
        /// goes, and the updates still ticked are installed.
        /// </summary>
        public void ContinueToInstallUpdates()
        {
            Utility.DeleteTaskscheduler();
            RefreshUpdates(false);
            List<UpdateSoftwareItem> updates = _updateSoftware;
            ExecuteUpdates(ref updates, bComplete => { });
        }

        /// <summary>
        /// While the agent updates itself (-vssurunning; with -vssuobjectcreate the agent's object is
        /// created and asked whether it does), the update page's buttons are off; afterwards they
        /// come back and the list is checked again.
        /// </summary>
        public void StartVSSUUpdate(bool vssuRunning)
        {
            if (!vssuRunning && !Utility.IsVUBusy())
            {
                return;
            }
            new Thread(() =>
            {
                ChangeUpdateBtnStateWhileVSSU(true);
                while (Utility.IsVUBusy())
                {
                    Thread.Sleep(1000);
                }
                ChangeUpdateBtnStateWhileVSSU(false);
                RefreshUpdates(true);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Windows Update, the agent and the disk must allow the updates; resume says whether a
        /// broken download of them is to be continued.
        /// </summary>
        private bool CanUpdate(List<UpdateSoftwareItem> updates, out bool resume)
        {
            resume = false;
            if (CUpdateEnvironmentCheck.IsWindowsUpdateBusy())
            {
                Raise(OnNotifyWindowsUpdateBusyEventHandler);
                return false;
            }
            if (Utility.IsVUBusy())
            {
                Raise(OnNotifyVUBusyEventHandler);
                return false;
            }
            if (!Utility.IsHDDSpaceEnough(Utility.GetTotalPatchSize(updates)))
            {
                Raise(OnNotifyHDDSpaceNotEnoughEvent);
                return false;
            }
            EnsureMechanisms();
            _vuMechanism.CheckForResumeBrokenDownload(updates, ref resume);
            if (resume && OnNotifyResumeUpdateEventHandler != null)
            {
                NotifyResumeUpdateEventArgs answer = new NotifyResumeUpdateEventArgs();
                OnNotifyResumeUpdateEventHandler(this, answer);
                resume = answer.Result == 1;
            }
            foreach (UpdateSoftwareItem item in updates)
            {
                item.Status.State = SoftwareUpdateState.Queued;
            }
            return true;
        }

        private List<UpdateSoftwareItemContract> ToContracts(List<UpdateSoftwareItem> updates)
        {
            List<UpdateSoftwareItemContract> contracts = new List<UpdateSoftwareItemContract>();
            Utility.CopySoftwareList(updates, ref contracts);
            return contracts;
        }

        /// <summary>The administrative service, with its mechanisms ready and the list of the last check.</summary>
        private IUpdateVCAdminServiceContract PrepareAdminService(bool automatic)
        {
            IUpdateVCAdminServiceContract admin = AdminService();
            admin.CreateConnectionPoint(automatic);
            admin.SetAvaliableUpdateList(_selfhealList, _vuList);
            admin.UpdateSoftware = ToContracts(_updateSoftware);
            return admin;
        }

        /// <summary>
        /// The administrative service: the one this process composed, if it serves it in process
        /// (an IUpdateVCAdminServiceContract export), else the administrative process's, started
        /// and reached over its pipe.
        /// </summary>
        private IUpdateVCAdminServiceContract AdminService()
        {
            IUpdateVCAdminServiceContract local = Service<IUpdateVCAdminServiceContract>();
            if (local != null)
            {
                return local;
            }
            lock (Utilities._syncLaunchVCAdmin)
            {
                if (_adminProxy == null || _adminProxy.State == CommunicationState.Faulted || _adminProxy.State == CommunicationState.Closed)
                {
                    Utility.LaunchVCAdmin();
                    UpdateManagerVCAdminProxy proxy = new UpdateManagerVCAdminProxy();
                    UpdateManagerVCAdminProxy.WaitForVCAdminEvent(ref proxy);
                    _adminProxy = proxy;
                }
                return _adminProxy;
            }
        }
        #endregion

        #region The suite's own update
        public SelfUpdateStatus GetSelfUpdate
        {
            get { return _selfUpdateStatus; }
        }

        /// <summary>Not signalled while a check for the suite's own update runs.</summary>
        public WaitHandle EventHandleNet { get; private set; }

        /// <summary>
        /// Asks the agent whether a new version of the suite is there (when the settings allow self
        /// updates); without an answer the status is NotFound, which lets the update page open.
        /// </summary>
        public void GetAvailableSelfUpdate()
        {
            ((EventWaitHandle)EventHandleNet).Reset();
            try
            {
                MiteVelSelfUpdate selfUpdate = new MiteVelSelfUpdate();
                bool found = new UpdateConfigSettingMgr().GetConfigSetting().EnableSelfUpdate && selfUpdate.GetAvailableSelfUpdate();
                selfUpdate.FreeVULibrary();
                _selfUpdateStatus = found ? SelfUpdateStatus.Found : SelfUpdateStatus.NotFound;
                if (found && OnNotifySelfUpdateEventHandler != null)
                {
                    OnNotifySelfUpdateEventHandler(this, new NotifySelfUpdateEventArgs { PropertyName = PropertyName.PROPERTY_SELF_UPDATE });
                }
            }
            catch (Exception ex)
            {
                _selfUpdateStatus = SelfUpdateStatus.Failed;
                Log(ex.Message);
            }
            finally
            {
                ((EventWaitHandle)EventHandleNet).Set();
            }
        }

        public void DownloadAndInstallSelfUpdate()
        {
            AdminService().DownloadAndInstallSelfUpdate();
        }
        #endregion

        #region Restart
        /// <summary>True while a restart or shutdown that an update needs is put off.</summary>
        public bool RestartLaterPrompt
        {
            get { return !string.IsNullOrEmpty(VCCommonFunc.GetRegistryValue(NEED_RESTART_OR_SHUTDOWN)); }
        }

        public void RestartComputer()
        {
            SystemInformationWrapper.RestartSystem();
        }

        public void ShutdownComputer()
        {
            try
            {
                Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), "/s /t 0") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        /// <summary>
        /// Keeps the restart or shutdown the user put off in the product's registry key (through the
        /// agent), where the pages find it; the ClearRegistry task removes it at the next start.
        /// </summary>
        public void RestartOrShutdownLater()
        {
            IHighPrivilegeCommonFunc commonFunc = Service<IHighPrivilegeCommonFunc>();
            if (commonFunc != null)
            {
                commonFunc.SetRegistryValue(NEED_RESTART_OR_SHUTDOWN, _pendingRestart == RestartShutDown.ShutDown ? "ShutDown" : "Restart");
            }
        }

        /// <summary>Asks again for the restart or shutdown that was put off (-restartlaterprompt).</summary>
        public void ShowRebootOrShutdownDlg()
        {
            string pending = VCCommonFunc.GetRegistryValue(NEED_RESTART_OR_SHUTDOWN);
            if (!string.IsNullOrEmpty(pending))
            {
                NotifyRebootOrShutdownEvent(pending == "ShutDown" ? RestartShutDown.ShutDown : RestartShutDown.Restart);
            }
        }
        #endregion

        #region IUpdateEventContract Members
        /// <summary>Asks whether to go on while on battery; 1 means yes.</summary>
        public int NotifyPowerCordNotPluginEvent()
        {
            PlugInPowerCordEventEventArgs answer = new PlugInPowerCordEventEventArgs();
            if (OnNotifyPlugInPowerCordEvent != null)
            {
                OnNotifyPlugInPowerCordEvent(this, answer);
            }
            return answer.Result;
        }

        /// <summary>
        /// Offers the restart or shutdown an update needs; with ticked updates still to install, a
        /// restart schedules the task that goes on with them (-keeptoinstall) after it.
        /// </summary>
        public void NotifyRebootOrShutdownEvent(RestartShutDown operation)
        {
            _pendingRestart = operation;
            if (operation == RestartShutDown.Restart && _updateSoftware.Any(u => u.CheckedUpdate && u.Status.State != SoftwareUpdateState.Installed))
            {
                Utility.CreateTaskscheduler(UpdateTaskSchedulerType.VuInstallTask);
            }
            if (OnNotifyShutdownRestartedNeededEvent != null)
            {
                OnNotifyShutdownRestartedNeededEvent(this, new ShutdownRestartedNeededEventArgs { RestartOrShutDown = operation });
            }
        }

        /// <summary>Patches were installed: the history has new entries.</summary>
        public void NotifySelfhealCompleteEvent()
        {
            Utility.PublishInstalledUpdate();
        }

        /// <summary>The batch ended; the one who started it learns whether all went through.</summary>
        public void NotifyUpdateCompleteEvent(bool updateSucceed)
        {
            Action<bool> onComplete = Interlocked.Exchange(ref _onUpdateComplete, null);
            if (onComplete != null)
            {
                onComplete(updateSucceed);
            }
            if (updateSucceed && OnUpdateSuccessedEvent != null)
            {
                OnUpdateSuccessedEvent(this, new PropertyChangedArgs { PropertyName = PropertyName.PROPERTY_UPDATE });
            }
        }

        /// <summary>error is a VAUCheckErrorType: why the batch could not run.</summary>
        public void NotifyUpdateErrorEvent(uint error)
        {
            switch ((VAUCheckErrorType)error)
            {
                case VAUCheckErrorType.VET_HDDSPACENOTENOUGH:
                    Raise(OnNotifyHDDSpaceNotEnoughEvent);
                    break;
                case VAUCheckErrorType.VET_NONETWORKCONNECT:
                    Raise(OnInternetConnectionEvent);
                    break;
                case VAUCheckErrorType.VET_WINDOWSUPDATEBUSY:
                    Raise(OnNotifyWindowsUpdateBusyEventHandler);
                    break;
            }
            if (OnUpdateErrorEvent != null)
            {
                OnUpdateErrorEvent(this, new UpdateErrorEventArgs { Error = error });
            }
        }

        /// <summary>
        /// The installed updates (IDs joined with commas) are marked so and the failed ones failed;
        /// the history and My Software learn of them.
        /// </summary>
        public void NotifyUIAfterInstallCompleted(string updtedSuccessfulList, string updatedFailedList)
        {
            string[] installed = (updtedSuccessfulList ?? string.Empty).Split(',');
            string[] failed = (updatedFailedList ?? string.Empty).Split(',');
            foreach (UpdateSoftwareItem item in _updateSoftware)
            {
                if (Utility.IsContainEPID(item.Id, installed))
                {
                    item.Status.State = SoftwareUpdateState.Installed;
                }
                else if (Utility.IsContainEPID(item.Id, failed))
                {
                    item.Status.State = SoftwareUpdateState.Failed;
                }
            }
            Utility.PublishInstalledUpdate();
            Utility.PublishUpdateInfoToMySoftware(_updateSoftware.Where(u => Utility.IsContainEPID(u.Id, installed)).ToList(), false);
            if (CheckUpdateSoftwareListsEvent != null)
            {
                CheckUpdateSoftwareListsEvent(this, EventArgs.Empty);
            }
        }

        public void GetSoftwareList(ref List<UpdateSoftwareItemContract> updates)
        {
            updates = ToContracts(_updateSoftware);
        }

        /// <summary>The restart was put off elsewhere (the tray's notice): it is kept as here.</summary>
        public void NotifyUIRestartOrShutdownLater()
        {
            RestartOrShutdownLater();
        }

        public void ChangeUpdateBtnStateWhileVSSU(bool disable)
        {
            if (OnChangeUpdateBtnStateWhileVSSUEventHandler != null)
            {
                OnChangeUpdateBtnStateWhileVSSUEventHandler(this, new ChangeUpdateBtnStateWhileVSSUEventArgs { disable = disable });
            }
        }
        #endregion

        private Utilities Utility
        {
            get { return _utilities ?? (_utilities = new Utilities(Service<IHighPrivilegeCommonFunc>())); }
        }

        private void EnsureMechanisms()
        {
            if (_vuMechanism == null)
            {
                _vuMechanism = new VUpdateMechanism();
                _selfHealMechanism = new SelfHealMechanism(new DownloadManager(), Service<IHighPrivilegeCommonFunc>());
            }
        }

        private void Raise(Delegate handler)
        {
            if (handler != null)
            {
                handler.DynamicInvoke(this, EventArgs.Empty);
            }
        }

        private static T Service<T>() where T : class
        {
            return AppCore.ApplicationService.GetInstanceOf<T>();
        }

        private void Log(string message)
        {
            MiteVelToolkit.Logger.ILogger logger = Service<MiteVelToolkit.Logger.ILogger>();
            if (logger != null)
            {
                logger.Log("UpdateSoftwareManager: " + message, MiteVelToolkit.Logger.Category.Exception, MiteVelToolkit.Logger.Priority.Medium);
            }
        }
    }
}
