/*
 * Finds, downloads and installs patches for the machine's model, and relays download and install
 * progress to listeners as events marked SelfHeal. A check downloads a per-model XML catalog,
 * parses it into the shared _patchInfoList and, in the UpdateSoftwareItem overload, also saves it
 * to a CSV file. Download and install calls reload that CSV only when the in-memory list is empty,
 * then match the requested ids against it. Downloads run on background threads and are handed to
 * the injected download manager, whose events are forwarded. Abort requests and the DC power state
 * are kept in flags that the download loop and the per-patch install step read. A patch is
 * installed only after its CRC and signature checks pass, and each attempt ends in a history
 * record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using MiteVelToolkit.APIs;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App.AppCore;
using MiteVel.Utilities.VCUtilities;

using ManageMyUpdateAPI.UpdateAPI;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateBL.UpdateMechanism
{
	/// <summary>
	/// Implements IUpdateMechanism. Only check, download, install, abort, resume detection and
	/// power-state handling do work; the config and info members return null or 0 or do nothing.
	/// </summary>
	public class SelfHealMechanism : IUpdateMechanism
	{
        #region Properties
		/// <summary>
		/// Used for server file sizes, the catalog XML and the patch downloads. Its events are
		/// detached and reattached before each download.
		/// </summary>
		private IDownloadManager _downloadManager;
        private IHighPrivilegeCommonFunc _commonFunc;

        /// <summary>
        /// Loaded in the constructor. When set, auto-update checks and AreUpdatesAvailable ask the
        /// catalog for Priority.Critical only.
        /// </summary>
        private bool _criticalUpdatesOnly;
        private bool _usePayAsYouGo;
        private bool _promptBeforeConnectPayAsYouGo;
        /// <summary>
        /// Set by PowerStateChangeingToDC. While true, InstallPatch verifies and launches nothing,
        /// so every remaining patch is reported as failed.
        /// </summary>
        private bool _bPowerStateIsDC;
        /// <summary>
        /// Set by AbortUpdates, possibly from another thread. The download loop checks it about
        /// once a second, cancels the download and turns it into _abortForInstall. DownLoad also
        /// checks it before starting.
        /// </summary>
        private bool _abortFlag = false;
        /// <summary>
        /// Once set, the post-download cleanup is skipped and InstallPatch installs nothing. Only
        /// DownloadUpdates clears it again.
        /// </summary>
        private bool _abortForInstall = false;
        /// <summary>
        /// True when DownloadUpdates gets updateMethod 1. In that mode a download failure removes
        /// the download folders of every queued patch.
        /// </summary>
        private bool _bIsVAU = false;
        private SelfHealCommon _selfHealCommon;
        private bool _enableAutoUpdate = true;
        private ILocalizationService _localize;
        private INotification _notification;
        private string _langRegion = string.Empty;
        /// <summary>
        /// The patch catalog shared by check, download and install. Each check replaces it, and
        /// GetPatchInfoFromFile refills it from the CSV only when it is empty.
        /// </summary>
        private List<SelfHealPatch> _patchInfoList = new List<SelfHealPatch>();
        /// <summary>
        /// Rebuilt for each download. DeleteFileWhenDownloadFail reads it to find the folders to
        /// remove.
        /// </summary>
        private List<Patch> _patchListToDownload = new List<Patch>();
        private List<SelfHealPatch> _patchListToInstall = new List<SelfHealPatch>();

        /// <summary>
        /// CSV cache with one line per patch. The fields are Id, Title, FileName, UrlPath, FileCrc,
        /// PatchPriority, DownLoadPath and UpdatePatchGroup, read back by position.
        /// </summary>
        private string _patchInfoData = VCPathManager.SelfHealFolderPath + "PatchsInfo.csv";

        #endregion  Properties

        #region Events

        public event DownloadUpdateStartEventHandler OnDownloadUpdateStart;
        public event DownloadProgressChangedEventHandler OnDownloadProgressChanged;
        public event DownloadNextUpdateEventHandler OnDownloadNextUpdate;
        public event DownloadFailedEventHandler OnDownloadFailed;
        public event DownloadCompletedEventHandler OnDownloadCompleted;
        public event InstallUpdateStartEventHandler OnInstallUpdateStart;
        public event InstallNextUpdateEventHandler OnInstallNextUpdate;
        public event InstallCompletedEventHandler OnInstallCompleted;
        public event ContinueInstallingAfterRebootingEventHandler OnContinueInstallingAfterRebooting;
        public event ContinueInstallingAfterShutdownEventHandler OnContinueInstallingAfterShutdown;
        public event InstallCompleteAfterShutdownEventHandler OnInstallCompleteAfterShutdown;
        public event InstallCompleteAfterRebootingEventHandler OnInstallCompleteAfterRebooting;

        #endregion Events

        public SelfHealMechanism(IDownloadManager downloadManager, IHighPrivilegeCommonFunc commonFunc)
		{
            // Auto-install settings are read once, before any check can run. Nothing else in the
            // class reads them again, so later settings changes need a new instance.
            IsAutoInstall(ref _enableAutoUpdate, ref _criticalUpdatesOnly, ref _usePayAsYouGo, ref _promptBeforeConnectPayAsYouGo);
            
            this._downloadManager = downloadManager;
            this._commonFunc = commonFunc;
            // This helper supplies the model name, catalog paths and XML parsing, CRC checks,
            // registry keys and history writing.
            _selfHealCommon = new SelfHealCommon(commonFunc);
        }
		#region IUpdateMechanism Member

        public void SetCurrentCultureName(string cultureName)
        {
            _langRegion = cultureName;
        }

        /// <summary>
        /// A priority filter applies only when bCheckVAUOnly is true; a full check asks for
        /// Priority.None. A VAU-only check with auto-update disabled returns the Error code and
        /// leaves listItem untouched. Only a VAU-only check that finds patches returns
        /// AutoUpdateAvaiable. No patches, or any exception, gives NoUpdateAvaiable. A full check
        /// that finds patches returns the initial value, and listItem holds the results.
        /// </summary>
        public uint GetAvailableUpdates(bool bCheckVAUOnly, bool bForceRefresh, ref List<UpdateSoftwareItem> listItem)
        {
            uint result = (uint)UpdateNotifyCode.CheckUpdateResult_Error;
            Priority priority = Priority.None;

            if (bCheckVAUOnly)
            {
                if (!this._enableAutoUpdate)
                {
                    return result;
                }

                if (_criticalUpdatesOnly)
                {
                    priority = Priority.Critical;
                }
                else
                {
                    priority = Priority.None;
                }
            }

            try
            {
                // Each call downloads the catalog again and replaces the shared list that later
                // download and install calls match against.
                _patchInfoList = GetPatchListByPriority(priority);
                if (_patchInfoList != null && _patchInfoList.Count > 0)
                {
                    string[] tempContent = new string[_patchInfoList.Count];
                    int count = 0;
                    foreach (SelfHealPatch item in _patchInfoList)
                    {
                        // Builds one CSV line per patch, in the field order that
                        // GetPatchInfoFromFile reads back by index.
                        tempContent[count++] = item.Id + "," + item.Title + "," + item.FileName + "," + item.UrlPath + ","
                            + item.FileCrc + "," + item.PatchPriority + "," + item.DownLoadPath + "," + item.UpdatePatchGroup;

                        // The size is asked from the server in bytes and turned into megabytes
                        // rounded to two decimals through a string round trip. For example,
                        // 5,767,168 bytes / 1,048,576 = 5.5, which becomes "5.50" and then 5.5. A
                        // bad URI or failed query gives 0 instead of dropping the item.
                        double size = 0;
                        try
                        {
                            Uri uri = new Uri(item.UrlPath);
                            size = _downloadManager.GetTotalSize(uri);
                            string str = (size / (1024 * 1024)).ToString("0.00");
                            size = Convert.ToDouble(str);
                        }
                        catch
                        {
                            size = 0;
                        }

                        // Items are offered pre-checked as online, non-manual updates. Group and
                        // priority type come from the catalog entry.
                        UpdateSoftwareItem tempItem = new UpdateSoftwareItem()
                            {                   
                                             Id = item.Id,                              //EPID
                                           Name = item.Title,                           //Title
                               IsManualUpdate = false,
                               CheckedUpdate = true,
               SoftwareUpdateGroup = item.UpdatePatchGroup,
                                          Group = item.UpdatePatchGroup,
                                   UpdateMethod = UpdateMethod.OnlineUpdate,
                                           Size = size,
                                           SMID = string.Empty,
               SoftwareUpdateType = SoftwareUpdateType.Other,
             SoftwarePriorityType = item.SoftwarePriorityType
            };

                        listItem.Add(tempItem);
                    }

                    if (!Directory.Exists(VCPathManager.SelfHealFolderPath))
                    {
                        Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
                    }
                    // WriteAllLines replaces any earlier CSV, so the file reflects only the latest
                    // successful check with results. A check with no patches leaves the old file
                    // in place.
                    File.WriteAllLines(_patchInfoData, tempContent);

                    if (bCheckVAUOnly)
                    {
                        result = (uint)UpdateNotifyCode.CheckUpdateResult_AutoUpdateAvaiable;
                    }
                }
                else
                {
                    result = (uint)UpdateNotifyCode.CheckUpdateResult_NoUpdateAvaiable;
                }
            }
            catch
            {
                result = (uint)UpdateNotifyCode.CheckUpdateResult_NoUpdateAvaiable;
            }
            return result;
        }

        /// <summary>
        /// Same selection, result codes and size rounding as the UpdateSoftwareItem overload, with
        /// DownloadSize also set. It writes no CSV, so a later download or install relies on
        /// _patchInfoList still being in memory.
        /// </summary>
        public uint GetAvailableUpdates(bool bCheckVAUOnly, bool bForceRefresh, ref List<UpdateSoftwareItemContract> listItem)
        {
            uint result = (uint)UpdateNotifyCode.CheckUpdateResult_Error;
            Priority priority = Priority.None;

            if (bCheckVAUOnly)
            {
                if (!this._enableAutoUpdate)
                {
                    return result;
                }

                if (_criticalUpdatesOnly)
                {
                    priority = Priority.Critical;
                }
                else
                {
                    priority = Priority.None;
                }
            }

            try
            {
                _patchInfoList = GetPatchListByPriority(priority);
                // No null check is needed because GetPatchListByPriority always returns the list
                // it creates, possibly empty.
                if (_patchInfoList.Count > 0)
                {
                    foreach (SelfHealPatch item in _patchInfoList)
                    {
                        double size = 0;
                        try
                        {
                            Uri uri = new Uri(item.UrlPath);
                            size = _downloadManager.GetTotalSize(uri);
                            string str = (size / (1024 * 1024)).ToString("0.00");
                            size = Convert.ToDouble(str);
                        }
                        catch
                        {
                            size = 0;
                        }

                        UpdateSoftwareItemContract tempItem = new UpdateSoftwareItemContract()
                        {                   
                                             Id = item.Id,                              //EPID
                                           Name = item.Title,                           //Title
                               IsManualUpdate = false,
                               CheckedUpdate = true,
               SoftwareUpdateGroup = item.UpdatePatchGroup,
                                          Group = item.UpdatePatchGroup,
                                   UpdateMethod = UpdateMethod.OnlineUpdate,
                                           Size = size,
                                           SMID = string.Empty,
                                   DownloadSize = size,
               SoftwareUpdateType = SoftwareUpdateType.Other,
             SoftwarePriorityType = item.SoftwarePriorityType
            };

                        listItem.Add(tempItem);
                    }

                    if (bCheckVAUOnly)
                    {
                        result = (uint)UpdateNotifyCode.CheckUpdateResult_AutoUpdateAvaiable;
                    }
                }
                else
                {
                    result = (uint)UpdateNotifyCode.CheckUpdateResult_NoUpdateAvaiable;
                }
            }
            catch
            {
                result = (uint)UpdateNotifyCode.CheckUpdateResult_NoUpdateAvaiable;
            }
            return result;
        }

        /// <summary>
        /// Check if there are available updates, for suspending tray icon, it only should verify whether there are available available updates
        /// </summary>
        /// <returns></returns>
        public bool AreUpdatesAvailable()
        {
            // Unlike GetAvailableUpdates, this uses the critical-only setting whether or not
            // auto-update is enabled. It also replaces the shared patch list. Any exception yields
            // false.
            bool result = false;
            Priority priority = Priority.None;
            try
            {
                if (_criticalUpdatesOnly)
                {
                    priority = Priority.Critical;
                }
                else
                {
                    priority = Priority.None;
                }
                _patchInfoList = GetPatchListByPriority(priority);

                if (_patchInfoList != null && _patchInfoList.Count > 0)
                {
                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Returns at once and does the work on a background thread, so callers see progress and
        /// results only through the events. The tray tooltip is set only when both services
        /// resolve.
        /// </summary>
        public void DownloadUpdates(List<UpdateSoftwareItemContract> updates, bool resume, int updateMethod)
        {
            if (null == _notification)
            {
                _notification = ApplicationService.GetInstanceOf<INotification>();
            }
            if (null == _localize)
            {
                _localize = ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            if (null != _notification && null != _localize)
            {
                _notification.SetSystemTrayTooltipAsync(_localize.GetLocalizedResource<string>("ManageMyUpdateBL", "14.01_TaskbarToolTip_3"));
            }

            _bIsVAU = false;
            if (1 == updateMethod)
            {
                _bIsVAU = true;
            }

            // Both abort flags are cleared here, so an AbortUpdates call made before this point
            // has no effect on the new download.
            _abortFlag = false;
            _abortForInstall = false;

            Thread downloadThread = new Thread(new ThreadStart(
                delegate()
                {
                    DownloadUpdatesInternal(updates, resume, updateMethod);
                }));
            // A background thread does not keep the process alive if the application exits
            // mid-download.
            downloadThread.IsBackground = true;
            downloadThread.Start();
        }

        /// <summary>
        /// Runs on the thread started by DownloadUpdates. It reloads the catalog from the CSV if
        /// needed and matches the requested ids against it, and if the request is not a resume it
        /// removes partial files. It then starts the download on another thread while this one
        /// polls for aborts. With no matching ids nothing is downloaded and no completion cleanup
        /// runs.
        /// </summary>
        private void DownloadUpdatesInternal(List<UpdateSoftwareItemContract> updates, bool resume, int updateMethod)
        {
            GetPatchInfoFromFile();
            if (updates != null && updates.Count > 0)
            {
                if (_patchListToDownload != null && _patchListToDownload.Count > 0)
                {
                    _patchListToDownload.Clear();
                }

                // Nested matching adds a patch once for each request with its id, so duplicate
                // requests queue the same patch more than once.
                foreach (UpdateSoftwareItemContract tempupdate in updates)
                {
                    foreach (SelfHealPatch tmepPatch in _patchInfoList)
                    {
                        if (tempupdate.Id.Equals(tmepPatch.Id))
                        {
                            Patch patchItem = new Patch()
                            {
                                         Id = tmepPatch.Id,
                                      Title = tmepPatch.Title,
                                   FileName = tmepPatch.FileName,
                                    UrlPath = tmepPatch.UrlPath,
                                    FileCrc = tmepPatch.FileCrc,
                              PatchPriority = tmepPatch.PatchPriority,
                              DownLoadPath = tmepPatch.DownLoadPath
                            };
                            _patchListToDownload.Add(patchItem);
                        }
                    }
                }

                if (_patchListToDownload != null && _patchListToDownload.Count > 0)
                {
                    // On a fresh, non-resumed download, partial files are deleted while complete
                    // ones stay. For example, with 10 MB on the server, a 4 MB local file is
                    // deleted and a 10 MB file is kept. A failure for one patch is ignored and the
                    // loop moves to the next.
                    if (!resume)
                    {
                        foreach (Patch item in _patchListToDownload)
                        {
                            try
                            {
                                if (System.IO.File.Exists(item.DownLoadPath))
                                {
                                    if (IsFileIncompletelyDownload(item.UrlPath, item.DownLoadPath))
                                    {
                                        System.IO.File.Delete(item.DownLoadPath);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    
                    // The download gets its own thread so this thread is free to poll _abortFlag
                    // while the download manager works.
                    ThreadStart downloadStart = new ThreadStart(
                        delegate()
                        {
                            DownLoad(_patchListToDownload);
                        });
                    Thread downloadThread = new Thread(downloadStart);
                    downloadThread.IsBackground = true;
                    downloadThread.Start();

                    // An abort is noticed within about a second. Clearing _abortFlag after the
                    // cancel means CancelDownloading is issued once per request. _abortForInstall
                    // stays set so the pending install and completion steps are skipped.
                    while (downloadThread.IsAlive)
                    {
                        Thread.Sleep(1000);
                        if (_abortFlag)
                        {
                            _downloadManager.CancelDownloading();
                            _abortForInstall = true;
                            _abortFlag = false;
                        }
                    }

                    // The cleanup runs whenever the download thread ends without an abort,
                    // whatever the download's result was.
                    if (!_abortForInstall)
                    {
                        DownLoadCompleted();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread. It matches ids as the download does, installs the patches
        /// in order and builds one history record per patch, then deletes the CSV and writes the
        /// history. The result lists hold ids, each followed by a comma: if A installs and B fails,
        /// successful is "A," and failed is "B,".
        /// </summary>
        public void InstallUpdates(List<UpdateSoftwareItemContract> updates, int updateMethod)
        {
            if (null == _notification)
            {
                _notification = ApplicationService.GetInstanceOf<INotification>();
            }
            if (null == _localize)
            {
                _localize = ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            if (null != _notification && null != _localize)
            {
                _notification.SetSystemTrayTooltipAsync(_localize.GetLocalizedResource<string>("ManageMyUpdateBL", "14.01_TaskbarToolTip_4"));
            }

            GetPatchInfoFromFile();
            // The counter starts at 1, so InstallPatch raises OnInstallUpdateStart for the first
            // patch and OnInstallNextUpdate for the rest.
            int installCount = 0;
            List<SoftwareData> historyList = new List<SoftwareData>();
            if (updates != null && updates.Count > 0)
            {
                if (_patchListToInstall != null && _patchListToInstall.Count > 0)
                {
                    _patchListToInstall.Clear();
                }

                foreach (UpdateSoftwareItemContract tempItem in updates)
                {
                    foreach (SelfHealPatch tempPatch in _patchInfoList)
                    {
                        if (tempItem.Id.Equals(tempPatch.Id))
                        {
                            _patchListToInstall.Add(tempPatch);
                        }
                    }
                }

                if (_patchListToInstall != null && _patchListToInstall.Count > 0)
                {
                    string updateId = string.Empty;
                    string updatedSuccessfulList = string.Empty;
                    string updatedFailedList = string.Empty;
                    UpdateErrorType errcode = UpdateErrorType.Success;
                    bool update = false;
                    foreach (SelfHealPatch item in _patchListToInstall)
                    {
                        installCount++;
                        updateId = item.Id;
                        update = InstallPatch(item, installCount, ref errcode);
                        // CriticalUpdates maps to the Critical history group, None maps to Apps,
                        // and any other priority type stays OS.
                        SoftwareDataGroup group = SoftwareDataGroup.OS;
                        if (SoftwarePriorityType.CriticalUpdates == item.SoftwarePriorityType)
                        {
                            group = SoftwareDataGroup.Critical;
                        }
                        else if (item.SoftwarePriorityType == SoftwarePriorityType.None)
                        {
                            group = SoftwareDataGroup.Apps;
                        }

                        // An empty error code marks success in history. A failure stores the name
                        // of errcode's current enum value.
                        string historyErrcode = string.Empty;
                        if (update)
                        {
                            historyErrcode = "";
                            updatedSuccessfulList += item.Id;
                            updatedSuccessfulList += ",";
                        }
                        else
                        {
                            historyErrcode = errcode.ToString();
                            updatedFailedList += item.Id;
                            updatedFailedList += ",";
                        }

                        historyList.Add(new SoftwareData()
                        {
                            Category = HistoryCategory.Software,
                            Group = group,
                            InstalledMethod = SoftwareDataMethod.SelfHeal,
                            Name = item.Title,
                            Description = item.Title,
                            LinkText = "Learn More",
                            Installed = DateTime.Now,
                            Status = string.Empty,
                            ErrorCode = historyErrcode
                        });
                    }

                    // After this, a reload from file finds nothing. The in-memory list is kept,
                    // though, so later calls in the same instance can still match.
                    if (System.IO.File.Exists(_patchInfoData))
                    {
                        System.IO.File.Delete(_patchInfoData);
                    }

                    _selfHealCommon.AddUpdateHistory(historyList);

                    ManageMyUpdateAPI.UpdateAPI.InstallCompleteEventArgs installArgs = new ManageMyUpdateAPI.UpdateAPI.InstallCompleteEventArgs();
                    installArgs.mechanismType = UpdateMechanismType.SelfHeal;
                    installArgs.updatedFailedList = updatedFailedList;
                    installArgs.updtedSuccessfulList = updatedSuccessfulList;
                    // Raised only when at least one requested id matched a known patch. Otherwise
                    // the method ends without any completion event.
                    if (null != OnInstallCompleted)
                    {
                        OnInstallCompleted(this, installArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Only sets a flag. The download loop acts on it within about a second, and through
        /// _abortForInstall it also stops InstallPatch from installing.
        /// </summary>
        public void AbortUpdates()
        {
            _abortFlag = true;
        }

        /// <summary>
        /// Get the interval to global auto update, it should be 0 after vdm finish
        /// </summary>
        /// <returns></returns>
        public int GetAutoUpdateInterval()
        {
            return 0;
        }

        public void GetSupportWebSiteURL(ref string supportWebSiteURL, ref string onlineHelpURL, ref string modelSupportPageURL)
        {
            //unused
        }

        /// <summary>
        /// No configuration object is kept here. Callers get null, and SaveConfigSetting ignores
        /// its argument.
        /// </summary>
        public VUConfigSettingMgr GetConfigSetting()
        {
            return null;
        }

        public void SaveConfigSetting(VUConfigSettingMgr configSettings)
        {
        }

        public VUConfigSettingMgr RestoreConfigSetting()
        {
            return null;
        }

        public void CheckForUpdateIsRunning(ref bool updating)
        {
            //unused
        }

        public void ContinueProcessingAfterSuspend()
        {
            //unused
        }

        public void OpenManualUpdateDirectory(string updateID, ref string updateDirectory)
        {
            //unused
        }

        public void GetSoftwareUpdateInfo(string epidList, ref List<UpdateSoftwareItemContract> SoftwareList)
        {
            //unused
        }

        public void GetSoftwareUpdateInfo(string epidList, ref List<UpdateSoftwareItem> SoftwareList)
        {
            //unused
        }

        public void UnRegistryEvent()
        {
            //unused
        }

        /// <summary>
        /// Only checked items that match a catalog entry count. resume becomes true as soon as any
        /// of them is partially downloaded, and false if all are complete or missing. With no
        /// matches it is left as passed in. For example, patches with 10 MB on the server and local
        /// files of 10 MB and 3 MB give true.
        /// </summary>
        public void CheckForResumeBrokenDownload(List<UpdateSoftwareItem> updates, ref bool resume)
        {
            GetPatchInfoFromFile();
            // A local list, so the shared download list is not changed by this check.
            List<Patch> _patchListToDownload = new List<Patch>();
            
            if (updates != null && updates.Count > 0)
            {
                foreach (UpdateSoftwareItem tempupdate in updates)
                {
                    foreach (SelfHealPatch tmepPatch in _patchInfoList)
                    {
                        if (tempupdate.CheckedUpdate && tempupdate.Id.Equals(tmepPatch.Id))
                        {
                            Patch patchItem = new Patch()
                            {
                                Id = tmepPatch.Id,
                                Title = tmepPatch.Title,
                                FileName = tmepPatch.FileName,
                                UrlPath = tmepPatch.UrlPath,
                                FileCrc = tmepPatch.FileCrc,
                                PatchPriority = tmepPatch.PatchPriority,
                                DownLoadPath = tmepPatch.DownLoadPath
                            };
                            _patchListToDownload.Add(patchItem);
                        }
                    }
                }
            }

            // An exception, such as a failed size query, stops the scan. resume then keeps
            // whatever value it had when the failure occurred.
            try
            {
                if (_patchListToDownload != null && _patchListToDownload.Count > 0)
                {
                    foreach (Patch item in _patchListToDownload)
                    {
                        if (IsFileIncompletelyDownload(item.UrlPath, item.DownLoadPath))
                        {
                            resume = true;
                            break;
                        }
                        resume = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string[] GetNotificationInfo(ref string[] strNotificaionData)
        {
            //unused
            return null;
        }

        /// <summary>
        /// The argument is copied into the DC flag. Passing true stops InstallPatch from installing
        /// anything until this is called again with false.
        /// </summary>
        public void PowerStateChangeingToDC(bool bInstallFailed)
        {
            if (bInstallFailed)
            {
                _bPowerStateIsDC = true;
            }
            else
            {
                _bPowerStateIsDC = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removes the whole parent folder of each queued patch's download path, but only when that
        /// folder lies inside the self-heal folder. A path with no backslash makes Substring throw,
        /// and that patch is skipped like any other failure.
        /// </summary>
        private void DeleteFileWhenDownloadFail()
        {
            if (_patchListToDownload != null && _patchListToDownload.Count > 0)
            {
                foreach (Patch item in _patchListToDownload)
                {
                    try
                    {
                        int index = item.DownLoadPath.LastIndexOf('\\');
                        string folder = item.DownLoadPath.Substring(0, index);
                       
                        if (IsInsideSelfHealFolder(folder) && Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute and given exactly one trailing separator before a
        /// case-insensitive prefix test. This way a base of C:\SH\ accepts C:\SH\p1 but not C:\SH2.
        /// An empty base path means the current directory. The base folder itself also passes.
        /// </summary>
        private static bool IsInsideSelfHealFolder(string folder)
        {
            string baseFolder = VCPathManager.SelfHealFolderPath;
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only when the local file exists and is shorter than the size the server reports.
        /// For example, with 10,000 bytes on the server, a 4,000-byte file gives true, and a
        /// missing or 10,000-byte file gives false. The server is queried even when the file is
        /// missing, and a bad URI or query failure is thrown to the caller.
        /// </summary>
        private bool IsFileIncompletelyDownload(string urlPathOnServer, string localPath)
        {
            bool flag = false;

            Uri uri = new Uri(urlPathOnServer);
            long fileSize = _downloadManager.GetTotalSize(uri);
            long offset = 0;

            //check if offset file is downloaded completely
            if (File.Exists(localPath))
            {
                FileInfo fileInfo = new FileInfo(localPath);
                offset = fileInfo.Length;
                if (offset < fileSize)
                    flag = true;
            }

            return flag;
        }

        /// <summary>
        /// Converts byte counts to megabytes rounded to two decimals, so 3,145,728 bytes gives
        /// 3.00. Speed is the rounded downloaded megabytes divided by UsedTime. The event is raised
        /// even when the info is null or a conversion fails, and in that case it carries default
        /// values.
        /// </summary>
        private void OnDownloadPercentChanged(object sender, DownloadPercentChangedEventArgs e)
        {
            ManageMyUpdateAPI.UpdateAPI.ProcessChangedEventArgs processChangedEvent = new ManageMyUpdateAPI.UpdateAPI.ProcessChangedEventArgs();
            try
            {
                if (null != e.DownloadingInfo)
                {
                    float downloadedSize = Convert.ToSingle(e.DownloadingInfo.DownloadedBytes);
                    float totalDownloadSize = Convert.ToSingle(e.DownloadingInfo.TotalBytes);

                    string downloadMB = (downloadedSize / 1024 / 1024).ToString("0.00");
                    string totalMB = (totalDownloadSize / 1024 / 1024).ToString("0.00");
                    processChangedEvent.downloadedSize = Convert.ToDouble(downloadMB);
                    processChangedEvent.totalDownloadSize = Convert.ToDouble(totalMB);
                    processChangedEvent.downloadSpeed = (processChangedEvent.downloadedSize) / (e.DownloadingInfo.UsedTime);
                    processChangedEvent.EPID = e.DownloadingInfo.ID;
                }
            }
            catch
            {
            }

            if (null != OnDownloadProgressChanged)
            {
                OnDownloadProgressChanged(this, processChangedEvent);
            }
        }

        /// <summary>
        /// The EPID reported is the last entry of InstalledPatchList. The completed event is raised
        /// only for a result of 0; any other result raises nothing here.
        /// </summary>
        private void OnCompletedDownload(object sender, DownloadCompleteEventArgs e)
        {
            BaseEventArgs OnDownloadUpdateComplete = new BaseEventArgs();
            OnDownloadUpdateComplete.mechanismType = ManageMyUpdateAPI.UpdateAPI.UpdateMechanismType.SelfHeal;
            if (e.InstalledPatchList != null && e.InstalledPatchList.Count > 0)
            {
                OnDownloadUpdateComplete.EPID = e.InstalledPatchList[e.InstalledPatchList.Count - 1].Id;
            }
            if (0 == e.DownloadResult)
            {
                if (null != OnDownloadCompleted)
                {
                    OnDownloadCompleted(this, OnDownloadUpdateComplete);
                }
            }
        }

        private void OnDownloadStart(object sender, DownloadBaseEventArgs args)
        {
            BaseEventArgs updateArgs = new BaseEventArgs();
            updateArgs.EPID = args.EPID;
            updateArgs.mechanismType = ManageMyUpdateAPI.UpdateAPI.UpdateMechanismType.SelfHeal;
            if (null != OnDownloadUpdateStart)
            {
                OnDownloadUpdateStart(this, updateArgs);
            }
        }

        private void OnDownloadNext(object sender, DownloadBaseEventArgs args)
        {
            BaseEventArgs nextArgs = new BaseEventArgs();
            nextArgs.EPID = args.EPID;
            nextArgs.mechanismType = ManageMyUpdateAPI.UpdateAPI.UpdateMechanismType.SelfHeal;
            if (null != OnDownloadNextUpdate)
            {
                OnDownloadNextUpdate(this, nextArgs);
            }
        }

        /// <summary>
        /// In VAU mode the partial download folders are removed before listeners are told of the
        /// failure.
        /// </summary>
        private void OnDownloadFail(object sender, DownloadFailEventArgs args)
        {
            DownloadErrorEventArgs failedArgs = new DownloadErrorEventArgs();
            failedArgs.EPID = args.EPID;
            failedArgs.mechanismType = ManageMyUpdateAPI.UpdateAPI.UpdateMechanismType.SelfHeal;
            failedArgs.Error = args.Error;
            if (_bIsVAU)
            {
                DeleteFileWhenDownloadFail();
            }
            if (null != OnDownloadFailed)
            {
                OnDownloadFailed(this, failedArgs);
            }
        }

        /// <summary>
        /// The start or next event is raised before any checks, even when installing is blocked. A
        /// non-empty FileCrc must match or the result is InvalidCRC. A file that fails the
        /// signature check returns false without changing errorCode. A signed file is launched with
        /// "/s" from its own folder, and the result is true once it is launched. Any exception
        /// gives false.
        /// </summary>
        private bool InstallPatch(SelfHealPatch patchItem, int installedUpdatesNumber, ref UpdateErrorType errorCode)
        {
            bool result = false;
             
            try
            {
                if (patchItem != null)
                {
                    ManageMyUpdateAPI.UpdateAPI.InstallUpdateEventArgs updateMMUpdateEvent = new ManageMyUpdateAPI.UpdateAPI.InstallUpdateEventArgs();
                    updateMMUpdateEvent.EPID = patchItem.Id;

                    string filePath = patchItem.DownLoadPath;
                    // The working folder is the download path up to its last backslash. A path
                    // without one throws, and the method returns false.
                    int index = filePath.LastIndexOf("\\");
                    string folder = filePath.Substring(0, index);

                    if (1 == installedUpdatesNumber)
                    {
                        if (null != OnInstallUpdateStart)
                        {
                            OnInstallUpdateStart(this, updateMMUpdateEvent);
                        }
                    }
                    else
                    {
                        if (null != OnInstallNextUpdate)
                        {
                            OnInstallNextUpdate(this, updateMMUpdateEvent);
                        }
                    }

                    // When aborted or on DC power, nothing is verified, launched or deleted, and
                    // the result stays false.
                    if (!_abortForInstall && !_bPowerStateIsDC)
                    {
                        //check crc
                        if (!string.IsNullOrEmpty(patchItem.FileCrc) && !_selfHealCommon.IsCRCSame(patchItem.DownLoadPath, patchItem.FileCrc))
                        {
                            errorCode = UpdateErrorType.InvalidCRC;
                            result = false;
                        }
                        else if (VCCommonFunc.Instance.VerifyDigitalSignature(filePath))
                        {
                            VCCommonFunc.Instance.LaunchProgram(filePath, "/s", folder, true);
                            if (!_selfHealCommon.IsPELVOVANRegKeyExisting(patchItem.FileName))
                            {
                                _selfHealCommon.CreatePELVOVANRegKey(patchItem.FileName);
                            }
                            result = true; 
                        }
                        // The folder is removed after a CRC mismatch, a failed signature check or
                        // a launch alike, so a failed patch must be downloaded again before a
                        // retry.
                        if (IsInsideSelfHealFolder(folder) && Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Only the auto-install and critical-only values are assigned from the current settings.
        /// The two pay-as-you-go references keep the values they had on entry.
        /// </summary>
        private void IsAutoInstall(ref bool enableAutoUpdate, ref bool criticalUpdatesOnly, ref bool usePayAsYouGo, ref bool promptBeforeConnectPayAsYouGo)
        {
            UpdateConfigSettingMgr settingMgr = new UpdateConfigSettingMgr();
            UpdateConfigSettings curSettings = settingMgr.GetConfigSetting();
            enableAutoUpdate = curSettings.AutoInstallUpdates;
            criticalUpdatesOnly = curSettings.AutoInstallOnlyCriticalUpdates;
        }

        /// <summary>
        /// Detaching before attaching keeps a single set of handlers however many downloads run.
        /// The polling loop in DownloadUpdatesInternal lasts as long as this method runs.
        /// </summary>
        private void DownLoad(List<Patch> listItem)
        {
            if (!_abortFlag)
            {
                if (null != _downloadManager)
                {
                    RegistryCallbackEvent(false);
                    RegistryCallbackEvent(true);

                    _downloadManager.Download(listItem);
                }
            }
        }

        /// <summary>
        /// Uses a fresh helper instance rather than the shared one to clear the bucket id
        /// dictionary after an unaborted download.
        /// </summary>
        private void DownLoadCompleted()
        {
            SelfHealCommon selfHealCommom = new SelfHealCommon(_commonFunc);
            selfHealCommom.CleanBucketIdDict(); 
        }

        /// <summary>
        /// The catalog URL is XmlFilePath followed by the model name and ".xml"; model M gives
        /// XmlFilePath + "M.xml". A stale local XML is removed first. The list is parsed only when
        /// the download returns 0, and the XML is deleted afterwards in every case. With no model
        /// name or a failed download, an empty list comes back.
        /// </summary>
        private List<SelfHealPatch> GetPatchListByPriority(Priority priority)
        {
            List<SelfHealPatch> patchInfoList = new List<SelfHealPatch>();
            StringBuilder url = new StringBuilder(_selfHealCommon.XmlFilePath);

            string modelName = string.Empty;
            if (_selfHealCommon.GetModelName(ref modelName))
            {
                url.Append(modelName);
                url.Append(".xml");

                if (Directory.Exists(VCPathManager.SelfHealFolderPath))
                {
                    if (File.Exists(_selfHealCommon.XmlFileName))
                    {
                        File.Delete(_selfHealCommon.XmlFileName);
                    }
                }
                else
                {
                    Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
                }

                if (null != _downloadManager)
                {
                    if (0 == _downloadManager.DownLoadXmlFile(url.ToString(), _selfHealCommon.XmlFileName))
                    {
                        _selfHealCommon.GetPatchListFromXml(ref patchInfoList, priority);
                    }
                }
            }

            try
            {
                if (File.Exists(_selfHealCommon.XmlFileName))
                {
                    File.Delete(_selfHealCommon.XmlFileName);
                }
            }
            catch { }

            return patchInfoList;
        }

        /// <summary>
        /// true attaches the five download-manager handlers and false detaches them. With no
        /// download manager it does nothing.
        /// </summary>
        private void RegistryCallbackEvent(bool registry)
        {
            if (null != _downloadManager)
            {
                if (registry)
                {
                    _downloadManager.DownLoadCompleted += OnCompletedDownload;
                    _downloadManager.DownloadPercentChanged += OnDownloadPercentChanged;
                    _downloadManager.DownloadStart += OnDownloadStart;
                    _downloadManager.DownloadNext += OnDownloadNext;
                    _downloadManager.DownloadFail += OnDownloadFail;
                }
                else
                {
                    _downloadManager.DownLoadCompleted -= OnCompletedDownload;
                    _downloadManager.DownloadPercentChanged -= OnDownloadPercentChanged;
                    _downloadManager.DownloadStart -= OnDownloadStart;
                    _downloadManager.DownloadNext -= OnDownloadNext;
                    _downloadManager.DownloadFail -= OnDownloadFail;
                }
            }
        }

        /// <summary>
        /// Loads only when the in-memory list is empty and the CSV exists, so a fresh check always
        /// wins. The group is always set to Other on reload. The eighth field gives CriticalUpdates
        /// only when it is exactly "CriticalUpdates"; anything else gives None. A line with fewer
        /// than eight fields throws, which stops the load but keeps the lines already parsed.
        /// </summary>
        private void GetPatchInfoFromFile()
        {
            if (_patchInfoList == null)
            {
                _patchInfoList = new List<SelfHealPatch>();
            }

            try
            {
                if (_patchInfoList.Count == 0 && System.IO.File.Exists(_patchInfoData))
                {
                    string[] tempContent = System.IO.File.ReadAllLines(_patchInfoData);

                    foreach (string item in tempContent)
                    {
                        string[] tempInfo = item.Split(',');
                        SoftwarePriorityType sp = SoftwarePriorityType.None;
                        if (tempInfo[7].Equals("CriticalUpdates"))
                        {
                            sp = SoftwarePriorityType.CriticalUpdates;
                        }
                        else
                        {
                            sp = SoftwarePriorityType.None;
                        }

                        SelfHealPatch patch = new SelfHealPatch()
                        {
                                Id = tempInfo[0],
                             Title = tempInfo[1],
                          FileName = tempInfo[2],
                           UrlPath = tempInfo[3],
                           FileCrc = tempInfo[4],
                     PatchPriority = tempInfo[5],
                      DownLoadPath = tempInfo[6],
  UpdatePatchGroup = SoftwareUpdateGroup.Other,
SoftwarePriorityType = sp
                        };
                        _patchInfoList.Add(patch);
                    }
                }
            }
            catch { }
        }

        #endregion
    }
}
