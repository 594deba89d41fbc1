/*
 * Wraps the update service COM object held in _objectVUpdate. Public methods pass check, download,
 * install, abort, settings and notification requests to it, and turn its comma-separated id lists
 * and per-id XML replies into UpdateSoftwareItem or UpdateSoftwareItemContract lists through
 * AnalysisUpdateXMLStream. The callback methods the service invokes during download and install
 * become this class's events, each tagged PELVOVAN where the args carry a mechanism type.
 * GetAvailableUpdates also stores the notification id list that GetNotificationInfo reads later.
 * DownloadUpdates remembers the requested items, and DownloadProgressChanged uses them with the
 * start time reset by DownloadUpdateStart or DownloadNextUpdate. When the service object is null,
 * most methods skip the service and return defaults, and nearly all service calls sit inside
 * catches that swallow errors.
 */
using System;
using System.Collections.Generic;
using ManageMyUpdateAPI.UpdateAPI;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.App;
using VUAgentLib;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.DataContract;
namespace ManageMyUpdateBL.UpdateMechanism
{
    public partial class VUpdateMechanism : IUpdateMechanism, _IMiteVelObjectEvents
    {
        #region IUpdateMechanism Members
        /// <summary>
        /// Bit flags for the kinds of information a check found. The service's pInfo word and the
        /// value returned by GetAvailableUpdates are OR-combinations of them. For example, 0x1 |
        /// 0x2 | 0x4 = 7 means notifications, update modules and new software were all reported.
        /// </summary>
        private enum RetrieveInfoType
        {
            RIT_NOUPDATE = 0,
            /// <summary>
            /// 获取Notification信息
            /// </summary>
            RIT_NOTIFICATION = 0x00000001,
            /// <summary>
            /// 获取UpdateModule信息
            /// </summary>
            RIT_UPDATEMODULE = 0x00000002,
            /// <summary>
            /// 获取NewSoftware信息
            /// </summary>
            RIT_NEWSOFTWARE = 0x00000004,
            /// <summary>
            /// 获取Auto Update信息
            /// </summary>
            RIT_AUTOUPDATE = 0x00000008
        }
        /// <summary>
        /// 通知IDList
        /// </summary>
        private string _notificationIDList = string.Empty;
        private const string UPDATE_ID_LIST = "UpdateIDList";
        /// <summary>
        /// LangRegion
        /// </summary>
        private string _langRegion = string.Empty;
        /// <summary>
        /// NewSoftware的String类型
        /// </summary>
        private const string newSoftware = "New Software";
        /// <summary>
        /// Updatemodule的String类型
        /// </summary>
        private const string updateModule = "";
        /// <summary>
        /// AutoUpdates的String类型
        /// </summary>
        private const string autoUpdates = "Auto Updates";
        /// <summary>
        /// 下载的项
        /// </summary>
        private List<UpdateSoftwareItemContract> _downloadUpdate = new List<UpdateSoftwareItemContract>();
        /// <summary>
        /// 配置设置信息
        /// </summary>
        VUConfigSettingMgr ConfigSettings = new VUConfigSettingMgr();
        /// <summary>
        /// VU COM组件
        /// </summary>
        VUAgentLib.MiteVelObject _objectVUpdate = null;
        /// <summary>
        /// 开始时间
        /// </summary>
        DateTime _beginDownloadTime = DateTime.Now;
        /// <summary>
        /// 当前时间
        /// </summary>
        DateTime _currentTime = DateTime.Now;
        /// <summary>
        /// 开始下载事件
        /// </summary>
        public event DownloadUpdateStartEventHandler OnDownloadUpdateStart;
        /// <summary>
        /// 下载进度事件
        /// </summary>
        public event DownloadProgressChangedEventHandler OnDownloadProgressChanged;
        /// <summary>
        /// 下载下一个更新事件
        /// </summary>
        public event DownloadNextUpdateEventHandler OnDownloadNextUpdate;
        /// <summary>
        /// 下载失败事件
        /// </summary>
        public event DownloadFailedEventHandler OnDownloadFailed;
        /// <summary>
        /// 下载完成事件
        /// </summary>
        public event DownloadCompletedEventHandler OnDownloadCompleted;
        /// <summary>
        /// 开始安装事件
        /// </summary>
        public event InstallUpdateStartEventHandler OnInstallUpdateStart;
        /// <summary>
        /// 安装下一个更新事件
        /// </summary>
        public event InstallNextUpdateEventHandler OnInstallNextUpdate;
        /// <summary>
        /// 安装完成事件
        /// </summary>
        public event InstallCompletedEventHandler OnInstallCompleted;
        /// <summary>
        /// 重启后继续安装事件
        /// </summary>
        public event ContinueInstallingAfterRebootingEventHandler OnContinueInstallingAfterRebooting;
        /// <summary>
        /// 关机后继续安装事件
        /// </summary>
        public event ContinueInstallingAfterShutdownEventHandler OnContinueInstallingAfterShutdown;
        /// <summary>
        /// 关机安装完成事件
        /// </summary>
        public event InstallCompleteAfterShutdownEventHandler OnInstallCompleteAfterShutdown;
        /// <summary>
        /// 重启后安装完成事件
        /// </summary>
        public event InstallCompleteAfterRebootingEventHandler OnInstallCompleteAfterRebooting;
        /// <summary>
        /// 构造函数
        /// </summary>
        public VUpdateMechanism()
        {
            // Both the object creation and the callback registration below sit inside this try, so
            // a failure in either one ends up in the catch.
            try
            {
                // Creates the update service's COM object (class FF400668-95B6-41CA-922E-125E5482B0B7).
                // If creation fails, the catch leaves _objectVUpdate null, and every public method
                // then skips the service and returns its default.
                _objectVUpdate = new VUAgentLib.MiteVelObjectClass();
                // Callbacks are registered at construction only when the hosting process is
                // ManageMyUpdate. In other hosts, within this class, registration first happens in
                // DownloadUpdates.
                if (AppCore.HostProcess == VCHostProcess.ManageMyUpdate)
                {
                    // RegistryCallbackEvent is called with false and then with true, in that
                    // order. DownloadUpdates repeats the same pair, while UnRegistryEvent makes
                    // only the false call.
                    RegistryCallbackEvent(false);
                    RegistryCallbackEvent(true);
                }
            }
            catch
            {
                _objectVUpdate = null;
            }
        }
        /// <summary>
        /// 取消事件注册
        /// </summary>
        public void UnRegistryEvent()
        {
            // If the false call throws, the service object is dropped, so later calls in this
            // class skip the service and return their defaults.
            try
            {
                if (_objectVUpdate != null)
                {
                    RegistryCallbackEvent(false);
                }
            }
            catch
            {
                _objectVUpdate = null;
            }
        }
        /// <summary>
        /// 设置LangRegion
        /// </summary>
        /// <param name="cultureName">cultureName的参数值</param>
        public void SetCurrentCultureName(string cultureName)
        {
            // The stored culture name is the language argument for every later
            // GetSoftwareUpdateInfo and GetNotificationInfo call on the service. Until this method
            // is called, that argument is an empty string.
            _langRegion = cultureName;
        }
        /// <summary>
        /// 获取可获取的更新
        /// </summary>
        /// <param name="checkVAUOnly">使用VAU更新的参数值</param>
        /// <param name="forceRefresh">强制刷新的参数值</param>
        /// <param name="listItem">列表项</param>
        /// <returns>返回值</returns>
        public uint GetAvailableUpdates(bool checkVAUOnly, bool forceRefresh, ref List<UpdateSoftwareItem> listItem)
        {
            /// <summary>
            ///获取更新信息
            /// </summary>
            uint retOut = (uint)RetrieveInfoType.RIT_NOUPDATE;
            // These locals receive the outputs of CheckForSoftwareUpdates: the update module id
            // list, the new software id list, the flag word pInfo and the notification id list.
            string updateModuleIDs = string.Empty;
            string newSoftwareIDs = string.Empty;
            int pInfo = 0;
            string notificationIDs = string.Empty;
            // With no service object, the method returns RIT_NOUPDATE (0) and listItem is left
            // untouched.
            if (_objectVUpdate != null)
            {
                try
                {
                    // A return code of 0 means the check succeeded. Any other code leaves the
                    // result at 0 and adds no items.
                    if (0 == _objectVUpdate.CheckForSoftwareUpdates(checkVAUOnly, forceRefresh, out pInfo, out updateModuleIDs, out newSoftwareIDs, out notificationIDs))
                    {
                        // A zero flag word means nothing was found, so the result stays
                        // RIT_NOUPDATE.
                        if (0 == pInfo)
                        {
                            retOut = (uint)RetrieveInfoType.RIT_NOUPDATE;
                        }
                        else
                        {
                            // This branch runs only when checkVAUOnly is true and bit 0x8 is set.
                            // It then assigns 0x8 outright, so module, new software and
                            // notification bits are not reported even if present. When
                            // checkVAUOnly is false, bit 0x8 is ignored and the branch below runs.
                            if (checkVAUOnly && (int)RetrieveInfoType.RIT_AUTOUPDATE == (pInfo & (int)RetrieveInfoType.RIT_AUTOUPDATE))
                            {
                                // Auto-update ids are taken from the update module list. Split
                                // always yields at least one entry, so an empty list still causes
                                // one lookup with an empty id.
                                string[] updateList = updateModuleIDs.Split(',');
                                for (int i = 0; i < updateList.Length; ++i)
                                {
                                    string analysisUpdateData = string.Empty;
                                    // Each id is looked up separately in the current language, and
                                    // ids whose lookup returns nonzero are skipped. Items tagged
                                    // autoUpdates come out of the parser with
                                    // UpdateMethod.OFFLINE.
                                    if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateList[i], _langRegion, out analysisUpdateData))
                                    {
                                        AnalysisUpdateXMLStream(analysisUpdateData, updateList[i], autoUpdates, ref listItem);
                                    }
                                }
                                // The bit is set after the loop, so an exception inside the loop
                                // leaves it unset while any items already appended stay in
                                // listItem.
                                retOut = (uint)RetrieveInfoType.RIT_AUTOUPDATE;
                            }
                            else
                            {
                                // In this branch each flag is tested on its own and ORed into the
                                // result. For example, pInfo 0x6 gives 0x6, and the list receives
                                // module items followed by new software items.
                                if ((int)RetrieveInfoType.RIT_UPDATEMODULE == (pInfo & (int)RetrieveInfoType.RIT_UPDATEMODULE))
                                {
                                    string[] updateList = updateModuleIDs.Split(',');
                                    for (int i = 0; i < updateList.Length; ++i)
                                    {
                                        string analysisUpdateData = string.Empty;
                                        if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateList[i], _langRegion, out analysisUpdateData))
                                        {
                                            // Items from the module list are tagged with the
                                            // updateModule category key. That key is neither
                                            // newSoftware nor autoUpdates, so these items get the
                                            // online update method and no new software handling.
                                            AnalysisUpdateXMLStream(analysisUpdateData, updateList[i], updateModule, ref listItem);
                                        }
                                    }
                                    // ORed rather than assigned, so bits set by later groups
                                    // accumulate on top of this one.
                                    retOut |= (uint)RetrieveInfoType.RIT_UPDATEMODULE;

                                }
                                // New software ids come from their own list, separate from the
                                // module ids.
                                if ((int)RetrieveInfoType.RIT_NEWSOFTWARE == (pInfo & (int)RetrieveInfoType.RIT_NEWSOFTWARE))
                                {
                                    string[] updateList = newSoftwareIDs.Split(',');
                                    for (int i = 0; i < updateList.Length; ++i)
                                    {
                                        string analysisUpdateData = string.Empty;
                                        if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateList[i], _langRegion, out analysisUpdateData))
                                        {
                                            // Tagging with newSoftware makes the parser mark the
                                            // item as NEW_SOFTWARE, pick a NEW_ group and reset
                                            // IsInstalled to false.
                                            AnalysisUpdateXMLStream(analysisUpdateData, updateList[i], newSoftware, ref listItem);
                                        }
                                    }
                                    retOut |= (uint)RetrieveInfoType.RIT_NEWSOFTWARE;
                                }
                                // Notification details are not fetched here; only the raw id list
                                // is stored for GetNotificationInfo. When this bit is absent, the
                                // earlier stored list is left as it was.
                                if ((int)RetrieveInfoType.RIT_NOTIFICATION == (pInfo & (int)RetrieveInfoType.RIT_NOTIFICATION))
                                {
                                    _notificationIDList = notificationIDs;
                                    retOut |= (uint)RetrieveInfoType.RIT_NOTIFICATION;
                                }

                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Any exception from the service or the parser is swallowed by the catch above. The
            // caller still gets the bits set before the throw, and listItem keeps the items
            // already added.
            return retOut;
        }
        /// <summary>
        /// 获取可获取的更新数据契约
        /// </summary>
        /// <param name="checkVAUOnly">使用VAU更新的参数值</param>
        /// <param name="forceRefresh">强制刷新的参数值</param>
        /// <param name="listItem">列表项</param>
        /// <returns>返回值</returns>
        public uint GetAvailableUpdates(bool checkVAUOnly, bool forceRefresh, ref List<UpdateSoftwareItemContract> listItem)
        {
            /// <summary>
            ///获取更新信息
            /// </summary>
            uint retOut = (uint)RetrieveInfoType.RIT_NOUPDATE;
            // Same flow as the UpdateSoftwareItem overload. Here the items are built by the
            // contract overload of AnalysisUpdateXMLStream, which groups new software differently
            // and also fills DownloadSize.
            string updateModuleIDs = string.Empty;
            string newSoftwareIDs = string.Empty;
            int pInfo = 0;
            string notificationIDs = string.Empty;
            // A null service object gives RIT_NOUPDATE with no items.
            if (_objectVUpdate != null)
            {
                try
                {
                    // Only a zero return code from the service check leads to any parsing.
                    if (0 == _objectVUpdate.CheckForSoftwareUpdates(checkVAUOnly, forceRefresh, out pInfo, out updateModuleIDs, out newSoftwareIDs, out notificationIDs))
                    {
                        if (0 == pInfo)
                        {
                            retOut = (uint)RetrieveInfoType.RIT_NOUPDATE;
                        }
                        else
                        {
                            // Bit 0x8 counts only for a VAU-only check. In that case it replaces
                            // every other bit in the result.
                            if (checkVAUOnly && (int)RetrieveInfoType.RIT_AUTOUPDATE == (pInfo & (int)RetrieveInfoType.RIT_AUTOUPDATE))
                            {
                                // As in the other overload, auto-update ids are read from the
                                // update module list.
                                string[] updateList = updateModuleIDs.Split(',');
                                for (int i = 0; i < updateList.Length; ++i)
                                {
                                    string analysisUpdateData = string.Empty;
                                    if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateList[i], _langRegion, out analysisUpdateData))
                                    {
                                        // The autoUpdates tag makes the contract item's
                                        // UpdateMethod OFFLINE.
                                        AnalysisUpdateXMLStream(analysisUpdateData, updateList[i], autoUpdates, ref listItem);
                                    }
                                }
                                // Plain assignment rather than OR, so the VAU-only result is
                                // exactly 0x8.
                                retOut = (uint)RetrieveInfoType.RIT_AUTOUPDATE;
                            }
                            else
                            {
                                // Each group below is tested independently, and its bit is ORed in
                                // after its loop finishes.
                                if ((int)RetrieveInfoType.RIT_UPDATEMODULE == (pInfo & (int)RetrieveInfoType.RIT_UPDATEMODULE))
                                {
                                    string[] updateList = updateModuleIDs.Split(',');
                                    for (int i = 0; i < updateList.Length; ++i)
                                    {
                                        string analysisUpdateData = string.Empty;
                                        if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateList[i], _langRegion, out analysisUpdateData))
                                        {
                                            // The updateModule tag keeps the item's update method
                                            // ONLINE.
                                            AnalysisUpdateXMLStream(analysisUpdateData, updateList[i], updateModule, ref listItem);
                                        }
                                    }
                                    retOut |= (uint)RetrieveInfoType.RIT_UPDATEMODULE;

                                }
                                // New software ids have their own list and their own bit, 0x4.
                                if ((int)RetrieveInfoType.RIT_NEWSOFTWARE == (pInfo & (int)RetrieveInfoType.RIT_NEWSOFTWARE))
                                {
                                    string[] updateList = newSoftwareIDs.Split(',');
                                    for (int i = 0; i < updateList.Length; ++i)
                                    {
                                        string analysisUpdateData = string.Empty;
                                        if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateList[i], _langRegion, out analysisUpdateData))
                                        {
                                            // In the contract overload, new software items always
                                            // land in NEW_OPTIONAL_UPDATES.
                                            AnalysisUpdateXMLStream(analysisUpdateData, updateList[i], newSoftware, ref listItem);
                                        }
                                    }
                                    retOut |= (uint)RetrieveInfoType.RIT_NEWSOFTWARE;
                                }
                                // Only the notification id list is kept here. GetNotificationInfo
                                // resolves each id later.
                                if ((int)RetrieveInfoType.RIT_NOTIFICATION == (pInfo & (int)RetrieveInfoType.RIT_NOTIFICATION))
                                {
                                    _notificationIDList = notificationIDs;
                                    retOut |= (uint)RetrieveInfoType.RIT_NOTIFICATION;
                                }

                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // On an exception the bits set so far are returned, and listItem keeps any items
            // already added.
            return retOut;
        }
        /// <summary>
        /// 获取SoftwareUpdate的信息数据契约
        /// </summary>
        /// <param name="epidList">epid的LIst</param>
        /// <param name="SoftwareList">SoftwareList</param>
        public void GetSoftwareUpdateInfo(string epidList, ref List<UpdateSoftwareItemContract> SoftwareList)
        {
            // The epid list is comma-separated. A trailing comma produces an empty final entry,
            // which is still looked up.
            string[] updateIDList = epidList.Split(',');
            for (int i = 0; i < updateIDList.Length; ++i)
            {
                string analysisUpdateData = string.Empty;

                // Each id gets its own try, so a lookup or parse that throws skips only that id
                // and the loop continues with the rest.
                try
                {
                    if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateIDList[i], _langRegion, out analysisUpdateData))
                    {
                        // An empty category is passed. It matches neither newSoftware nor
                        // autoUpdates, so the item gets no new software handling and the ONLINE
                        // method.
                        AnalysisUpdateXMLStream(analysisUpdateData, updateIDList[i], string.Empty, ref SoftwareList);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 获取SoftwareUpdate的信息
        /// </summary>
        /// <param name="epidList">epid的LIst</param>
        /// <param name="SoftwareList">SoftwareList</param>
        public void GetSoftwareUpdateInfo(string epidList, ref List<UpdateSoftwareItem> SoftwareList)
        {
            // Same splitting as the contract overload: one service lookup per comma-separated
            // entry.
            string[] updateIDList = epidList.Split(',');
            for (int i = 0; i < updateIDList.Length; ++i)
            {
                string analysisUpdateData = string.Empty;

                // A failure on one id is swallowed so that the remaining ids are still processed.
                try
                {
                    if (0 == _objectVUpdate.GetSoftwareUpdateInfo(updateIDList[i], _langRegion, out analysisUpdateData))
                    {
                        // Parsed into UpdateSoftwareItem with an empty category, so new software
                        // grouping and the offline method do not apply.
                        AnalysisUpdateXMLStream(analysisUpdateData, updateIDList[i], string.Empty, ref SoftwareList);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 判断更新是否可用
        /// </summary>
        /// <returns>返回値</returns>
        public bool AreUpdatesAvailable()
        {
              // Runs a check that is neither VAU-only nor forced, so only update module and new
              // software items can make the list non-empty. A check that finds only notifications
              // sets a bit but adds no item, so this method returns false. The check also
              // refreshes _notificationIDList when the notification bit is present.
              List<UpdateSoftwareItem> listItem = new List<UpdateSoftwareItem>();
              GetAvailableUpdates(false, false, ref listItem);
              if (listItem.Count > 0)
              { return true; }
              return false;
        }
        /// <summary>
        /// 下载更新
        /// </summary>
        /// <param name="updates">要下载的更新</param>
        /// <param name="resume">恢复下载的参数值</param>
        public void DownloadUpdates(List<UpdateSoftwareItemContract> updates, bool resume, int updateMethod)
        {
            // The service takes ids as one comma-joined string with a trailing comma. For example,
            // items A and B give "A,B,".
            string updatelist = string.Empty;
            // The list is kept so that DownloadProgressChanged can find each item's Size and
            // DownloadComplete can name the last item. It is replaced on every call.
            _downloadUpdate = updates;
            // The loop runs outside the try, so a null updates list throws to the caller.
            for (int i = 0; i < updates.Count; ++i)
            {
                updatelist += updates[i].Id + ",";                
            }
            try
            {
                if (_objectVUpdate != null)
                {
                    // Callbacks are re-registered before each download in any host process, with
                    // the false call first.
                    RegistryCallbackEvent(false);
                    RegistryCallbackEvent(true);
                    // The id string, the resume flag and the updateMethod integer are passed
                    // unchanged. Progress arrives later through the callback methods below.
                    _objectVUpdate.DownloadSoftwareUpdates(updatelist, resume, updateMethod);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 开始更新
        /// </summary>
        /// <param name="updates">要更新的内容</param>
        public void InstallUpdates(List<UpdateSoftwareItemContract> updates, int updateMethod)
        {
            // Uses the same comma-joined format with a trailing comma. Unlike DownloadUpdates,
            // this method neither re-registers callbacks nor changes _downloadUpdate.
            string updatelist = string.Empty;
            for (int i = 0; i < updates.Count; ++i)
            {
                updatelist += updates[i].Id + ",";
            }
            try
            {
                if (_objectVUpdate != null)
                {
                    // Install progress and results come back through InstallUpdateStart,
                    // InstallNextUpdate and InstallComplete.
                    _objectVUpdate.InstallUpdates(updatelist, updateMethod);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 取消更新
        /// </summary>
        public void AbortUpdates()
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // Any error from the abort request is swallowed, so callers get no sign that
                    // it failed.
                    _objectVUpdate.AbortSoftwareUpdates();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 自动更新间隔
        /// </summary>
        /// <returns>返回值</returns>
        public int GetAutoUpdateInterval()
        {
            // Returns 0 when the service object is null or the call throws. Otherwise it returns
            // the value exactly as the service reports it.
            int pulInterval = 0;
            try
            {
                if (_objectVUpdate != null)
                {
                    _objectVUpdate.GetAutoUpdateInterval(out pulInterval);
                }
            }
            catch
            {
            }
            return pulInterval;
        }

        /// <summary>
        /// 获取supportWebSiteURL
        /// </summary>
        /// <param name="supportWebSiteURL">supportWebSiteURL</param>
        /// <param name="onlineHelpURL">onlineHelpURL</param>
        /// <param name="modelSupportPageURL">modelSupportPageURL</param>
        public void GetSupportWebSiteURL(ref string supportWebSiteURL, ref string onlineHelpURL, ref string modelSupportPageURL)
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // With a null service object, the caller's three strings stay as they were
                    // passed in.
                    _objectVUpdate.GetSupportWebSiteURL(out supportWebSiteURL, out onlineHelpURL, out modelSupportPageURL);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 打开手动更新目录
        /// </summary>
        /// <param name="updateID"></param>
        /// <param name="updateDirectory"></param>
        public void OpenManualUpdateDirectory(string updateID, ref string updateDirectory)
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // The directory comes back through updateDirectory. With a null service
                    // object, the caller's value is kept.
                    _objectVUpdate.OpenManualUpdateDirectory(updateID, out updateDirectory);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 执行休眠、唤醒后的操作
        /// </summary>
        public void ContinueProcessingAfterSuspend()
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // Passed straight to the service, with no local state changes.
                    _objectVUpdate.ContinueProcessingAfterSuspend();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 获取config设置信息
        /// </summary>
        /// <returns>返回VUConfigSettingMgr</returns>
        public VUConfigSettingMgr GetConfigSetting()
        {
            try
            {
                // A null service object or an exception makes the method return null, and it also
                // sets the shared ConfigSettings field to null.
                if (_objectVUpdate != null)
                {
                    bool ret = false;
                    // Setting indices 0 to 8 are read one at a time in a fixed order. A read that
                    // returns nonzero leaves that property at its previous value in the shared
                    // object, such as a value from an earlier read or from SaveConfigSetting.
                    if (0 == _objectVUpdate.GetUpdateSetting(0, out ret))
                    {
                        ConfigSettings.PELVOVANAutoUpdate = ret;
                    }
                    if (0 == _objectVUpdate.GetUpdateSetting(1, out ret))
                    {
                        ConfigSettings.OnlyAutoUpdateCritical = ret;
                    }

                    if (0 == _objectVUpdate.GetUpdateSetting(2, out ret))
                    {
                        ConfigSettings.VSSU = ret;
                    }
                    if (0 == _objectVUpdate.GetUpdateSetting(3, out ret))
                    {
                        ConfigSettings.NotifyInternetVSSU = ret;
                    }
                    if (0 == _objectVUpdate.GetUpdateSetting(4, out ret))
                    {
                        ConfigSettings.NotifyImportantInfomation = ret;
                    }

                    if (0 == _objectVUpdate.GetUpdateSetting(5, out ret))
                    {
                        ConfigSettings.NotifyHighPriorityInformationOnly = ret;
                    }
                    if (0 == _objectVUpdate.GetUpdateSetting(6, out ret))
                    {
                        ConfigSettings.NotifyShutdownRestartRequired = ret;
                    }
                    if (0 == _objectVUpdate.GetUpdateSetting(7, out ret))
                    {
                        ConfigSettings.NotifyConnectedToPAYG = ret;
                    }
                    if (0 == _objectVUpdate.GetUpdateSetting(8, out ret))
                    {
                        ConfigSettings.AllowRestartLater = ret;
                    }
                }
                else
                {
                    // The field itself becomes null. A later SaveConfigSetting call with a live
                    // service object assigns it again.
                    ConfigSettings = null;
                }
            }
            catch
            {
                ConfigSettings = null;
            }
            // The shared field instance is returned rather than a copy, so the caller and this
            // class see the same object.
            return ConfigSettings;
        }
        /// <summary>
        /// 保存Config设置信息
        /// </summary>
        /// <param name="configSettings">config设置信息</param>
        public void SaveConfigSetting(VUConfigSettingMgr configSettings)
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // The caller's object becomes the shared ConfigSettings, so later
                    // GetConfigSetting calls write their values into that same instance.
                    ConfigSettings = configSettings;
                    bool ret = false;
                    ret = ConfigSettings.PELVOVANAutoUpdate;
                    // Only indices 0, 1 and 2 are written back. Return codes are not checked, and
                    // a throw stops the remaining writes without undoing the assignment above.
                    _objectVUpdate.SetUpdateSetting(0, ret);
                    ret = ConfigSettings.OnlyAutoUpdateCritical;
                    _objectVUpdate.SetUpdateSetting(1, ret);
                    ret = ConfigSettings.VSSU;
                    _objectVUpdate.SetUpdateSetting(2, ret);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 恢复Config设置的默认值
        /// </summary>
        /// <returns>返回VUConfigSettingMgr的默认值</returns>
        public VUConfigSettingMgr RestoreConfigSetting()
        {
            VUConfigSettingMgr ret = new VUConfigSettingMgr();
            try
            {
                if (_objectVUpdate != null)
                {
                    // The service resets its settings first. The values are then read back so that
                    // the returned object reflects the reset.
                    _objectVUpdate.RestoreAllSettingDefaulValue();
                }
            }
            catch
            {
            }
            // The instance created at the top is replaced by whatever GetConfigSetting returns,
            // which is null when the service object is missing or reading throws.
            ret = GetConfigSetting();
            return ret;
        }
        /// <summary>
        /// 查看更新是否正在运行
        /// </summary>
        /// <param name="updating">是否正在运行</param>
        public void CheckForUpdateIsRunning(ref bool updating)
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // With a null service object, updating keeps the caller's value.
                    _objectVUpdate.CheckForUpdateIsRunning(out updating);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 检查是否重新下载
        /// </summary>
        /// <param name="updates">下载的项目</param>
        /// <param name="resume">重新下载的参数值</param>
        public void CheckForResumeBrokenDownload(List<UpdateSoftwareItem> updates, ref bool resume)
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // Ids are joined with a trailing comma, just as DownloadUpdates does, so the
                    // service sees the same list format for both calls.
                    string updatelist = string.Empty;
                    for (int i = 0; i < updates.Count; ++i)
                    {
                        updatelist += updates[i].Id + ",";
                    }
                    // The service's answer is returned through resume. With a null service object,
                    // the caller's value is kept.
                    _objectVUpdate.CheckForResumeBrokenDownload(updatelist, out resume);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 电源状态变为DC
        /// </summary>
        /// <param name="bInstallFailed">电源变为DC</param>
        public void PowerStateChangeingToDC(bool bInstallFailed)
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // The flag is passed through to the service unchanged.
                    _objectVUpdate.PowerStateChangeingToDC(bInstallFailed);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        ///VAU下载失败
        /// </summary>
        /// <param name="enumVAUCheckError">检查VAU</param>
        /// <param name="bstrUpdateList">更新的列表</param>
        public void VAUDownloadFailed(ManageMyUpdateAPI.UpdateAPI.VAUCheckErrorType enumVAUCheckError, string bstrUpdateList)
        {
            try
            {
                if (_objectVUpdate != null)
                {
                    // The enum is sent as its integer value together with the caller's update list
                    // string.
                    _objectVUpdate.VAUDownloadFailed((int)enumVAUCheckError, bstrUpdateList);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 获取通知信息
        /// </summary>
        /// <param name="strNotificationData">通知信息</param>
        /// <returns>返回的数组</returns>
        public string[] GetNotificationInfo(ref string[] strNotificationData)
        {
            // Depends on the list stored by the last GetAvailableUpdates call that saw the
            // notification bit. Without such a list the method returns null and leaves
            // strNotificationData untouched.
            if (!String.IsNullOrEmpty(_notificationIDList))
            {

                string[] NotificationID = _notificationIDList.Split(',');
                if (NotificationID != null)
                {
                    try
                    {
                        // Results are stored by position, so strNotificationData[i] holds the
                        // information for the returned id at index i. For example, the list
                        // "n1,n2" gives two entries in each array.
                        string[] NotificationIDInfo = new string[NotificationID.Length];
                        int i = 0;
                        foreach (string notification in NotificationID)
                        {
                            string tempData = string.Empty;
                            // The lookup's return code is not checked, so every id gets an entry
                            // in the info array.
                            _objectVUpdate.GetNotificationInfo(notification, _langRegion, out tempData);
                            NotificationIDInfo[i] = tempData;
                            i++;
                        }
                        // strNotificationData is replaced only when every lookup finishes without
                        // throwing. If one throws, the caller's array stays as it was, yet the id
                        // array is still returned.
                        strNotificationData = NotificationIDInfo;
                    }
                    catch
                    {
                    }
                    return NotificationID;
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// 开始下载
        /// </summary>
        /// <param name="updateID">开始更新的ID</param>
        public void DownloadUpdateStart(string updateID)
        {
            // The start time is reset before the id check, so download speed is measured from the
            // start of the current update.
            _beginDownloadTime = DateTime.Now;
            if (!string.IsNullOrEmpty(updateID))
            {
                BaseEventArgs e = new BaseEventArgs();
                e.mechanismType = UpdateMechanismType.PELVOVAN;
                e.EPID = updateID;
                // The event is raised only for a non-empty id, and only if a handler is attached.
                if (OnDownloadUpdateStart != null)
                {
                    OnDownloadUpdateStart(this, e);
                }
            }
        }
        /// <summary>
        /// 下载进度
        /// </summary>
        /// <param name="updateID">下载更新的ID</param>
        /// <param name="downloadedSize">下载的大小</param>
        public void DownloadProgressChanged(string updateID, ulong downloadedSize)
        {
            _currentTime = DateTime.Now;
            // Gives the elapsed seconds since the last DownloadUpdateStart or DownloadNextUpdate
            // callback, computed from the two tick counts.
            double seconds = new TimeSpan(_currentTime.Ticks).TotalSeconds - new TimeSpan(_beginDownloadTime.Ticks).TotalSeconds;
            {
                if (!string.IsNullOrEmpty(updateID))
                {
                    ProcessChangedEventArgs e = new ProcessChangedEventArgs();
                    e.mechanismType = UpdateMechanismType.PELVOVAN;
                    e.EPID = updateID;
                    //downloadedSize is byte size
                    double bytesize = Convert.ToSingle(downloadedSize);
                    // Converts the byte count to megabytes text with two decimals. For example,
                    // 3,145,728 bytes gives "3.00", which is parsed back as 3.0.
                    string temSize = (bytesize / 1024 / 1024).ToString("0.00");
                    try
                    {
                        // If the formatted text cannot be parsed, downloadedSize keeps its default
                        // value.
                        e.downloadedSize = Convert.ToDouble(temSize);
                    }
                    catch (Exception) { }
                    // totalDownloadSize comes from the item with the same id in the list
                    // remembered by DownloadUpdates. If no item matches, the field keeps its
                    // default.
                    for (int i = 0; i < _downloadUpdate.Count; ++i)
                    {
                        if (_downloadUpdate != null)
                        {
                            if (_downloadUpdate[i].Id == updateID)
                            {
                                e.totalDownloadSize = _downloadUpdate[i].Size;
                            }
                        }
                    }

                    // Speed is in megabytes per second. For example, 3.0 MB after 2 seconds gives
                    // 1.5. With zero elapsed time the speed is left at its default, avoiding a
                    // division by zero.
                    if (seconds != 0)
                    {
                        e.downloadSpeed = e.downloadedSize / seconds;
                    }
                    if (OnDownloadProgressChanged != null)
                    {
                        OnDownloadProgressChanged(this, e);
                    }
                }
            }
        }
        /// <summary>
        /// 下载的下一个更新
        /// </summary>
        /// <param name="updateID">下载更新的参数值</param>
        public void DownloadNextUpdate(string updateID)
        {
            // The timer is reset for every next update, so speed figures cover only the current
            // item, not the whole batch.
            _beginDownloadTime = DateTime.Now;
            if (!string.IsNullOrEmpty(updateID))
            {
                BaseEventArgs e = new BaseEventArgs();
                e.mechanismType = UpdateMechanismType.PELVOVAN;
                e.EPID = updateID;
                if (OnDownloadNextUpdate != null)
                {
                    OnDownloadNextUpdate(this, e);
                }
            }
        }
        /// <summary>
        ///下载失败
        /// </summary>
        /// <param name="updateID">下载更新的参数值</param>
        public void DownloadFailed(string updateID)
        {
            // Empty ids raise no event, and no other state changes.
            if (!string.IsNullOrEmpty(updateID))
            {
                DownloadErrorEventArgs e = new DownloadErrorEventArgs();
                e.mechanismType = UpdateMechanismType.PELVOVAN;
                e.EPID = updateID;
                if (OnDownloadFailed != null)
                {
                    OnDownloadFailed(this, e);
                }
            }
        }
        /// <summary>
        /// A service callback that does nothing here and raises no event.
        /// </summary>
        public void InstallFailed(string bstrUpdateID)
        {
        }
        /// <summary>
        /// 下载完成
        /// </summary>
        public void DownloadComplete()
        {
            // Unlike the other download callbacks, this one raises its event even when no id is
            // known.
            BaseEventArgs e = new BaseEventArgs();
            e.mechanismType = UpdateMechanismType.PELVOVAN;
            // The EPID is the id of the last item passed to the most recent DownloadUpdates call.
            // If no items are remembered, the event carries no EPID.
            if (_downloadUpdate != null && _downloadUpdate.Count > 0)
            {
                e.EPID = _downloadUpdate[_downloadUpdate.Count - 1].Id;
            }
            if (OnDownloadCompleted != null)
            {
                OnDownloadCompleted(this, e);
            }
        }
        /// <summary>
        /// VAU安装开始
        /// </summary>
        /// <param name="updateID">安装更新参数值</param>
        public void InstallUpdateStart(string updateID)
        {
            if (!string.IsNullOrEmpty(updateID))
            {
                // Handlers receive the args by reference and may set errorCode before control
                // returns here.
                InstallUpdateEventArgs e = new InstallUpdateEventArgs();
                e.mechanismType = UpdateMechanismType.PELVOVAN;
                e.EPID = updateID;
                if (OnInstallUpdateStart != null)
                {
                    OnInstallUpdateStart(this, e);
                    try
                    {
                        // An errorCode of 4 set by a handler is reported back to the service
                        // through VAUDownloadFailed, with this update's id. That report can happen
                        // only when a handler is attached, because the check sits inside that
                        // branch.
                        if (e.errorCode == 4u && _objectVUpdate != null)
                        {
                            _objectVUpdate.VAUDownloadFailed((int)e.errorCode, updateID);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 安装下一个更新
        /// </summary>
        /// <param name="updateID">安装更新参数值</param>
        public void InstallNextUpdate(string updateID)
        {
            if (!string.IsNullOrEmpty(updateID))
            {
                InstallUpdateEventArgs e = new InstallUpdateEventArgs();
                e.mechanismType = UpdateMechanismType.PELVOVAN;
                e.EPID = updateID;
                if (OnInstallNextUpdate != null)
                {
                    OnInstallNextUpdate(this, e);
                }
                // Unlike InstallUpdateStart, the errorCode check here runs whether or not a
                // handler was attached.
                try
                {
                    if (e.errorCode == 4u && _objectVUpdate != null)
                    {
                        _objectVUpdate.VAUDownloadFailed((int)e.errorCode, updateID);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 结束安装
        /// </summary>
        /// <param name="updtedSuccessfulList">成功更新的列表</param>
        /// <param name="updatedFailedList">失败更新的列表</param>
        public void InstallComplete(string updtedSuccessfulList, string updatedFailedList)
        {
            // Both lists are passed to handlers exactly as the service sent them, with no
            // splitting or checking.
            InstallCompleteEventArgs e = new InstallCompleteEventArgs();
            e.mechanismType = UpdateMechanismType.PELVOVAN;
            e.updatedFailedList = updatedFailedList;
            e.updtedSuccessfulList = updtedSuccessfulList;
            if (OnInstallCompleted != null)
            {
                OnInstallCompleted(this, e);
            }
        }
        /// <summary>
        /// 重启后继续安装
        /// </summary>
        public void ContinueInstallingAfterRebooting()
        {
            // The args for this callback and the three that follow carry no mechanism type or id.
            // Each event is raised only when a handler is attached.
            BaseForRebootingOrShutdownEventArgs e = new BaseForRebootingOrShutdownEventArgs();
            if (OnContinueInstallingAfterRebooting != null)
            {
                OnContinueInstallingAfterRebooting(this, e);
            }
        }
        /// <summary>
        /// 重启后安装完成
        /// </summary>
        public void InstallCompleteAfterRebooting()
        {
            BaseForRebootingOrShutdownEventArgs e = new BaseForRebootingOrShutdownEventArgs();
            if (OnInstallCompleteAfterRebooting != null)
            {
                OnInstallCompleteAfterRebooting(this, e);
            }
        }
        /// <summary>
        /// 关机后继续安装
        /// </summary>
        public void ContinueInstallingAfterShutdown()
        {
            BaseForRebootingOrShutdownEventArgs e = new BaseForRebootingOrShutdownEventArgs();
            if (OnContinueInstallingAfterShutdown != null)
            {
                OnContinueInstallingAfterShutdown(this, e);
            }
        }
        /// <summary>
        /// 关机安装完成
        /// </summary>
        public void InstallCompleteAfterShutdown()
        {
            BaseForRebootingOrShutdownEventArgs e = new BaseForRebootingOrShutdownEventArgs();
            if (OnInstallCompleteAfterShutdown != null)
            {
                OnInstallCompleteAfterShutdown(this, e);
            }
        }
        /// <summary>
        /// A single-id service callback that does nothing here. It is separate from the two-list
        /// InstallComplete above.
        /// </summary>
        public void InstallComplete(string bstrUpdateID)
        {
        }
        /// <summary>
        /// 解析更新
        /// </summary>
        /// <param name="analysisUpdateData">用于分析的数据</param>
        /// <param name="updateID">更新的ID</param>
        /// <param name="softwareUpdateType">软件更新类别</param>
        /// <param name="availableUpdates">可获取的更新</param>
        private void AnalysisUpdateXMLStream(string analysisUpdateData, string updateID, string softwareUpdateType, ref List<UpdateSoftwareItem> availableUpdates)
        {
            // Parses one update's XML reply into an item and appends it. If the XML does not load,
            // or there is no root, nothing is added and no error is raised.
            XMLWrapper _xmlWrapper = new XMLWrapper();
            if (_xmlWrapper.LoadXml(analysisUpdateData))
            {
                /// <summary>
                /// 根节点
                /// </summary>
                XMLWrapper rootNode = _xmlWrapper.GetRoot();
                if (rootNode != null)
                {
                    // Child values are read by element name through _xmlWrapper, not through
                    // rootNode.
                    string softwareName = _xmlWrapper.GetChildContent("Name");
                    string description = _xmlWrapper.GetChildContent("Summary");
                    string releaseDate = _xmlWrapper.GetChildContent("ReleaseDate");
                    string smid = _xmlWrapper.GetChildContent("SMID");
                    string appliedJudge = _xmlWrapper.GetChildContent("AppliedJudge");
                    string autoUpdate = _xmlWrapper.GetChildContent("AutoUpdate");
                    string fileSize = _xmlWrapper.GetChildContent("FileSize");
                    string downloadURL = _xmlWrapper.GetChildContent("DownloadURL");
                    string detailURL = _xmlWrapper.GetChildContent("DetailURL");
                    string priority = _xmlWrapper.GetChildContent("Priority");
                    string installParameter = _xmlWrapper.GetChildContent("InstallParameter");
                    string installRebootOrShutdown = _xmlWrapper.GetChildContent("InstallRebootOrShutdown");
                    string uninstall = _xmlWrapper.GetChildContent("Uninstall");
                    string uninstallReboot = _xmlWrapper.GetChildContent("UninstallReboot");
                    string bounding = _xmlWrapper.GetChildContent("Bounding");
                    string oSArchitecture = _xmlWrapper.GetChildContent("OSArchitecture");
                    string autoInstall = _xmlWrapper.GetChildContent("AutoInstall");
                    string softwareSelfUpdate = _xmlWrapper.GetChildContent("SoftwareSelfUpdate");
                    string iconFilePath = _xmlWrapper.GetChildContent("IconFilePath");
                    string xSMDFPath = _xmlWrapper.GetChildContent("XSMDFPath");
                    string isDefaultUnchecked = _xmlWrapper.GetChildContent("DefaultUnchecked");
                    string isDownloaded = _xmlWrapper.GetChildContent("IsDownloaded");
                    RestartShutDown restartShutDownType = RestartShutDown.NONE;
                    RestartShutDown uninstallShutDownType = RestartShutDown.NONE;
                    // An InstallRebootOrShutdown value of "1" means RESTART and "2" means
                    // SHUT_DOWN after install. The uninstall fields are examined only when neither
                    // applies, and then only UninstallReboot "1" together with Uninstall "1" or
                    // "2" gives RESTART.
                    if (installRebootOrShutdown.Equals("1") || installRebootOrShutdown.Equals("2"))
                    {
                        if (installRebootOrShutdown.Equals("1"))
                        {
                            restartShutDownType = RestartShutDown.RESTART;
                        }
                        if (installRebootOrShutdown.Equals("2"))
                        {
                            restartShutDownType = RestartShutDown.SHUT_DOWN;
                        }
                    }
                    else
                    {
                        if (uninstall.Equals("1") || uninstall.Equals("2"))
                        {
                            if (uninstallReboot.Equals("1"))
                            {
                                uninstallShutDownType = RestartShutDown.RESTART;
                            }
                        }
                    }
                    bool checkedUpdate = false;
                    // Missing SoftwareSelfUpdate or DefaultUnchecked values count as "0", so they
                    // do not uncheck the item.
                    if (String.IsNullOrEmpty(softwareSelfUpdate))
                    {
                        softwareSelfUpdate = "0";
                    }
                    if (String.IsNullOrEmpty(isDefaultUnchecked))
                    {
                        isDefaultUnchecked = "0";
                    }
                    // An item starts checked unless it updates itself, has Bounding "1", or is
                    // marked default-unchecked. The auto or single install branch below unchecks
                    // it regardless.
                    if (softwareSelfUpdate.Equals("1") || bounding.Equals("1") || isDefaultUnchecked.Equals("1"))
                    {
                        checkedUpdate = false;//需要选中的改为未选中，并不是风格
                    }
                    else
                    {
                        checkedUpdate = true;//没有选中的改为选中，并不是反向

                    }
                    double size = 0.0;
                    if (!string.IsNullOrEmpty(fileSize))
                    {
                        // FileSize is in bytes and becomes megabytes rounded to two decimals; for
                        // example, "10485760" gives 10.00. A non-numeric value throws here, so the
                        // item is not added and the exception reaches the caller's catch.
                        ulong temSize = ulong.Parse(fileSize);
                        string size1 = ((float)temSize / 1024 / 1024).ToString("0.00");
                        try
                        {

                            size = Convert.ToDouble(size1);
                        }
                        catch (Exception)
                        { }
                    }
                    bool Installed = false;

                    // An AutoInstall value of "1" means the item is not auto-installed. An empty
                    // value or any other value counts as auto-install.
                    bool isAutoInstall = true;
                    if (!String.IsNullOrEmpty(autoInstall))
                    {
                        if (autoInstall.Equals("1"))
                        {
                            isAutoInstall = false;
                        }
                        else
                        {
                            isAutoInstall = true;
                        }
                    }
                    else
                    {
                        isAutoInstall = true;
                    }
                    bool isSingleInstall = false;
                    // A Bounding value of "1" marks a single install. An empty value is replaced
                    // with "0".
                    if (!String.IsNullOrEmpty(bounding))
                    {
                        if (bounding.Equals("1"))
                        {
                            isSingleInstall = true;
                        }
                        else
                        {
                            isSingleInstall = false;
                        }
                    }
                    else
                    {
                        bounding = "0";
                        isSingleInstall = false;
                    }
                    SoftwareUpdateGroup Group = SoftwareUpdateGroup.NEW_CRITICAL_UPDATES;
                    SoftwareUpdateType softwareUpdateType1 = SoftwareUpdateType.NONE;
                    SoftwarePriorityType softwareLevel = SoftwarePriorityType.NONE;
                    string softInstallPath = string.Empty;
                    bool manualUpdate = false;
                    String tempautoupdate;
                    int autopos;
                    // Auto-install or single-install items go to CRITICAL_UPDATES, unchecked, with
                    // an installer path built from DownloadURL. All other items go to
                    // OPTIONAL_UPDATES with IsInstalled set to true.
                    if (isAutoInstall || isSingleInstall)
                    {
                        softwareUpdateType1 = SoftwareUpdateType.NONE;
                        Group = SoftwareUpdateGroup.CRITICAL_UPDATES;
                        // In this overload a "high" or "highest" priority, in any letter case,
                        // raises the level to HIGH in both branches.
                        if (priority.ToLowerInvariant().Equals("high") || priority.ToLowerInvariant().Equals("highest"))
                        {
                            softwareLevel = SoftwarePriorityType.HIGH;
                        }
                        // manualUpdate ends up false only for a single-install item whose
                        // AutoInstall is "1". Every other item in this branch is marked manual.
                        if (isSingleInstall)
                        {
                            if (isAutoInstall)
                            {
                                manualUpdate = true;

                            }
                            else
                            { manualUpdate = false; }
                        }
                        else
                        {
                            manualUpdate = true;
                        }
                        checkedUpdate = false;;
                        tempautoupdate = string.Empty;
                        if (!string.IsNullOrEmpty(downloadURL))
                        {
                            // Keeps the file name after the last '/' and cuts from the last ".exe"
                            // onward. For example, "dir/setup1.exe" gives "setup1". A URL with no
                            // '/' keeps the whole string.
                            autopos = downloadURL.LastIndexOf("/");
                            tempautoupdate = downloadURL.Substring(autopos + 1, downloadURL.Length - autopos - 1);
                            autopos = tempautoupdate.LastIndexOf(".exe");
                            tempautoupdate = autopos >= 0 ? tempautoupdate.Substring(0, autopos) : tempautoupdate;

                        }
                        // The name is appended to a fixed Update folder at the root of drive C. An
                        // empty or missing URL leaves only the folder path.
                        softInstallPath = "C:\\Update\\" + tempautoupdate;
                    }
                    else
                    {
                        Group = SoftwareUpdateGroup.OPTIONAL_UPDATES;
                        // Priority sets the level here, but IsInstalled becomes true either way.
                        if (priority.ToLowerInvariant().Equals("high") || priority.ToLowerInvariant().Equals("highest"))
                        {
                            softwareLevel = SoftwarePriorityType.HIGH;
                            Installed = true;
                        }
                        else
                        {
                            Installed = true;
                        }
                        manualUpdate = false;
                    }


                    // For new software the group is NEW_CRITICAL_UPDATES when the item is
                    // auto-install or single-install, and NEW_OPTIONAL_UPDATES otherwise, whatever
                    // its priority. Only the level follows priority, and IsInstalled is forced
                    // back to false.
                    if (softwareUpdateType.Equals(newSoftware))
                    {
                        softwareUpdateType1 = SoftwareUpdateType.NEW_SOFTWARE;
                        if (priority.ToLowerInvariant().Equals("high") || priority.ToLowerInvariant().Equals("highest"))
                        {
                            Group = SoftwareUpdateGroup.NEW_CRITICAL_UPDATES;
                            softwareLevel = SoftwarePriorityType.HIGH;
                            if (!isAutoInstall && !isSingleInstall)
                            {
                                Group = SoftwareUpdateGroup.NEW_OPTIONAL_UPDATES;
                            }
                        }
                        else
                        {
                            Group = SoftwareUpdateGroup.NEW_CRITICAL_UPDATES;
                            softwareLevel = SoftwarePriorityType.NONE; ;
                            if (!isAutoInstall && !isSingleInstall)
                            {
                                Group = SoftwareUpdateGroup.NEW_OPTIONAL_UPDATES;
                            }

                        }
                        Installed = false;
                    }
                    // Only items tagged autoUpdates are OFFLINE; every other category stays
                    // ONLINE.
                    UpdateMethod updateMethod = UpdateMethod.ONLINE;
                    if (softwareUpdateType.Equals(autoUpdates))
                    {
                        updateMethod = UpdateMethod.OFFLINE;
                    }
                    // Group and SoftwareUpdateGroup receive the same value. CategoryKey keeps the
                    // caller's category string.
                    UpdateSoftwareItem software = new UpdateSoftwareItem
                    {
                        Name = softwareName,
                        Id = updateID,
                        Description = description,
                        ReleaseDate = releaseDate,
                        InstallRestartOrShutdown = restartShutDownType,
                        UinstallRestartOrShutdown = uninstallShutDownType,
                        CategoryKey = softwareUpdateType,
                        SoftwareUpdateType = softwareUpdateType1,
                        IsManualUpdate = manualUpdate,
                        SoftwareInstallerExePath = softInstallPath,
                        Size = size,
                        SupportPage = detailURL,
                        SingleInstall = isSingleInstall,
                        IsInstalled = Installed,
                        CheckedUpdate = checkedUpdate,
                        SoftwareUpdateGroup = Group,
                        Group = Group,
                        UpdateMethod = updateMethod,
                        SMID = smid,
                        PSMDFPath = xSMDFPath,
                        Icon = iconFilePath,
                        SoftwarePriorityType = softwareLevel

                    };
                    // The item is appended to the caller's list, with no check for an existing
                    // entry that has the same id.
                    availableUpdates.Add(software);
                }
            }
        }
        /// <summary>
        /// 解析更新
        /// </summary>
        /// <param name="analysisUpdateData">用于分析的数据</param>
        /// <param name="updateID">更新的ID</param>
        /// <param name="softwareUpdateType">软件更新类别</param>
        /// <param name="availableUpdates">可获取的更新</param>
        private void AnalysisUpdateXMLStream(string analysisUpdateData, string updateID, string softwareUpdateType, ref List<UpdateSoftwareItemContract> availableUpdates)
        {
            // Parses the same fields as the UpdateSoftwareItem overload, with three differences.
            // Auto and single install items skip the priority check, so their level stays NONE.
            // New software always goes to NEW_OPTIONAL_UPDATES. DownloadSize is filled with the
            // same megabyte size.
            XMLWrapper _xmlWrapper = new XMLWrapper();
            if (_xmlWrapper.LoadXml(analysisUpdateData))
            {
                /// <summary>
                /// 根节点
                /// </summary>
                XMLWrapper rootNode = _xmlWrapper.GetRoot();
                // With no root node, nothing is appended and no error is raised.
                if (rootNode != null)
                {
                    string softwareName = _xmlWrapper.GetChildContent("Name");
                    string description = _xmlWrapper.GetChildContent("Summary");
                    string releaseDate = _xmlWrapper.GetChildContent("ReleaseDate");
                    string smid = _xmlWrapper.GetChildContent("SMID");
                    string appliedJudge = _xmlWrapper.GetChildContent("AppliedJudge");
                    string autoUpdate = _xmlWrapper.GetChildContent("AutoUpdate");
                    string fileSize = _xmlWrapper.GetChildContent("FileSize");
                    string downloadURL = _xmlWrapper.GetChildContent("DownloadURL");
                    string detailURL = _xmlWrapper.GetChildContent("DetailURL");
                    string priority = _xmlWrapper.GetChildContent("Priority");
                    string installParameter = _xmlWrapper.GetChildContent("InstallParameter");
                    string installRebootOrShutdown = _xmlWrapper.GetChildContent("InstallRebootOrShutdown");
                    string uninstall = _xmlWrapper.GetChildContent("Uninstall");
                    string uninstallReboot = _xmlWrapper.GetChildContent("UninstallReboot");
                    string bounding = _xmlWrapper.GetChildContent("Bounding");
                    string oSArchitecture = _xmlWrapper.GetChildContent("OSArchitecture");
                    string autoInstall = _xmlWrapper.GetChildContent("AutoInstall");
                    string softwareSelfUpdate = _xmlWrapper.GetChildContent("SoftwareSelfUpdate");
                    string iconFilePath = _xmlWrapper.GetChildContent("IconFilePath");
                    string xSMDFPath = _xmlWrapper.GetChildContent("XSMDFPath");
                    string isDefaultUnchecked = _xmlWrapper.GetChildContent("DefaultUnchecked");
                    string isDownloaded = _xmlWrapper.GetChildContent("IsDownloaded");
                    RestartShutDown restartShutDownType = RestartShutDown.NONE;
                    RestartShutDown uninstallShutDownType = RestartShutDown.NONE;
                    // Bounding is evaluated before the checked state here, and an empty value is
                    // set to "0" so the checked test below sees "0".
                    bool isSingleInstall = false;
                    if (!String.IsNullOrEmpty(bounding))
                    {
                        if (bounding.Equals("1"))
                        {
                            isSingleInstall = true;
                        }
                        else
                        {
                            isSingleInstall = false;
                        }
                    }
                    else
                    {
                        bounding = "0";
                        isSingleInstall = false;
                    }
                    bool checkedUpdate = false;
                    if (String.IsNullOrEmpty(softwareSelfUpdate))
                    {
                        softwareSelfUpdate = "0";
                    }
                    if (String.IsNullOrEmpty(isDefaultUnchecked))
                    {
                        isDefaultUnchecked = "0";
                    }
                    // Self-updating, single-install or default-unchecked items start unchecked,
                    // and every other item starts checked.
                    if (softwareSelfUpdate.Equals("1") || bounding.Equals("1") || isDefaultUnchecked.Equals("1"))
                    {
                        checkedUpdate = false;//需要选中的改为未选中，并不是风格
                    }
                    else
                    {
                        checkedUpdate = true;//没有选中的改为选中，并不是反向

                    }

                    // Restart applies to install when the value is "1" and shutdown when it is
                    // "2". The uninstall restart is set only when neither install value matches.
                    if (installRebootOrShutdown.Equals("1") || installRebootOrShutdown.Equals("2"))
                    {
                        if (installRebootOrShutdown.Equals("1"))
                        {
                            restartShutDownType = RestartShutDown.RESTART;
                        }
                        if (installRebootOrShutdown.Equals("2"))
                        {
                            restartShutDownType = RestartShutDown.SHUT_DOWN;
                        }
                    }
                    else
                    {
                        if (uninstall.Equals("1") || uninstall.Equals("2"))
                        {
                            if (uninstallReboot.Equals("1"))
                            {
                                uninstallShutDownType = RestartShutDown.RESTART;
                            }
                        }
                    }
                    double size = 0.0;
                    if (!string.IsNullOrEmpty(fileSize))
                    {
                        // Bytes are converted to megabytes with two decimals, e.g. "5242880" gives
                        // 5.00. A parse failure throws to the caller's catch and the item is
                        // skipped.
                        ulong temSize = ulong.Parse(fileSize);
                        string size1 = ((float)temSize / 1024 / 1024).ToString("0.00");
                        try
                        {

                            size = Convert.ToDouble(size1);
                        }
                        catch (Exception)
                        { }
                    }
                    bool Installed = false;
                    bool isAutoInstall = true;
                    // An AutoInstall value of "1" turns auto-install off; empty or any other value
                    // keeps it on.
                    if (!String.IsNullOrEmpty(autoInstall))
                    {
                        if (autoInstall.Equals("1"))
                        {
                            isAutoInstall = false;
                        }
                        else
                        {
                            isAutoInstall = true;
                        }
                    }
                    else
                    {
                        isAutoInstall = true;
                    }
                    SoftwareUpdateGroup Group = SoftwareUpdateGroup.NEW_CRITICAL_UPDATES;
                    SoftwareUpdateType softwareUpdateType1 = SoftwareUpdateType.NONE;
                    SoftwarePriorityType softwareLevel = SoftwarePriorityType.NONE;
                    string softInstallPath = string.Empty;
                    bool manualUpdate = false;
                    String tempautoupdate;
                    int autopos;
                    // In this overload the auto or single install branch does not read priority,
                    // so softwareLevel stays NONE even for a high priority item.
                    if (isAutoInstall || isSingleInstall)
                    {
                        softwareUpdateType1 = SoftwareUpdateType.NONE;//如果为自动安装则softwareUpdateType为NONE
                        Group = SoftwareUpdateGroup.CRITICAL_UPDATES;
                        // As in the other overload, only single install combined with AutoInstall
                        // "1" gives a non-manual item.
                        if (isSingleInstall)
                        {
                            if (isAutoInstall)
                            {
                                manualUpdate = true;
                            }
                            else
                            {
                                manualUpdate = false;
                            }
                        }
                        else
                        {
                            manualUpdate = true;
                        }

                        checkedUpdate = false;;
                        tempautoupdate = string.Empty;
                        if (!string.IsNullOrEmpty(downloadURL))
                        {
                            // The installer name is the last path segment of DownloadURL with the
                            // ".exe" suffix cut off.
                            autopos = downloadURL.LastIndexOf("/");
                            tempautoupdate = downloadURL.Substring(autopos + 1, downloadURL.Length - autopos - 1);
                            autopos = tempautoupdate.LastIndexOf(".exe");
                            tempautoupdate = autopos >= 0 ? tempautoupdate.Substring(0, autopos) : tempautoupdate;

                        }
                        softInstallPath = "C:\\Update\\" + tempautoupdate;
                    }
                    else
                    {
                        Group = SoftwareUpdateGroup.OPTIONAL_UPDATES;
                        // Items that are neither auto-install nor single-install are optional and
                        // marked installed. A priority of "high" or "highest" sets HIGH, and
                        // anything else sets NONE.
                        if (priority.ToLowerInvariant().Equals("high") || priority.ToLowerInvariant().Equals("highest"))
                        {
                            softwareLevel = SoftwarePriorityType.HIGH;
                            Installed = true;
                        }
                        else
                        { softwareLevel = SoftwarePriorityType.NONE; Installed = true; }
                        manualUpdate = false;
                    }

                    // New software goes to NEW_OPTIONAL_UPDATES without regard to install mode or
                    // priority, and IsInstalled is reset to false.
                    if (softwareUpdateType.Equals(newSoftware))
                    {
                        softwareUpdateType1 = SoftwareUpdateType.NEW_SOFTWARE;
                        Group = SoftwareUpdateGroup.NEW_OPTIONAL_UPDATES;
                        Installed = false;
                    }
                    // The auto-update category maps to OFFLINE, and every other category maps to
                    // ONLINE.
                    UpdateMethod updateMethod = UpdateMethod.ONLINE;
                    if (softwareUpdateType.Equals(autoUpdates))
                    {
                        updateMethod = UpdateMethod.OFFLINE;
                    }
                    // DownloadSize carries the same megabyte value as Size, which appears only in
                    // the contract item.
                    UpdateSoftwareItemContract software = new UpdateSoftwareItemContract
                    {
                        Name = softwareName,
                        Id = updateID,
                        Description = description,
                        ReleaseDate = releaseDate,
                        InstallRestartOrShutdown = restartShutDownType,
                        UinstallRestartOrShutdown = uninstallShutDownType,
                        CategoryKey = softwareUpdateType,
                        SoftwareUpdateType = softwareUpdateType1,
                        IsManualUpdate = manualUpdate,
                        SoftwareInstallerExePath = softInstallPath,
                        Size = size,
                        SupportPage = detailURL,
                        SingleInstall = isSingleInstall,
                        IsInstalled = Installed,
                        CheckedUpdate = checkedUpdate,
                        SoftwareUpdateGroup = Group,
                        Group = Group,
                        UpdateMethod = updateMethod,
                        SMID = smid,
                        PSMDFPath = xSMDFPath,
                        Icon = iconFilePath,
                        SoftwarePriorityType = softwareLevel,
                        DownloadSize = size//下载大小需求变动
                    };
                    // Appended to the caller's list, with no check for duplicate ids.
                    availableUpdates.Add(software);
                }
            }
        }


        #endregion
    }
}
