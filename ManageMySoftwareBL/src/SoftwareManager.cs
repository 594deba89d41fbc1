using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Windows.Threading;
using ManageMySoftwareAPI;
using ManageMySoftwareAPI.CrossProcessCommunication;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Manage My Software as its page and hub tile see it: the software catalog's programs in the
    /// user's language (Learn's SoftwareManager reads them and resolves their paths), each
    /// installed when its verification file or registry value gives a version; their install,
    /// uninstall and restore, which the administrative service (SoftwareService) runs and reports
    /// back through OnFinishCallBack; and the restart or shutdown they need.
    /// </summary>
    [Export(typeof(ISoftwareManager))]
    [Export(typeof(IManageMySoftwareCallBack))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SoftwareManager : ISoftwareManager, IManageMySoftwareCallBack
    {
        /// <summary>The product's registry value that holds the restart or shutdown put off.</summary>
        private const string NEED_RESTART_OR_SHUTDOWN = "NeedRebootOrShutDown";

        /// <summary>The switch the page gives a program it removes.</summary>
        private const string UNINSTALL_SWITCH = "-uninstall";

        private readonly LearnBL.SoftwareManager _catalog;
        private readonly object _sync = new object();
        private SoftwareServiceProxy _adminProxy;
        private Operation _running;
        private RestartShutDown _pendingRestart = RestartShutDown.None;

        /// <summary>An install, uninstall or restore under way, and whom to tell when it ends.</summary>
        private class Operation
        {
            public SoftwareItem Item;
            public Action<bool> Report;
            public bool Uninstall;
        }

        [ImportingConstructor]
        public SoftwareManager(ILocalizationSupport localizationSupport)
        {
            _catalog = new LearnBL.SoftwareManager(localizationSupport);
            // The update check tells which programs have updates, or had them installed.
            CrossModuleCommunication<MessageInfoXME>.Subscribe(OnUpdateInfo);
        }

        #region IEvents Members
        public event ProgressbarEventHandler OnProgressEvent;
        public event InstallCompletedEventHandler OnInstallCompletedEvent;
        public event ReGetSoftwareListEventHandler OnReGetSoftwareList;
        public event NewSoftwareEventHandler OnNewSoftware;
        public event RefreshUpdateButtonEventHandler OnRefreshUpdateButtton;
        public event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;
        public event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;
        public event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;
        public event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;
        public event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;
        #endregion

        #region The list
        public ObservableCollection<SoftwareItem> Software { get; set; }

        public ObservableCollection<SoftwareItem> SoftwareOriginal { get; set; }

        /// <summary>
        /// Replaces softCollection with the catalog's programs as they are on this machine; a
        /// catalog that fails the check lists none.
        /// </summary>
        public void GetSoftwareList(ref ObservableCollection<SoftwareItem> softCollection)
        {
            List<SoftwareItem> list = new List<SoftwareItem>();
            SoftwareInformation[] catalog = ValidDatabase() ? _catalog.GetCatalogSoftwareList(false) : new SoftwareInformation[0];
            foreach (SoftwareInformation information in catalog)
            {
                RestartShutDown install = RestartNeeded(information.RebootSetting, information.Reboot);
                RestartShutDown uninstall = RestartNeeded(information.UninstallRebootShutdown, information.Reboot);
                SoftwareItem item = new SoftwareItem
                {
                    Id = information.SMID,
                    ReleaseId = information.ReleaseID,
                    OriginalReleaseId = information.OriginalReleaseID,
                    Name = information.Name,
                    Description = information.Summary,
                    CompanyName = information.Vendor,
                    Icon = information.Icon,
                    Version = information.Version,
                    // Software whose categories are all sub categories has no main one.
                    Category = information.MainCategory != null ? information.MainCategory.CategoryName : "Unknown",
                    MainCategory = information.MainCategory,
                    SubCategoryArray = information.SubCategoryArray,
                    VersionCheckPath = information.VerificationPath,
                    VersionCheckAfterInstall = information.VersionCheckAfterInstallation,
                    PathApp = _catalog.GetValidAppPath(information.PathToApplication),
                    Uninstallable = information.Uninstallable,
                    UninstallAppCommand = information.UninstallAppCommand,
                    Recoverable = information.Recoverable,
                    HasUpdate = information.HasUpdate,
                    UpdateVersion = information.UpdateVersion,
                    LearnMore = information.PathLearnXML,
                    InstallRestart = install == RestartShutDown.Restart,
                    InstallShutDown = install == RestartShutDown.ShutDown,
                    UninstallRestart = uninstall == RestartShutDown.Restart,
                    UninstallShutdown = uninstall == RestartShutDown.ShutDown,
                };
                RefreshState(item);
                list.Add(item);
            }
            Software = new ObservableCollection<SoftwareItem>(list);
            SoftwareOriginal = new ObservableCollection<SoftwareItem>(list);
            softCollection = new ObservableCollection<SoftwareItem>(list);
        }

        /// <summary>
        /// The catalog's setting ("RebootRequired", "ShutdownRequired", ...) or its Reboot flag as
        /// the restart or shutdown a program needs once it is installed or removed.
        /// </summary>
        private static RestartShutDown RestartNeeded(string setting, bool reboot)
        {
            string value = (setting ?? string.Empty).ToLowerInvariant();
            if (value.Contains("shutdown"))
            {
                return RestartShutDown.ShutDown;
            }
            return reboot || value.Contains("reboot") || value.Contains("restart") ? RestartShutDown.Restart : RestartShutDown.None;
        }

        /// <summary>Whether the program is installed (its version read), its section and its buttons.</summary>
        private void RefreshState(SoftwareItem item)
        {
            string version = string.IsNullOrEmpty(item.VersionCheckPath) ? string.Empty : _catalog.ReadVersion(_catalog.ParseVerificationPath(item.VersionCheckPath));
            item.IsInstalled = !string.IsNullOrEmpty(version);
            if (item.IsInstalled)
            {
                item.Version = version;
            }
            item.Group = !item.IsInstalled ? SoftwareGroup.NotInstalled : item.HasUpdate ? SoftwareGroup.CanBeUpdated : SoftwareGroup.PELVOVANSoftware;
            item.ShowInstall = !item.IsInstalled;
            item.ShowUninstall = item.IsInstalled && item.Uninstallable;
            item.ShowRestore = item.Recoverable;
            item.ShowUpdate = item.IsInstalled && item.HasUpdate;
            item.ShowLearnMore = item.IsInstalled && !string.IsNullOrEmpty(item.LearnMore);
        }

        private void OnUpdateInfo(MessageInfoXME message)
        {
            RefreshUpdateButtonEventHandler handler = OnRefreshUpdateButtton;
            if (message.EventTarget != "-managemysoftware" || message.SoftwareList == null || handler == null)
            {
                return;
            }
            foreach (UpdateSoftware update in message.SoftwareList)
            {
                handler(this, new ButtonStatusEventArgs { SMID = update.SMID, bShow = update.UpdateFlag });
            }
        }

        public bool ValidDatabase()
        {
            return _catalog.ValidDatabase();
        }
        #endregion

        #region Install, uninstall, restore
        public void InstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> CheckInstallComplete)
        {
            SoftwareItem item = softwareItem;
            Run(item, CheckInstallComplete, false, service => service.InstallSoftwareItem(item, false));
        }

        /// <summary>An installed program is removed first; then its original release is installed.</summary>
        public void RestoreSoftwareItem(ref SoftwareItem softwareItem, Action<bool> CheckRestoreComplete)
        {
            SoftwareItem item = softwareItem;
            if (item.IsInstalled && !string.IsNullOrEmpty(item.UninstallAppCommand))
            {
                RunUninstaller(item, CheckRestoreComplete, true);
            }
            else
            {
                Run(item, CheckRestoreComplete, false, service => service.RestoreSoftwareItem(item));
            }
        }

        /// <summary>
        /// Runs the catalog's uninstall command; a bare program gets the item's CommandLineArguments,
        /// which the page sets to the uninstall switch, or that switch.
        /// </summary>
        public void UninstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> CheckUninstallComplete)
        {
            RunUninstaller(softwareItem, CheckUninstallComplete, false);
        }

        private void RunUninstaller(SoftwareItem item, Action<bool> report, bool restore)
        {
            string arguments;
            string given = string.IsNullOrEmpty(item.CommandLineArguments) ? UNINSTALL_SWITCH : item.CommandLineArguments;
            string uninstaller = SoftwareService.Uninstaller(_catalog, item.UninstallAppCommand ?? string.Empty, given, out arguments);
            Run(item, report, !restore, service => service.LaunchProgram(uninstaller, arguments, Path.GetDirectoryName(uninstaller), true, item, restore));
        }

        /// <summary>
        /// Hands the work to the administrative service; the shell counts as busy with an outside
        /// program until it ends. Work the service can't start ends at once, unsuccessful.
        /// </summary>
        private void Run(SoftwareItem item, Action<bool> report, bool uninstall, Func<ISoftwareServiceContract, bool> start)
        {
            _running = new Operation { Item = item, Report = report, Uninstall = uninstall };
            ExternalStatus.SetExternalFlag(true);
            bool started;
            try
            {
                started = start(AdminService());
            }
            catch (Exception)
            {
                started = false;
            }
            if (!started)
            {
                OnFinishCallBack(false);
            }
        }

        /// <summary>
        /// The work ended: the restart or shutdown the program needs is asked for, then the item's
        /// state is read again and the page told, on its UI thread.
        /// </summary>
        public void OnFinishCallBack(bool result)
        {
            Operation operation = Interlocked.Exchange(ref _running, null);
            if (operation == null)
            {
                return;
            }
            ExternalStatus.SetExternalFlag(false);
            if (OnInstallCompletedEvent != null)
            {
                OnInstallCompletedEvent(this, new InstallCompletedStatusEventArgs { IsSucceed = result });
            }
            SoftwareItem item = operation.Item;
            bool shutdown = operation.Uninstall ? item.UninstallShutdown : item.InstallShutDown;
            bool restart = operation.Uninstall ? item.UninstallRestart : item.InstallRestart;
            if (result && (shutdown || restart))
            {
                NotifyRestart(shutdown ? RestartShutDown.ShutDown : RestartShutDown.Restart);
            }
            OnUIThread(() =>
            {
                RefreshState(item);
                operation.Report(result);
            });
        }

        private static void OnUIThread(Action action)
        {
            Dispatcher dispatcher = AppCore.UIDispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The administrative service: the one this process composed, if it serves it in process
        /// (an ISoftwareServiceContract export), else the administrative process's, started and
        /// reached over its pipe.
        /// </summary>
        private ISoftwareServiceContract AdminService()
        {
            ISoftwareServiceContract local = AppCore.ApplicationService.GetInstanceOf<ISoftwareServiceContract>();
            if (local != null)
            {
                return local;
            }
            lock (_sync)
            {
                if (_adminProxy == null || _adminProxy.State == CommunicationState.Faulted || _adminProxy.State == CommunicationState.Closed)
                {
                    VCCommonFunc.Instance.OpenVCAdminServic();
                    _adminProxy = SoftwareServiceProxy.Connect(this);
                }
                return _adminProxy;
            }
        }
        #endregion

        #region Restart
        public void RestartComputer()
        {
            SysUtils.ShutdownOrRestart(true);
        }

        public void ShutdownComputer()
        {
            SysUtils.ShutdownOrRestart(false);
        }

        /// <summary>
        /// Keeps the restart or shutdown the user put off in the product's registry key (through the
        /// high-privilege helper), where the hub tile finds it.
        /// </summary>
        public void RestartOrShutdownLater()
        {
            IHighPrivilegeCommonFunc commonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            if (commonFunc != null)
            {
                commonFunc.SetRegistryValue(NEED_RESTART_OR_SHUTDOWN, _pendingRestart == RestartShutDown.ShutDown ? "ShutDown" : "Restart");
            }
        }

        /// <summary>Asks again for a restart or shutdown; one that an installation waits for is a restart.</summary>
        public void ShowRebootOrShutDownDiaglog(RestartShutDown flag)
        {
            if (flag != RestartShutDown.None)
            {
                NotifyRestart(flag == RestartShutDown.ShutDown ? RestartShutDown.ShutDown : RestartShutDown.Restart);
            }
        }

        private void NotifyRestart(RestartShutDown flag)
        {
            _pendingRestart = flag;
            if (OnNotifyShutdownRestartedNeededEvent != null)
            {
                OnNotifyShutdownRestartedNeededEvent(this, new ShutdownRestartedNeededEventArgs { RestartOrShutDown = flag });
            }
        }
        #endregion
    }
}
