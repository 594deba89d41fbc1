using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.CrossProcessCommunication;
using ManageMyUpdateAPI.DataContract;
using ManageMyUpdateAPI.UpdateAPI;
using ManageMyUpdateBL.UpdateMechanism;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Logger;
using UpdateCheckAPI;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// The administrative process's side of Manage My Update, the service behind
    /// IUpdateVCAdminServiceContract. It downloads and installs the updates that the update page or
    /// the automatic run hands it, one batch at a time: the update agent's through
    /// VUpdateMechanism, the self-heal patches through SelfHealMechanism. Each item's progress goes
    /// to the update page's status service (IUpdateStatusContract), and the batch's end, its errors
    /// and a needed restart to its event service (IUpdateEventContract).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class UpdateVCAdminManager : IUpdateVCAdminServiceContract
    {
        /// <summary>A download or install that has given no sign for this long, while its mechanism is idle, is over.</summary>
        private static readonly TimeSpan QuietLimit = TimeSpan.FromMinutes(1);

        private readonly object _sync = new object();
        private readonly AutoResetEvent _stepDone = new AutoResetEvent(false);
        private IUpdateMechanism _vuMechanism;
        private IUpdateMechanism _selfHealMechanism;
        private Utilities _utilities;
        private UpdateStatusManager _statusManager;
        private List<UpdateSoftwareItemContract> _updateSoftware = new List<UpdateSoftwareItemContract>();
        private List<UpdateSoftwareItemContract> _inProgress = new List<UpdateSoftwareItemContract>();
        private List<string> _selfhealList = new List<string>();
        private List<string> _vuList = new List<string>();
        /// <summary>1 for an automatic (rolling) run, 0 for one the user started.</summary>
        private int _updateMethod;
        private volatile bool _isRunning;
        private volatile bool _abort;
        private DateTime _lastSign;
        private string _succeeded = string.Empty;
        private string _failed = string.Empty;

        #region IUpdateVCAdminServiceContract Members
        public List<UpdateSoftwareItemContract> UpdateSoftware
        {
            get { return _updateSoftware; }
            set { _updateSoftware = value ?? new List<UpdateSoftwareItemContract>(); }
        }

        /// <summary>
        /// Creates the mechanisms, with the settings as they are now, and takes their events. An
        /// automatic (rolling) run downloads and installs as the agent's automatic updates.
        /// </summary>
        public void CreateConnectionPoint(bool isRolling)
        {
            lock (_sync)
            {
                if (_isRunning)
                {
                    return;
                }
                _updateMethod = isRolling ? 1 : 0;
                UnRegistryEvent();
                _utilities = new Utilities(CommonFunc);
                _vuMechanism = Subscribe(new VUpdateMechanism());
                _selfHealMechanism = Subscribe(new SelfHealMechanism(new DownloadManager(), CommonFunc));
            }
        }

        public void SetAvaliableUpdateList(List<string> selfhealList, List<string> VUList)
        {
            _selfhealList = selfhealList ?? new List<string>();
            _vuList = VUList ?? new List<string>();
        }

        public void UpdateAllSoftware(List<UpdateSoftwareItemContract> updates)
        {
            Start(updates, false, false);
        }

        public void ResumeUpdateASoftware(List<UpdateSoftwareItemContract> updates)
        {
            Start(updates, true, false);
        }

        /// <summary>
        /// With manualUpdate the updates are downloaded and their folders opened, for the user to
        /// install them; otherwise they are installed.
        /// </summary>
        public void ManualUpateASoftware(List<UpdateSoftwareItemContract> updates, bool manualUpdate)
        {
            Start(updates, false, manualUpdate);
        }

        public void AbortUpdates(bool abortByUser)
        {
            if (!_isRunning)
            {
                return;
            }
            _abort = true;
            _vuMechanism.AbortUpdates();
            _selfHealMechanism.AbortUpdates();
            _stepDone.Set();
        }

        public bool GetUpdatesInProgress(ref List<UpdateSoftwareItemContract> updateInProgress, ref List<string> selfhealSoftwareList, ref List<string> vuSoftwareList)
        {
            lock (_sync)
            {
                updateInProgress = _isRunning ? new List<UpdateSoftwareItemContract>(_inProgress) : new List<UpdateSoftwareItemContract>();
                selfhealSoftwareList = new List<string>(_selfhealList);
                vuSoftwareList = new List<string>(_vuList);
                return _isRunning;
            }
        }

        /// <summary>
        /// Sends the state of each item of the running batch again, so that a page opened since
        /// shows where they are.
        /// </summary>
        public void GetProgressBarPercent()
        {
            List<UpdateSoftwareItemContract> updates = new List<UpdateSoftwareItemContract>();
            List<string> selfheal = null;
            List<string> vu = null;
            GetUpdatesInProgress(ref updates, ref selfheal, ref vu);
            foreach (UpdateSoftwareItemContract item in updates)
            {
                Status.UpdateStatusChange(item.Id, item.State, item.PreviouState, item.DownloadAmount, item.DownloadSize, item.DownloadSpeed);
            }
        }

        /// <summary>
        /// Downloads and installs the new version of the suite through the update agent's self
        /// update; the installer starts the shell again.
        /// </summary>
        public void DownloadAndInstallSelfUpdate()
        {
            MiteVelSelfUpdate selfUpdate = new MiteVelSelfUpdate();
            int result = selfUpdate.DownloadSoftwares();
            if (result == CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_SUCCESS)
            {
                result = selfUpdate.InstallSoftwares(Path.Combine(VCPathManager.VCProgramFilesPath, "NorlaLia.exe"), string.Empty);
            }
            selfUpdate.FreeVULibrary();
            if (result != CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_SUCCESS)
            {
                Log("The self update did not complete: " + result);
            }
        }

        /// <summary>
        /// The automatic run: when the settings allow automatic installs, the agent's automatic
        /// updates and, once a week, the self-heal patches the settings allow (all or only the
        /// critical ones) are downloaded and installed, except those the user installs himself.
        /// </summary>
        public void AutoUpdateSoftwares()
        {
            if (_isRunning || !new UpdateConfigSettingMgr().GetConfigSetting().AutoInstallUpdates)
            {
                return;
            }
            CreateConnectionPoint(true);

            List<UpdateSoftwareItemContract> updates = new List<UpdateSoftwareItemContract>();
            _vuMechanism.GetAvailableUpdates(true, false, ref updates);
            List<UpdateSoftwareItemContract> patches = new List<UpdateSoftwareItemContract>();
            if (_utilities.IsRuningSelfHealUpdate())
            {
                _selfHealMechanism.GetAvailableUpdates(true, false, ref patches);
            }
            SetAvaliableUpdateList(patches.Select(p => p.Id).ToList(), updates.Select(u => u.Id).ToList());
            updates.AddRange(patches);

            if (!_utilities.GetAutoInstallList(ref updates))
            {
                Refuse(updates, VAUCheckErrorType.VET_HDDSPACENOTENOUGH);
                return;
            }
            Start(updates, false, false);
        }

        public void ContinueProcessingAfterSuspend()
        {
            if (_vuMechanism != null)
            {
                _vuMechanism.ContinueProcessingAfterSuspend();
            }
        }

        public bool IsUpdateRunning()
        {
            return _isRunning;
        }

        /// <summary>True while the agent is busy with work this service did not start: its own self update.</summary>
        public bool VSSUIsRunning()
        {
            bool busy = false;
            new VUpdateMechanism().CheckForUpdateIsRunning(ref busy);
            return busy && !_isRunning;
        }
        #endregion

        /// <summary>Stops taking the agent's events (the user logs off).</summary>
        public void UnRegistryEvent()
        {
            if (_vuMechanism != null)
            {
                _vuMechanism.UnRegistryEvent();
            }
        }

        #region Batch
        private void Start(List<UpdateSoftwareItemContract> updates, bool resume, bool manualUpdate)
        {
            lock (_sync)
            {
                if (_isRunning || updates == null || updates.Count == 0)
                {
                    return;
                }
                if (_vuMechanism == null)
                {
                    CreateConnectionPoint(false);
                }
                _isRunning = true;
                _abort = false;
                _inProgress = new List<UpdateSoftwareItemContract>(updates);
            }
            new Thread(() => Run(resume, manualUpdate)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Queues the batch (no restart first, then restart, then shutdown), asks before working on
        /// battery and checks the free space, then runs the agent's updates and the self-heal
        /// patches one mechanism after the other.
        /// </summary>
        private void Run(bool resume, bool manualUpdate)
        {
            List<UpdateSoftwareItemContract> updates = _inProgress;
            _succeeded = string.Empty;
            _failed = string.Empty;
            try
            {
                _utilities.SortInstallQueue(ref updates);
                _inProgress = updates;
                foreach (UpdateSoftwareItemContract item in updates)
                {
                    SetState(item, SoftwareUpdateState.Queued);
                }

                if (!_utilities.IsPlugInPowerCord() && (_updateMethod == 1 || Events.NotifyPowerCordNotPluginEvent() != 1))
                {
                    Refuse(updates, VAUCheckErrorType.VET_DCPOWERSTATE);
                }
                else if (!_utilities.IsHDDSpaceEnough(_utilities.GetTotalPatchSize(updates)))
                {
                    Refuse(updates, VAUCheckErrorType.VET_HDDSPACENOTENOUGH);
                }
                else
                {
                    RunMechanism(_vuMechanism, updates.Where(u => !IsSelfHeal(u)).ToList(), resume, manualUpdate);
                    RunMechanism(_selfHealMechanism, updates.Where(IsSelfHeal).ToList(), resume, manualUpdate);
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            Finish(updates);
        }

        private void RunMechanism(IUpdateMechanism mechanism, List<UpdateSoftwareItemContract> updates, bool resume, bool manualUpdate)
        {
            if (updates.Count == 0 || _abort)
            {
                return;
            }
            _stepDone.Reset();
            mechanism.DownloadUpdates(updates, resume, _updateMethod);
            WaitForStep(mechanism);

            List<UpdateSoftwareItemContract> downloaded = updates.Where(u => u.State != SoftwareUpdateState.Failed).ToList();
            if (_abort || downloaded.Count == 0)
            {
                return;
            }
            if (manualUpdate)
            {
                foreach (UpdateSoftwareItemContract item in downloaded)
                {
                    string folder = string.Empty;
                    mechanism.OpenManualUpdateDirectory(item.Id, ref folder);
                    SetState(item, SoftwareUpdateState.Downloaded);
                }
                return;
            }
            _stepDone.Reset();
            mechanism.InstallUpdates(downloaded, _updateMethod);
            WaitForStep(mechanism);
        }

        /// <summary>
        /// Waits for the mechanism's completion event, an abort, or a quiet minute while the
        /// mechanism is idle (it had nothing to do, or the agent is not there).
        /// </summary>
        private void WaitForStep(IUpdateMechanism mechanism)
        {
            _lastSign = DateTime.Now;
            while (!_stepDone.WaitOne(1000) && !_abort)
            {
                bool busy = false;
                mechanism.CheckForUpdateIsRunning(ref busy);
                if (!busy && DateTime.Now - _lastSign > QuietLimit)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reports the batch: what was installed and what failed, whether it all went through, and
        /// the restart or shutdown that an installed update needs.
        /// </summary>
        private void Finish(List<UpdateSoftwareItemContract> updates)
        {
            RestartShutDown restart = RestartShutDown.None;
            foreach (UpdateSoftwareItemContract item in updates)
            {
                if (item.State == SoftwareUpdateState.Installed && item.InstallRestartOrShutdown != RestartShutDown.None && restart != RestartShutDown.ShutDown)
                {
                    restart = item.InstallRestartOrShutdown;
                }
                else if (item.State == SoftwareUpdateState.Queued || item.State == SoftwareUpdateState.Downloading)
                {
                    SetState(item, SoftwareUpdateState.Available);
                }
            }
            bool selfHealInstalled = updates.Any(u => IsSelfHeal(u) && u.State == SoftwareUpdateState.Installed);
            bool succeeded = !_abort && updates.All(u => u.State == SoftwareUpdateState.Installed || u.State == SoftwareUpdateState.Downloaded);
            lock (_sync)
            {
                _isRunning = false;
            }

            IUpdateEventContract events = Events;
            events.NotifyUIAfterInstallCompleted(_succeeded, _failed);
            if (selfHealInstalled)
            {
                events.NotifySelfhealCompleteEvent();
            }
            events.NotifyUpdateCompleteEvent(succeeded);
            if (restart != RestartShutDown.None)
            {
                events.NotifyRebootOrShutdownEvent(restart);
            }
        }

        /// <summary>
        /// The batch can't run: its items go back to available, the agent learns why for an
        /// automatic run, and the update page is told.
        /// </summary>
        private void Refuse(List<UpdateSoftwareItemContract> updates, VAUCheckErrorType reason)
        {
            foreach (UpdateSoftwareItemContract item in updates)
            {
                SetState(item, SoftwareUpdateState.Available);
            }
            VUpdateMechanism agent = _vuMechanism as VUpdateMechanism;
            if (_updateMethod == 1 && agent != null)
            {
                agent.VAUDownloadFailed(reason, string.Join(",", updates.Where(u => !IsSelfHeal(u)).Select(u => u.Id)));
            }
            Events.NotifyUpdateErrorEvent((uint)reason);
        }

        private bool IsSelfHeal(UpdateSoftwareItemContract item)
        {
            return _selfhealList.Contains(item.Id) || (!_vuList.Contains(item.Id) && item.SoftwareUpdateGroup == SoftwareUpdateGroup.SelfHeal);
        }
        #endregion

        #region Mechanism events
        private IUpdateMechanism Subscribe(IUpdateMechanism mechanism)
        {
            mechanism.OnDownloadUpdateStart += (sender, e) => SetState(Find(e.EPID), SoftwareUpdateState.Downloading);
            mechanism.OnDownloadNextUpdate += (sender, e) => SetState(Find(e.EPID), SoftwareUpdateState.Downloading);
            mechanism.OnDownloadProgressChanged += OnDownloadProgressChanged;
            mechanism.OnDownloadFailed += (sender, e) => Fail(Find(e.EPID));
            mechanism.OnDownloadCompleted += (sender, e) => _stepDone.Set();
            mechanism.OnInstallUpdateStart += (sender, e) => SetState(Find(e.EPID), SoftwareUpdateState.Installing);
            mechanism.OnInstallNextUpdate += (sender, e) => SetState(Find(e.EPID), SoftwareUpdateState.Installing);
            mechanism.OnInstallCompleted += OnInstallCompleted;
            mechanism.OnContinueInstallingAfterRebooting += (sender, e) => Events.NotifyRebootOrShutdownEvent(RestartShutDown.Restart);
            mechanism.OnInstallCompleteAfterRebooting += (sender, e) => Events.NotifyRebootOrShutdownEvent(RestartShutDown.Restart);
            mechanism.OnContinueInstallingAfterShutdown += (sender, e) => Events.NotifyRebootOrShutdownEvent(RestartShutDown.ShutDown);
            mechanism.OnInstallCompleteAfterShutdown += (sender, e) => Events.NotifyRebootOrShutdownEvent(RestartShutDown.ShutDown);
            return mechanism;
        }

        private void OnDownloadProgressChanged(object sender, ProcessChangedEventArgs e)
        {
            UpdateSoftwareItemContract item = Find(e.EPID);
            if (item != null)
            {
                item.DownloadAmount = e.downloadedSize;
                if (e.totalDownloadSize > 0)
                {
                    item.DownloadSize = e.totalDownloadSize;
                }
                item.DownloadSpeed = e.downloadSpeed;
                SetState(item, SoftwareUpdateState.Downloading);
            }
        }

        /// <summary>Both lists are IDs joined with commas.</summary>
        private void OnInstallCompleted(object sender, InstallCompleteEventArgs e)
        {
            foreach (string id in (e.updtedSuccessfulList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                UpdateSoftwareItemContract item = Find(id);
                if (item != null)
                {
                    SetState(item, SoftwareUpdateState.Installed);
                    _succeeded += id + ",";
                }
            }
            foreach (string id in (e.updatedFailedList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Fail(Find(id));
            }
            _stepDone.Set();
        }

        private void Fail(UpdateSoftwareItemContract item)
        {
            if (item != null && item.State != SoftwareUpdateState.Failed)
            {
                SetState(item, SoftwareUpdateState.Failed);
                _failed += item.Id + ",";
            }
        }

        private UpdateSoftwareItemContract Find(string id)
        {
            return _inProgress.FirstOrDefault(u => u.Id == id);
        }

        /// <summary>Records the item's new state and sends it, with its download figures, to the update page.</summary>
        private void SetState(UpdateSoftwareItemContract item, SoftwareUpdateState state)
        {
            _lastSign = DateTime.Now;
            if (item == null)
            {
                return;
            }
            item.PreviouState = item.State;
            item.State = state;
            Status.UpdateStatusChange(item.Id, state, item.PreviouState, item.DownloadAmount, item.DownloadSize, item.DownloadSpeed);
        }
        #endregion

        private IHighPrivilegeCommonFunc CommonFunc
        {
            get { return MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>(); }
        }

        private UpdateStatusManager Status
        {
            get { return _statusManager ?? (_statusManager = new UpdateStatusManager()); }
        }

        private IUpdateEventContract Events
        {
            get { return MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<IUpdateEventContract>(); }
        }

        private void Log(string message)
        {
            ILogger logger = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<ILogger>();
            if (logger != null)
            {
                logger.Log("UpdateVCAdminManager: " + message, Category.Exception, MiteVelToolkit.Logger.Priority.Medium);
            }
        }
    }
}
