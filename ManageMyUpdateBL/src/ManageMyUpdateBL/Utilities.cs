/*
 * Decides when background update checks should run, keeps per-update checkbox state and a few
 * settings on disk and in the registry, and reshapes update lists for the install flow. Check
 * timing rests on timestamps stored as text in the registry. Reads go through VCCommonFunc, while
 * writes and scheduled-task commands go through the optional _commonFunc and are skipped when it
 * is null. Checkbox state lives in a comma-separated file that GetUpdatesCheckStatus and
 * SaveUpdateCheckStatus read and rewrite, with writes serialized by a static lock shared by all
 * instances. Items are copied between the UpdateSoftwareItem and UpdateSoftwareItemContract
 * shapes, and several methods publish cross-module messages, some of them from background threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.DataContract;
using Microsoft.Win32;
using System.Globalization;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.KnownPath;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using System.Linq;
using MiteVelToolkit.Localization;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using System.Text;
using ManageMyUpdateAPI.UpdateAPI;
using UpdateCheckAPI;
using MiteVelToolkit.VGNotification;
using MiteVelToolkit.HighPrivilegeCommonFunc;

namespace ManageMyUpdateBL
{
    public class Utilities
    {
        private const string REGISTRYVALUE_EULA = "Eula";
        
        /// <summary>
        /// Created lazily on first use by IsRunningVAUUpdate or IsVUBusy and then reused, so one
        /// instance keeps one update mechanism for its lifetime.
        /// </summary>
        private IUpdateMechanism _vuMechanism = null;

        /// <summary>
        /// Privileged helper for registry writes and schtasks calls. With the parameterless
        /// constructor it stays null, and every write that goes through it is silently skipped
        /// while registry reads still work.
        /// </summary>
        private IHighPrivilegeCommonFunc _commonFunc = null;
        public Utilities() { }

        public Utilities(IHighPrivilegeCommonFunc commonFunc) {
            _commonFunc = commonFunc;
        }

        public static object _syncLaunchVCAdmin = new object();

        /// <summary>
        /// Random offset in hours, from -6 to 6, applied to the check interval in
        /// IsTimeToCheckUpdate. It starts at 0 and is redrawn only after a check is found due, so
        /// the offset varies only across calls made on the same instance.
        /// </summary>
        private int _timeHourAlpha;
        /// <summary>
        /// Check interval in days, refreshed from the update mechanism on each timing test.
        /// </summary>
        private int _updateInterval;

        private const string NORLALIANAME = "NorlaLia";
        private const string REG_KEY_LASTRUNSELFHEAL = "LastRunSelfheal";
        private const string REG_KEY_LASTVAUCHECK = "LastVAUCheck";

        /// <summary>
        /// Returns true when the weekly self-heal run is due. Auto-install must be on and the
        /// internet reachable. Then either no timestamp exists yet, which is treated as the first
        /// run and stores one, or at least seven days have passed since the stored one. This method
        /// does not refresh the stamp after the first run, so once seven days pass it keeps
        /// returning true on every call.
        /// </summary>
        public bool IsRuningSelfHealUpdate()
        {
            bool checkFlag = false;

            string _lastCheckDate = VCCommonFunc.GetRegistryValue(REG_KEY_LASTRUNSELFHEAL);

            // Settings are read fresh on every call, so a change to auto-install takes effect on
            // the next check.
            UpdateConfigSettings configSetting = _configMgr.GetConfigSetting();
            if (!configSetting.AutoInstallUpdates)
            {
                checkFlag = false;
            }
            else if (!CUpdateEnvironmentCheck.IsInternetAvailable())
            {
                checkFlag = false;
            }
            else
            {
                try
                {
                    /* Get last UpdateCheck Date from CSA */
                    if (string.IsNullOrEmpty(_lastCheckDate))
                    { /* On 1st time launch */
                        DateTime regTime = DateTime.Now;

                        // Stored text is year/month/day hour:minute:second, zero-padded and in
                        // 24-hour form, so the fixed en-US parse below reads it back regardless of
                        // the machine's own culture.
                        string formattedCurrentDate = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", regTime.Year, regTime.Month, regTime.Day, regTime.Hour, regTime.Minute, regTime.Second);

                        if(_commonFunc != null)
                            _commonFunc.SetRegistryValue(REG_KEY_LASTRUNSELFHEAL, formattedCurrentDate);

                        // Returns true on first launch even when the stamp could not be written,
                        // so without _commonFunc every call takes this branch.
                        checkFlag = true; /* 1st time launch */
                    }
                    else
                    {
                        CultureInfo euroFrenchCulture = new CultureInfo("en-US");
                        // A value that does not parse throws, lands in the catch below and yields
                        // false, so an unreadable stamp blocks the self-heal run rather than
                        // forcing it.
                        DateTime registedTime = Convert.ToDateTime(_lastCheckDate, euroFrenchCulture);

                        // Due when the stamp plus seven days is at or before now. For example, a
                        // stamp seven days and one second old compares as -1 and sets the flag.
                        if (registedTime.AddDays(7).CompareTo(DateTime.Now) <= 0)
                            checkFlag = true;
                    }
                }
                catch
                {
                    checkFlag = false;
                }
            }

            return checkFlag;
        }

        /// <summary>
        /// Returns 0 when a background update check should start now and -1 otherwise. Conditions
        /// are tested in this order: Windows Update busy, this program's own check already running,
        /// notification and auto-update both disabled, no internet, and finally the interval test.
        /// Only the last step has side effects, because IsTimeToCheckUpdate stores a new timestamp
        /// whenever it answers yes.
        /// </summary>
        public int IsRunningVAUUpdate(MiteVelToolkit.APIs.MessageConfigSettings messageSetting)
        {
            int iRet = -1;

            // A busy Windows Update returns -1 before the update mechanism is even created.
            if (CUpdateEnvironmentCheck.IsWindowsUpdateBusy())
            {
                return iRet;
            }

            if (IsVUBusy())
            {//update's running
                return iRet;
            }

            UpdateConfigSettings configSetting = _configMgr.GetConfigSetting();
            bool notifyImportantInformation = true;
            bool vauAutoUpdate = true;
            // Settings come from the update mechanism first. If creating or querying it throws,
            // the message settings (when given) and the auto-install config stand in.
            try
            {
                if (_vuMechanism == null) _vuMechanism = new UpdateMechanism.VUpdateMechanism();
                VUConfigSettingMgr setting = _vuMechanism.GetConfigSetting();
                notifyImportantInformation = setting.NotifyImportantInfomation;
                vauAutoUpdate = setting.PELVOVANAutoUpdate;
            }
            catch (Exception)
            {
                if (messageSetting != null)
                {
                    notifyImportantInformation = messageSetting.NotifyNewInfoAtRegularIntervals;
                }
                vauAutoUpdate = configSetting.AutoInstallUpdates;
            }

            // With both switches off there is nothing to notify or install, so the check is
            // skipped before touching the network.
            if ((notifyImportantInformation == false) && (vauAutoUpdate == false))
            {
                return iRet;
            }

            bool internetAvailable = false;

            internetAvailable = CUpdateEnvironmentCheck.IsInternetAvailable();

            if (internetAvailable)
            {
                // Called last so the stored timestamp is consumed only when every other condition
                // has already passed.
                if (IsTimeToCheckUpdate())
                {
                    iRet = 0;
                    return iRet;
                }
            }

            return iRet;
        }
        /// <summary>
        /// Asks the update mechanism whether a check is in progress. The answer comes back through
        /// the ref flag, which stays false if the mechanism does not set it.
        /// </summary>
        public bool IsVUBusy()
        {
            bool isBusy = false;
            if (_vuMechanism == null) _vuMechanism = new UpdateMechanism.VUpdateMechanism();
            _vuMechanism.CheckForUpdateIsRunning(ref isBusy);
            return isBusy;
        }

        /// <summary>
        /// Decides whether the update interval has elapsed since the registry stamp. With no stamp,
        /// it stores now and returns true. A stamp in the future, as after the clock was set back,
        /// is replaced with now and the result is false, which restarts the wait. Otherwise now is
        /// compared with the stamp plus _updateInterval days, shifted by _timeHourAlpha hours. A
        /// true result stores now again and draws a new offset.
        /// </summary>
        private bool IsTimeToCheckUpdate()
        {
            bool check = false;
            string value = string.Empty;
            DateTime currentTime = DateTime.Now; ;
            string lastTrigerTime = string.Empty;
            DateTime lastVauchecktime = new DateTime();


            lastTrigerTime = VCCommonFunc.GetRegistryValue(REG_KEY_LASTVAUCHECK);
            if (string.IsNullOrEmpty(lastTrigerTime))
            {
                SaveNextTrigerTime(currentTime);

                check = true;
            }
            else
            {
                CultureInfo europeCulture = new CultureInfo("en-US");
                lastVauchecktime = Convert.ToDateTime(lastTrigerTime, europeCulture);
                if (currentTime < lastVauchecktime)
                {
                    SaveNextTrigerTime(currentTime);
                }
                else
                {
                    if (_vuMechanism != null)
                        _vuMechanism = new UpdateMechanism.VUpdateMechanism();
                    // The interval is re-read on each test, so a changed update setting applies to
                    // the next comparison.
                    _updateInterval = _vuMechanism.GetAutoUpdateInterval();

                    if (_timeHourAlpha > 0)
                    {
                        // A positive offset lengthens the wait. TimeSpan(days, hours, 0, 0) with
                        // an interval of 7 and an offset of 4 gives 7 days 4 hours after the
                        // stamp.
                        TimeSpan interval = new TimeSpan(_updateInterval, _timeHourAlpha, 0, 0);

                        if (currentTime > lastVauchecktime.Add(interval))
                        {
                            check = true;
                        }
                    }
                    else
                    {
                        // A zero or negative offset shortens the wait, because alpha holds the
                        // negated offset. An interval of 3 with an offset of -2 gives 3 days minus
                        // 2 hours, a threshold 70 hours after the stamp; an offset of 0 gives
                        // exactly 72 hours.
                        TimeSpan day = new TimeSpan(_updateInterval, 0, 0, 0);
                        TimeSpan alpha = new TimeSpan(0, -_timeHourAlpha, 0, 0);

                        if (currentTime > lastVauchecktime.Add(day) - alpha)
                        {
                            check = true;
                        }
                    }
                }
            }

            if (check)
            {
                // Storing now makes the next interval start from this check rather than from the
                // old stamp.
                SaveNextTrigerTime(currentTime);

                int time = 0;
                // A fresh Random per call picks the next offset. Next(Int32.MaxValue) lies in 0 to
                // Int32.MaxValue - 1; modulo 13 gives 0 to 12, and minus 6 gives -6 to 6. For
                // example, a draw of 20 gives 20 % 13 = 7, an offset of 1 hour.
                Random rd = new Random();
                time = rd.Next(Int32.MaxValue);
                _timeHourAlpha = (time % 13) - 6;
            }
            return check;
        }

        /*check UI is open or not*/
        public bool IsUIOpen()
        {
            // The UI counts as open when the helper returns 1 for either the plain name or the
            // same name with a .vshost suffix; any other return value counts as not open.
            bool isOpen = false;
            if ((VCCommonFunc.Instance.IsProcessExistsInActiveSession(NORLALIANAME) == 1) || 
                (VCCommonFunc.Instance.IsProcessExistsInActiveSession(NORLALIANAME + ".vshost") == 1))
            {
                isOpen = true;
            }

            return isOpen;
        }

        /*create task*/
        public void CreateTaskscheduler(UpdateTaskSchedulerType taskType)
        {
            // Registers a task with schtasks from a task XML in the program-data folder, and only
            // when that XML exists. All exceptions are swallowed, so the caller never learns
            // whether the task was created.
            try
            {
                switch (taskType)
                {
                    case UpdateTaskSchedulerType.VuInstallTask:
                        // The install task is deleted first so that /Create does not collide with
                        // a task already registered under the same name.
                        DeleteTaskscheduler();
                        // Path.Combine with a single element returns it unchanged, so this path is
                        // plain concatenation and VCProgramDataPath must end with a separator.
                        _taskFile = System.IO.Path.Combine(new string[] { MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + @"ContinueInstall.xml" });
                        if (File.Exists(_taskFile))
                        {
                            StringBuilder sbTask = new StringBuilder(@"/Create /TN ""Sony Corporation\PELVOVAN Care\VUInstall"" /xml ");
                            // The XML path is quoted so that a folder name with spaces reaches
                            // schtasks as a single argument.
                            string argument = sbTask.Append("\"").Append(_taskFile).Append("\"").ToString();
                            if (_commonFunc != null)
                                _commonFunc.ExecuteWinSchtasksExe(argument);
                        }
                        break;
                    // The self-patch task is created without a prior delete, unlike the install
                    // task above.
                    case UpdateTaskSchedulerType.SelfPatchTask:
                        _taskFile = System.IO.Path.Combine(new string[] { MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + @"DelSelfPatch.xml" });
                        if (File.Exists(_taskFile))
                        {
                            StringBuilder sbTask = new StringBuilder(@"/Create /TN ""Sony Corporation\PELVOVAN Care\DelSelfPatch"" /xml ");
                            string argument = sbTask.Append("\"").Append(_taskFile).Append("\"").ToString();
                            if (_commonFunc != null)
                                _commonFunc.ExecuteWinSchtasksExe(argument);
                        }
                        break;
                }
            }
            catch
            {
            }
        }

        /*Delete task*/
        public void DeleteTaskscheduler()
        {
            try
            {
                // /F forces deletion without a confirmation prompt. Only the install task is
                // removed here, not the self-patch task.
                string argument = @"/Delete /TN ""Sony Corporation\PELVOVAN Care\VUInstall"" /F";
                if (_commonFunc != null)
                    _commonFunc.ExecuteWinSchtasksExe(argument);
            }
            catch
            {
            }
        }

        #region For Next Trig time
        /// <summary>
        /// Writes the given time to the check registry value in the same text format
        /// IsRuningSelfHealUpdate uses, so IsTimeToCheckUpdate can parse it back with en-US.
        /// Failures and a null _commonFunc leave the old value in place.
        /// </summary>
        private void SaveNextTrigerTime(DateTime currentTime)
        {
            try
            {
                string formattedCurrentDate = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
                
                if(_commonFunc != null)
                _commonFunc.SetRegistryValue(REG_KEY_LASTVAUCHECK, formattedCurrentDate);
            }
            catch
            { }
        }
        #endregion

        #region Launch VCAdmin


        /// <summary>
        /// The result comes straight from the shared helper's service launch.
        /// </summary>
        public bool LaunchVCAdmin()
        {
            return VCCommonFunc.Instance.OpenVCAdminServic();
        }
        #endregion

        #region helper Function

        /// <summary>
        /// True when itemID is non-empty and equals an entry of idList by ordinal string
        /// comparison; null or empty input gives false.
        /// </summary>
        public bool IsContainEPID(string itemID, string[] idList)
        {
            bool contain = false;

            if (!string.IsNullOrEmpty(itemID) && idList != null)
            {
                if (idList.Where(s => s == itemID).Any())
                {
                    contain = true;
                }
            }

            return contain;
        }

        /// <summary>
        /// Runs the notification removal on a dedicated background thread in the single-threaded
        /// apartment and blocks the caller until that thread ends. ret starts true and is
        /// overwritten by the removal result.
        /// </summary>
        public bool RemoveAtoNoswNtfFormVG()
        {
            bool ret = true;
            Thread t = new Thread(
                () =>
                {
                    VGNotification vgNtfy = new VGNotification();
                    ret = vgNtfy.RemoveNotification("AtoNose");
                });

            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            // Polling in one-second steps means the call returns up to a second after the removal
            // finishes; if the thread has already ended at the first check, no wait occurs.
            while (t.IsAlive)
            {
                Thread.Sleep(1000);
            }

            return ret;
        }

        /// <summary>
        /// Tells other modules over cross-module pub/sub that update history changed, sending the
        /// arguments -historychanged and "0".
        /// </summary>
        public void PublishInstalledUpdate()
        {
            string historynumber = 0.ToString();
            string[] paras = { "-historychanged",  historynumber};
            CommandLineParametersXME parasXme = new CommandLineParametersXME()
            {
                CommandLineParameters = paras
            };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(parasXme);
        }
        #endregion

        #region UpdateInfo:EPID,Status
        /// <summary>
        /// Fills statusList from the status CSV, one entry per line split at commas. Field 0 is the
        /// EPID, and field 1 is the checked flag, which is true only for "true" in any letter case.
        /// Returns false when the file is missing or a line fails to parse; entries added before a
        /// failing line stay in the list. Entries are appended, and callers in this class pass a
        /// new empty list.
        /// </summary>
        public bool GetUpdatesCheckStatusFromFile(ref List<UpdateStatus> statusList) /* Get UpdatesCheck History */
        {
            bool bRet = true;
            try
            {
                if (File.Exists(_updateInfoFile))
                {
                    string[] status = File.ReadAllLines(_updateInfoFile);

                    for (int i = 0, count = status.Count(); i < count; i++)
                    {
                        // A line without a comma leaves str with one element, so str[1] throws and
                        // the catch returns false.
                        string[] str = status[i].Split(_seperator);
                        UpdateStatus item = new UpdateStatus()
                        {
                            EPID = str[0],
                            CheckStatus = str[1].ToLowerInvariant() == "true" ? true : false
                        };

                        statusList.Add(item);
                    }
                }
                else
                {
                    bRet = false;
                }
            }
            catch
            { 
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Writes one "EPID,True" or "EPID,False" line per entry. It appends when asked to and the
        /// file exists, and overwrites otherwise. A null or empty list writes nothing, so the file
        /// cannot be emptied through this method. The static lock serializes these writes across
        /// all instances.
        /// </summary>
        private void WriteUpdateCheckStatusToFile(bool append, List<UpdateStatus> updateList)
        {
            string[] itemInfos;
            int count = 0;

            lock(_fileLocker2)
            {
                try
                {
                    if (updateList != null && updateList.Count > 0)
                    {
                        itemInfos = new string[updateList.Count];
                        foreach (UpdateStatus item in updateList)
                        {
                            // bool.ToString gives "True" or "False"; the reader lowercases before
                            // comparing, so the round trip holds.
                            itemInfos[count++] = item.EPID + "," + item.CheckStatus.ToString();
                        }

                        if (itemInfos.Length > 0)
                        {
                            if (File.Exists(_updateInfoFile) && append != false)
                            {
                                File.AppendAllLines(_updateInfoFile, itemInfos);
                            }
                            else
                            {
                                File.WriteAllLines(_updateInfoFile, itemInfos);
                            }
                        }
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Applies stored checkbox states to updateList by matching each item's Id against the
        /// stored EPID. Items with no stored state that are neither manual nor single-install have
        /// their current CheckedUpdate appended to the file, so that default is remembered next
        /// time; manual and single-install items are never recorded here. For example, with A
        /// stored as false and B unseen, A becomes unchecked and B's current flag is appended.
        /// </summary>
        public void GetUpdatesCheckStatus(ref List<UpdateSoftwareItem> updateList) /* Get UpdateList History Status */
        {
            if (updateList != null && updateList.Count > 0)
            {
                List<UpdateStatus> statusList = new List<UpdateStatus>();
                List<UpdateStatus> checkedStatus = new List<UpdateStatus>();
                UpdateStatus cStatus;

                // If the file is missing, unreadable or empty, every eligible item is recorded as
                // new in the else branch.
                if (GetUpdatesCheckStatusFromFile(ref statusList) && statusList.Count != 0)
                {
                    foreach (UpdateSoftwareItem item in updateList)
                    {
                        // Because of FirstOrDefault, the first line for an EPID wins when the file
                        // holds several.
                        cStatus = statusList.Where(s => s.EPID == item.Id).FirstOrDefault();
                        if (cStatus != null)
                        {
                            item.CheckedUpdate = cStatus.CheckStatus;
                        }
                        else
                        {
                            if (!item.IsManualUpdate && !item.SingleInstall)
                            {
                                UpdateStatus newCheckedUpdate = new UpdateStatus() { EPID = item.Id, CheckStatus = item.CheckedUpdate };
                                checkedStatus.Add(newCheckedUpdate);
                            }
                        }
                    }
                }
                else
                {
                    foreach (UpdateSoftwareItem item in updateList)
                    {
                        if (!item.IsManualUpdate && !item.SingleInstall)
                        {
                            UpdateStatus newCheckedUpdate = new UpdateStatus() { EPID = item.Id, CheckStatus = item.CheckedUpdate };
                            checkedStatus.Add(newCheckedUpdate);
                        }
                    }
                }

                if(checkedStatus.Count != 0)
                WriteUpdateCheckStatusToFile(true, checkedStatus);
            }
        }

        /// <summary>
        /// Records one checkbox change. It reads all stored states, updates the first entry with
        /// the same EPID or adds a new one, and then rewrites the whole file. A null argument does
        /// nothing, and any exception is swallowed.
        /// </summary>
        public void SaveUpdateCheckStatus(CheckedUpdateChangeEventArgs item) /* Save UpdatesCheck History */
        {
            List<UpdateStatus> statusList;
            UpdateStatus returnStatus;
            try
            {
                if (item != null)
                {
                    statusList = new List<UpdateStatus>();


                    if (GetUpdatesCheckStatusFromFile(ref statusList) && statusList.Count != 0)
                    {
                        returnStatus = statusList.Where(s => s.EPID == item.EPID).FirstOrDefault();
                        if (returnStatus != null)
                        {
                            returnStatus.CheckStatus = item.CheckUpdate;
                        }
                        else
                        {
                            UpdateStatus newCheckStauts = new UpdateStatus() { EPID = item.EPID, CheckStatus = item.CheckUpdate };
                            statusList.Add(newCheckStauts);
                        }
                    }
                    else
                    {
                        UpdateStatus newCheckedStatus = new UpdateStatus() { EPID = item.EPID, CheckStatus = item.CheckUpdate };
                        statusList.Add(newCheckedStatus);
                    }

                    // Overwrite, not append, because statusList already holds every existing entry
                    // plus the change.
                    WriteUpdateCheckStatusToFile(false, statusList);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region SelfPatchDownloadFiles

        /// <summary>
        /// Builds the marker file path under the common application data folder from the known-path
        /// service, falling back to a fixed ProgramData path if the lookup throws. The vendor
        /// subfolder and AUTOUPDATE_FILE are appended by plain concatenation.
        /// </summary>
        private string GetAutoUpdateFilePath()
        {
            string path = string.Empty;

            try
            {
                KnownPathManager kpm = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                path = kpm.GetKnownPath(KnownPathManager.PathEnum.CommonApplicationData);
            }
            catch
            {
                path = @"C:\ProgramData";
            }

            return path + @"\Sony Corporation\PELVOVAN Care\" + AUTOUPDATE_FILE;
        }

        /// <summary>
        /// Creates the empty marker file if it is absent. The existence check runs outside the
        /// static lock, so two callers may both reach the create; File.Create truncates an existing
        /// file, which leaves the marker empty either way. Errors such as a missing folder are
        /// swallowed.
        /// </summary>
        public void CreateAutoUpdateFile()
        {
            try
            {
                if (!IsAutoUpdateFileExist())
                {
                    lock (_fileLocker)
                    {
                        FileStream stream = System.IO.File.Create(GetAutoUpdateFilePath());
                        stream.Flush();
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Deletes the marker file when present. Errors are swallowed, so a file that cannot be
        /// deleted stays behind without notice.
        /// </summary>
        public void DeleteAutoUpdateFile()
        {
            try
            {
                if (IsAutoUpdateFileExist())
                {
                    lock (_fileLocker)
                    {
                        System.IO.File.Delete(GetAutoUpdateFilePath());
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The marker's presence is its only state; the file holds no content.
        /// </summary>
        public bool IsAutoUpdateFileExist()
        {
            return System.IO.File.Exists(GetAutoUpdateFilePath());
        }
        #endregion

        #region SMID
        /// <summary>
        /// True only when SMID equals the fixed literal, compared ordinally and case-sensitively; a
        /// null SMID or item throws NullReferenceException. Matching items are skipped by the
        /// contract-to-item copy and by AddItemToStringList and AddItemToSoftwareList.
        /// </summary>
        public bool CheckSMID(UpdateSoftwareItemContract item)
        {
            bool result = false;
            if (item.SMID.Equals("MiteVel")) result = true;

            return result;
        }

        /// <summary>
        /// Same literal test for the item type used by the list-merging methods.
        /// </summary>
        public bool CheckSMID(UpdateSoftwareItem item)
        {
            bool result = false;
            if (item.SMID.Equals("MiteVel")) result = true;

            return result;
        }

        #endregion

        #region Auto Install
        /// <summary>
        /// The size is truncated to a whole number by the UInt64 cast before the disk check; its
        /// unit is whatever IsDiskSpaceEnough expects.
        /// </summary>
        public bool IsHDDSpaceEnough(double totalSize)
        {
            bool IsEnough = true;

            if (!CUpdateEnvironmentCheck.IsDiskSpaceEnough((UInt64)totalSize))
            {
                IsEnough = false;
            }

            return IsEnough;
        }

        /// <summary>
        /// Keeps only non-manual updates and checks free disk space for their combined InstallSize.
        /// The original list object is cleared and the caller's reference is pointed at a new list,
        /// so any other reference to the old list sees it empty. For A manual 50, B 20 and C 30,
        /// updates becomes [B, C] and 50 is checked. A total of 0 skips the disk check and returns
        /// true.
        /// </summary>
        public bool GetAutoInstallList(ref List<UpdateSoftwareItemContract> updates)
        {
            bool checkState = true;

            UInt64 sectorSize = 0 /*MB*/;
            double updatesSize = 0;

            List<UpdateSoftwareItemContract> optionalPatchList = new List<UpdateSoftwareItemContract>();
            foreach (var item in updates)
            {
                if (!item.IsManualUpdate)
                {
                    optionalPatchList.Add(item);
                    updatesSize += item.InstallSize;
                }
            }

            if (optionalPatchList != null)
            {
                updates.Clear();
                updates = optionalPatchList;
            }

            if (updatesSize != 0)
            {
                // The sum is truncated to a whole number here before being passed on.
                sectorSize = (UInt64)updatesSize;
                if (!IsHDDSpaceEnough(sectorSize))
                {
                    checkState = false;
                }
            }

            return checkState;
        }

        /// <summary>
        /// Reorders the list in place in three groups. Items needing neither restart nor shutdown
        /// come first, then items whose install or uninstall needs a restart, then items needing a
        /// shutdown. Each group keeps its original order because Where preserves sequence. A null
        /// or empty list is left as it is.
        /// </summary>
        public void SortInstallQueue(ref List<UpdateSoftwareItem> updates)
        {
            if (updates != null)
            {
                // The groups are built before the clear, since ToList copies them out of updates.
                List<UpdateSoftwareItem> temp0 = updates.Where(s => ((s.InstallRestartOrShutdown != RestartShutDown.NeedRestart) && (s.UinstallRestartOrShutdown != RestartShutDown.NeedRestart)) && (s.InstallRestartOrShutdown != RestartShutDown.NeedShutdown) && (s.UinstallRestartOrShutdown != RestartShutDown.NeedShutdown)).ToList();
                List<UpdateSoftwareItem> temp1 = updates.Where(s => ((s.InstallRestartOrShutdown == RestartShutDown.NeedRestart) || (s.UinstallRestartOrShutdown == RestartShutDown.NeedRestart))).ToList();
                List<UpdateSoftwareItem> temp2 = updates.Where(s => ((s.InstallRestartOrShutdown == RestartShutDown.NeedShutdown) || (s.UinstallRestartOrShutdown == RestartShutDown.NeedShutdown))).ToList();

                if (((temp0 != null) && (temp0.Count > 0)) || ((temp1 != null) && (temp1.Count > 0)) || ((temp2 != null) && (temp2.Count > 0)))
                    updates.Clear();

                if (temp0 != null && temp0.Count > 0)
                    AddItemToList(temp0, ref updates);

                if (temp1 != null && temp1.Count > 0)
                    AddItemToList(temp1, ref updates);

                if (temp2 != null && temp2.Count > 0)
                    AddItemToList(temp2, ref updates);
            }
        }

        /// <summary>
        /// Same three-group ordering for the contract item type.
        /// </summary>
        public void SortInstallQueue(ref List<UpdateSoftwareItemContract> updates)
        {
            if (updates != null)
            {
                List<UpdateSoftwareItemContract> temp0 = updates.Where(s => ((s.InstallRestartOrShutdown != RestartShutDown.NeedRestart) && (s.UinstallRestartOrShutdown != RestartShutDown.NeedRestart)) && (s.InstallRestartOrShutdown != RestartShutDown.NeedShutdown) && (s.UinstallRestartOrShutdown != RestartShutDown.NeedShutdown)).ToList();
                List<UpdateSoftwareItemContract> temp1 = updates.Where(s => ((s.InstallRestartOrShutdown == RestartShutDown.NeedRestart) || (s.UinstallRestartOrShutdown == RestartShutDown.NeedRestart))).ToList();
                List<UpdateSoftwareItemContract> temp2 = updates.Where(s => ((s.InstallRestartOrShutdown == RestartShutDown.NeedShutdown) || (s.UinstallRestartOrShutdown == RestartShutDown.NeedShutdown))).ToList();

                if (((temp0 != null) && (temp0.Count > 0)) || ((temp1 != null) && (temp1.Count > 0)) || ((temp2 != null) && (temp2.Count > 0)))
                    updates.Clear();

                if (temp0 != null && temp0.Count > 0)
                    AddItemToList(temp0, ref updates);

                if (temp1 != null && temp1.Count > 0)
                    AddItemToList(temp1, ref updates);

                if (temp2 != null && temp2.Count > 0)
                    AddItemToList(temp2, ref updates);
            }
        }

        /// <summary>
        /// Appends in order; the target list must be non-null.
        /// </summary>
        private void AddItemToList(List<UpdateSoftwareItem> tempList, ref List<UpdateSoftwareItem> updateList)
        {
            if (tempList != null)
            {
                foreach (UpdateSoftwareItem item in tempList)
                {
                    updateList.Add(item);
                }
            }
        }

        private void AddItemToList(List<UpdateSoftwareItemContract> tempList, ref List<UpdateSoftwareItemContract> updateList)
        {
            if (tempList != null)
            {
                foreach (UpdateSoftwareItemContract item in tempList)
                {
                    updateList.Add(item);
                }
            }
        }

        /// <summary>
        /// True unless the power check reports DC, that is, battery power.
        /// </summary>
        public bool IsPlugInPowerCord()
        {
            bool plugInFlag = true;
            if (CUpdateEnvironmentCheck.IsPowerStateDC())
            {
                plugInFlag = false;
            }

            return plugInFlag;
        }

        /// <summary>
        /// Sums Size over checked items only, so unchecked items do not count toward the download
        /// size.
        /// </summary>
        public double GetTotalPatchSize(List<UpdateSoftwareItem> updates)
        {
            double totalSize = 0;
            foreach (var item in updates)
            {
                if (item.CheckedUpdate)
                {
                    totalSize += item.Size;
                }
            }

            return totalSize;
        }

        /// <summary>
        /// Sums Size over every item regardless of CheckedUpdate, unlike the overload above.
        /// </summary>
        public double GetTotalPatchSize(List<UpdateSoftwareItemContract> updates)
        {
            double totalSize = 0;
            foreach (var item in updates)
            {
                totalSize += item.Size;
            }

            return totalSize;
        }

        /// <summary>
        /// Returns the index of the first item whose Id equals itemID, or -1 for no match, an empty
        /// id or a null list.
        /// </summary>
        public int GetUpdateByEPID(string itemID, List<UpdateSoftwareItemContract> tempDownloadUpdate)
        {
            int count = -1;

            if ((!string.IsNullOrEmpty(itemID)) && (tempDownloadUpdate != null))
            {
                for (int i = 0; i < tempDownloadUpdate.Count; i++)
                {
                    if (tempDownloadUpdate[i].Id == itemID)
                    {
                        count = i;
                        break;
                    }
                }
            }

            return count;
        }
        #endregion

        #region BackgroundWork


        /// <summary>
        /// Appends a contract copy of each item to DecList without clearing it. The nested Status
        /// fields are flattened into the contract, so an item with a null Status throws. Does
        /// nothing unless orgList is non-empty and DecList is non-null.
        /// </summary>
        public void CopySoftwareList(List<UpdateSoftwareItem> orgList, ref List<UpdateSoftwareItemContract> DecList)
        {
            UpdateSoftwareItemContract temp = null;
            if ((orgList != null) && (orgList.Count > 0) && (DecList != null))
            {
                foreach (UpdateSoftwareItem item in orgList)
                {
                    temp = new UpdateSoftwareItemContract()
                    {
                        Name = item.Name,
                        Id = item.Id,
                        Group = item.Group,
                        Type = item.Type,
                        Version = item.Version,
                        CompanyName = item.CompanyName,
                        Description = item.Description,
                        ReleaseDate = item.ReleaseDate,
                        Icon = item.Icon,
                        Size = item.Size,
                        SupportPage = item.SupportPage,
                        InstallSize = item.InstallSize,
                        InstallParameter = item.InstallParameter,
                        InstallRestartOrShutdown = item.InstallRestartOrShutdown,
                        CategoryKey = item.CategoryKey,
                        SubCategory = item.SubCategory,
                        UinstallRestartOrShutdown = item.UinstallRestartOrShutdown,
                        SoftwareUpdateType = item.SoftwareUpdateType,
                        SoftwareUpdateGroup = item.SoftwareUpdateGroup,
                        CommandLineArguments = item.CommandLineArguments,
                        CheckedUpdate = item.CheckedUpdate,
                        SingleInstall = item.SingleInstall,
                        IsManualUpdate = item.IsManualUpdate,
                        SoftwareInstallerExePath = item.SoftwareInstallerExePath,
                        SoftwareInstallerExeFileName = item.SoftwareInstallerExeFileName,
                        Uninstallable = item.Uninstallable,
                        ShowLearnMore = item.ShowLearnMore,
                        LearnCategory = item.LearnCategory,
                        IsInstalled = item.IsInstalled,
                        UpdateMethod = item.UpdateMethod,
                        SMID = item.SMID,
                        PSMDFPath = item.PSMDFPath,
                        DownloadAmount = item.Status.DownloadAmount,
                        DownloadSize = item.Status.DownloadSize,
                        DownloadSpeed = item.Status.DownloadSpeed,
                        State = item.Status.State,
                        PreviouState = item.Status.PreviouState,
                                                SoftwarePriorityType = item.SoftwarePriorityType
                    };

                    DecList.Add(temp);
                }
            }
        }

        /// <summary>
        /// Replaces the caller's DecItem with a new contract built from orgItem; the object passed
        /// in is not modified. DecItem must be non-null on entry even though its value is
        /// discarded.
        /// </summary>
        public void CopySoftwareitem(UpdateSoftwareItem orgItem, ref UpdateSoftwareItemContract DecItem)
        {
            if ((orgItem != null) && (DecItem != null))
            {
                DecItem = new UpdateSoftwareItemContract()
                {
                    Name = orgItem.Name,
                    Id = orgItem.Id,
                    Group = orgItem.Group,
                    Type = orgItem.Type,
                    Version = orgItem.Version,
                    CompanyName = orgItem.CompanyName,
                    Description = orgItem.Description,
                    ReleaseDate = orgItem.ReleaseDate,
                    Icon = orgItem.Icon,
                    Size = orgItem.Size,
                    SupportPage = orgItem.SupportPage,
                    InstallSize = orgItem.InstallSize,
                    InstallParameter = orgItem.InstallParameter,
                    InstallRestartOrShutdown = orgItem.InstallRestartOrShutdown,
                    CategoryKey = orgItem.CategoryKey,
                    SubCategory = orgItem.SubCategory,
                    UinstallRestartOrShutdown = orgItem.UinstallRestartOrShutdown,
                    SoftwareUpdateType = orgItem.SoftwareUpdateType,
                    SoftwareUpdateGroup = orgItem.SoftwareUpdateGroup,
                    CommandLineArguments = orgItem.CommandLineArguments,
                    CheckedUpdate = orgItem.CheckedUpdate,
                    SingleInstall = orgItem.SingleInstall,
                    IsManualUpdate = orgItem.IsManualUpdate,
                    SoftwareInstallerExePath = orgItem.SoftwareInstallerExePath,
                    SoftwareInstallerExeFileName = orgItem.SoftwareInstallerExeFileName,
                    Uninstallable = orgItem.Uninstallable,
                    ShowLearnMore = orgItem.ShowLearnMore,
                    LearnCategory = orgItem.LearnCategory,
                    IsInstalled = orgItem.IsInstalled,
                    UpdateMethod = orgItem.UpdateMethod,
                    SMID = orgItem.SMID,
                    PSMDFPath = orgItem.PSMDFPath,
                    DownloadAmount = orgItem.Status.DownloadAmount,
                    DownloadSize = orgItem.Status.DownloadSize,
                    DownloadSpeed = orgItem.Status.DownloadSpeed,
                    State = orgItem.Status.State,
                    PreviouState = orgItem.Status.PreviouState,
                    SoftwarePriorityType = orgItem.SoftwarePriorityType
                };
            }
        }

        /// <summary>
        /// Asks other modules for the pay-as-you-go connection setting and takes the boolean reply
        /// from the plugin named AdvancedTools. The flag is read when Ask returns, so it reflects
        /// the reply only if the callback has run by then. It stays false when there is no reply or
        /// no matching plugin, and a reply that is not a bool throws in the cast.
        /// </summary>
        public bool IsAllowConnectOnAPay()
        {
            bool connectPayAsYouGo = false;
            Action<CrossModuleCallbackData[]> replyAction = ((replyData) =>
            {
                if (replyData.Length > 0)
                {
                    CrossModuleCallbackData apydata = replyData.Where(e => e.PluginName.Equals("AdvancedTools")).FirstOrDefault();
                    if (apydata != null)
                    {
                        connectPayAsYouGo = (bool)apydata.PluginReply;
                    }
                }
            });

            /*Check on apt per (Ask)*/
            QueryConfigSettingXME querysetting = new QueryConfigSettingXME();
            querysetting.EventTarget = "UsePayAsYouGo";
            CrossModuleCommunication<QueryConfigSettingXME>.Ask(querysetting, replyAction);

            return connectPayAsYouGo;
        }

        /// <summary>
        /// Reads the value attribute of the first element named settingItem from the checkbox
        /// config, copying the language default first when the file is missing. Convert.ToBoolean
        /// accepts True or False in any case and throws on other text.
        /// </summary>
        public bool GetConfigValue(string settingItem)
        {
            bool itemValue = false;
            if (!File.Exists(_configFile))
            {
                ILocalizationSupport localServices = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                string defaultConfigFile = localServices.GetLangPath() + @"\" + CONFIGURATION_FILE_NAME;
                CopyDefaultFiles(defaultConfigFile, true);
            }

            if (File.Exists(_configFile))
            {
                XmlDocument xdoc = new XmlDocument();
                // A null resolver keeps XmlDocument from fetching external entities or DTDs while
                // loading.
                xdoc.XmlResolver = null;
                xdoc.Load(_configFile);
                if (xdoc != null)
                {
                    XmlNodeList nodelist = xdoc.GetElementsByTagName(settingItem);
                    if (nodelist != null)
                    {
                        itemValue = Convert.ToBoolean(nodelist[0].Attributes["value"].Value);
                    }
                }
            }

            return itemValue;
        }

        /// <summary>
        /// Writes the flag into the value attribute of the first element named settingItem and
        /// saves the whole document. The file is seeded from the language default when missing, and
        /// nothing is written if seeding fails.
        /// </summary>
        public void SetConfigValue(string settingItem, bool itemValue)
        {
            if (!File.Exists(_configFile))
            {
                ILocalizationSupport localServices = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                string defaultConfigFile = localServices.GetLangPath() + @"\" + CONFIGURATION_FILE_NAME;
                CopyDefaultFiles(defaultConfigFile, true);
            }

            if (File.Exists(_configFile))
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.Load(_configFile);
                if (xdoc != null)
                {
                    XmlNodeList nodelist = xdoc.GetElementsByTagName(settingItem);
                    if (nodelist != null)
                    {
                        // bool.ToString gives True or False, which GetConfigValue reads back
                        // through Convert.ToBoolean.
                        nodelist[0].Attributes["value"].Value = itemValue.ToString();
                    }
                }
                xdoc.Save(_configFile);
            }
        }

        /// <summary>
        /// Appends an UpdateSoftwareItem for each contract, rebuilding the nested Status from the
        /// flat download fields. Items whose SMID matches the CheckSMID literal are left out of
        /// DecList.
        /// </summary>
        public void CopySoftwareList(List<UpdateSoftwareItemContract> orgList, ref List<UpdateSoftwareItem> DecList)
        {
            UpdateSoftwareItem temp = null;
            ManageMyUpdateAPI.UpdateStatus s = null;
            if ((orgList != null) && (orgList.Count > 0) && (DecList != null))
            {
                foreach (UpdateSoftwareItemContract item in orgList)
                {
                    if (!CheckSMID(item))
                    {
                        s = new ManageMyUpdateAPI.UpdateStatus()
                        {
                            DownloadAmount = item.DownloadAmount,
                            DownloadSize = item.DownloadSize,
                            DownloadSpeed = item.DownloadSpeed,
                            State = item.State,
                            PreviouState = item.PreviouState
                        };

                        temp = new UpdateSoftwareItem()
                        {
                            Name = item.Name,
                            Id = item.Id,
                            Group = item.Group,
                            Type = item.Type,
                            Version = item.Version,
                            CompanyName = item.CompanyName,
                            Description = item.Description,
                            ReleaseDate = item.ReleaseDate,
                            Icon = item.Icon,
                            Size = item.Size,
                            SupportPage = item.SupportPage,
                            InstallSize = item.InstallSize,
                            InstallParameter = item.InstallParameter,
                            InstallRestartOrShutdown = item.InstallRestartOrShutdown,
                            CategoryKey = item.CategoryKey,
                            SubCategory = item.SubCategory,
                            UinstallRestartOrShutdown = item.UinstallRestartOrShutdown,
                            SoftwareUpdateType = item.SoftwareUpdateType,
                            SoftwareUpdateGroup = item.SoftwareUpdateGroup,
                            CommandLineArguments = item.CommandLineArguments,
                            CheckedUpdate = item.CheckedUpdate,
                            SingleInstall = item.SingleInstall,
                            IsManualUpdate = item.IsManualUpdate,
                            SoftwareInstallerExePath = item.SoftwareInstallerExePath,
                            SoftwareInstallerExeFileName = item.SoftwareInstallerExeFileName,
                            Uninstallable = item.Uninstallable,
                            ShowLearnMore = item.ShowLearnMore,
                            LearnCategory = item.LearnCategory,
                            IsInstalled = item.IsInstalled,
                            UpdateMethod = item.UpdateMethod,
                            SMID = item.SMID,
                            PSMDFPath = item.PSMDFPath,
                            Status = s,
                                                        SoftwarePriorityType = item.SoftwarePriorityType
                        };

                        DecList.Add(temp);
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the SMID, definition path, icon and version of every item with a non-empty
        /// SMID to the managemysoftware target, on a background STA thread, and returns at once.
        /// The list is captured, not copied, so changes the caller makes before the thread runs are
        /// visible to it.
        /// </summary>
        public void PublishUpdateInfoToMySoftware(List<UpdateSoftwareItem> softwareList, bool updateFlag)
        {
            Thread t = new Thread(
                () =>
                {
                    if (softwareList != null && softwareList.Count > 0)
                    {
                        List<UpdateSoftware> updatelist = new List<UpdateSoftware>();
                        UpdateSoftware us;
                        foreach (UpdateSoftwareItem item in softwareList)
                        {
                            if (!string.IsNullOrEmpty(item.SMID))
                            {
                                us = new UpdateSoftware()
                                {
                                    SMID = item.SMID,
                                    XSMDFPath = item.PSMDFPath,
                                    IconPath = item.Icon,
                                    Version = item.Version,
                                    UpdateFlag = updateFlag
                                };

                                updatelist.Add(us);
                            }
                        }

                        // Nothing is published when no item has an SMID.
                        if (updatelist.Count > 0)
                        {
                            MessageInfoXME xme = new MessageInfoXME()
                            {
                                SoftwareList = updatelist,
                                EventTarget = "-managemysoftware"
                            };

                            CrossModuleCommunication<MessageInfoXME>.Publish(xme);
                        }
                    }
                });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// Same message for contract items; this overload leaves the thread in its default
        /// apartment state.
        /// </summary>
        public void PublishUpdateInfoToMySoftware(List<UpdateSoftwareItemContract> softwareList, bool updateFlag)
        {

            Thread t = new Thread(
                () =>
                {
                    if (softwareList != null && softwareList.Count > 0)
                    {
                        List<UpdateSoftware> updatelist = new List<UpdateSoftware>();
                        UpdateSoftware us;
                        foreach (UpdateSoftwareItemContract item in softwareList)
                        {
                            if (!string.IsNullOrEmpty(item.SMID))
                            {
                                us = new UpdateSoftware()
                                {
                                    SMID = item.SMID,
                                    XSMDFPath = item.PSMDFPath,
                                    IconPath = item.Icon,
                                    Version = item.Version,
                                    UpdateFlag = updateFlag
                                };

                                updatelist.Add(us);
                            }
                        }

                        if (updatelist.Count > 0)
                        {
                            MessageInfoXME xme = new MessageInfoXME()
                            {
                                SoftwareList = updatelist,
                                EventTarget = "-managemysoftware"
                            };

                            CrossModuleCommunication<MessageInfoXME>.Publish(xme);
                        }
                    }
                });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// First makes sure the "PELVOVAN Care" key exists under the HKLM base key, then sets item =
        /// value in subKey. Returns true once the parent opens, even if the subkey could not be
        /// created. Empty arguments skip the write and return false.
        /// </summary>
        public bool CreateRegistrySubKey(string subKey, string item, string value)
        {
            bool createFlag = false;

            /*Check on PELVOVAN Care SubKey*/
            try
            {
                // HKLM is opened writable so that a missing product subkey can be created. Without
                // sufficient rights this throws, and the catch skips ahead to the write below.
                RegistryKey pelvovanKey = Registry.LocalMachine.OpenSubKey(REGISTRY_SONY_KEY, true);
                if (pelvovanKey != null)
                {
                    RegistryKey mitevelKey = pelvovanKey.OpenSubKey("PELVOVAN Care");
                    if (mitevelKey != null)
                    {
                        // The existing key was needed only for an existence test, so it is closed
                        // at once.
                        mitevelKey.Close();
                    }
                    else
                        pelvovanKey.CreateSubKey("PELVOVAN Care");
                    pelvovanKey.Close();
                }
            }
            catch { }

            if (!string.IsNullOrEmpty(subKey) && !string.IsNullOrEmpty(item) && !string.IsNullOrEmpty(value))
            {
                try
                {
                    // Opened writable because CreateSubKey on it needs write access.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SONY_KEY + "\\PELVOVAN Care", true);
                    if (key != null)
                    {
                        RegistryKey subkey = key.CreateSubKey(subKey);
                        if (subkey != null)
                        {
                            subkey.SetValue(item, value);
                        }
                        // Set whenever the parent opened, whether or not CreateSubKey returned a
                        // key.
                        createFlag = true;
                        key.Close();
                    }
                }
                catch
                { }
            }

            return createFlag;
        }

        /// <summary>
        /// Returns true when subKey exists under the product key, setting value to the stored item.
        /// value becomes null when the item is absent or not a string, so true does not mean a
        /// value was found.
        /// </summary>
        public bool IskeyCreated(string subKey, string item, ref string value)
        {
            bool isCreated = false;

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SONY_KEY + "\\PELVOVAN Care", true);
                if (key != null)
                {
                    RegistryKey subkey = key.OpenSubKey(subKey);
                    if (subkey != null)
                    {
                        value = subkey.GetValue(item) as string;
                        isCreated = true;
                        subkey.Close();
                    }
                    key.Close();
                }
            }
            catch
            { }

            return isCreated;
        }

        /// <summary>
        /// Adds the Id of each item to list, skipping CheckSMID matches and Ids already present; a
        /// null list is replaced by a new one that the caller receives. Membership is a linear
        /// scan, so cost grows with the size of both lists.
        /// </summary>
        public void AddItemToStringList(List<UpdateSoftwareItem> tempList, ref List<string> list)
        {
            if (list == null)
            {
                list = new List<string>();
            }

            if (tempList != null)
            {
                foreach (UpdateSoftwareItem item in tempList)
                {
                    if (!CheckSMID(item))
                    {
                        if (!list.Where(s => s == item.Id).Any())
                        {
                            list.Add(item.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges a fresh update list into the kept list, matching items by both Id and Name. Kept
        /// entries no longer offered are marked expired unless their download completed. Expired
        /// entries are then dropped, offered items already kept are reset to NoAction unless idle
        /// or downloaded, and new offered items are added. For kept [A downloading, B] and offered
        /// [A, C], the result is [A reset to NoAction, C], with B dropped.
        /// </summary>
        public void AddItemToSoftwareList(List<UpdateSoftwareItem> tempList, ref List<UpdateSoftwareItem> list)
        {
            if (list == null)
            {
                list = new List<UpdateSoftwareItem>();
            }

            UpdateSoftwareItem match;

            // With a null tempList nothing is expired and nothing is added, though entries already
            // expired are still dropped by the filter below.
            if (list.Count > 0 && tempList != null)
            { //Remove/Update SoftwareItems that is not in Updatelist.
                foreach (UpdateSoftwareItem item in list)
                {
                    if (!(tempList.Where(s => s.Id == item.Id && s.Name == item.Name).Any()))
                    {
                        if (item.Status.State != SoftwareUpdateState.DownloadCompleted) item.Status.State = SoftwareUpdateState.ExpiredUpdate;
                    }
                }
            }

            List<UpdateSoftwareItem> exsitingList = new List<UpdateSoftwareItem>();
            // Items expired on an earlier call are dropped here too, not only those marked just
            // above.
            exsitingList = list.Where(s => s.Status.State != SoftwareUpdateState.ExpiredUpdate).ToList();

            if (tempList != null)
            {
                foreach (UpdateSoftwareItem item in tempList)
                {
                    if (!CheckSMID(item))
                    {
                        match = exsitingList.Where(s => s.Id == item.Id && s.Name == item.Name).FirstOrDefault();
                        if (match != null)
                        {
                            if (match.Status.State != SoftwareUpdateState.NoAction && match.Status.State != SoftwareUpdateState.DownloadCompleted)
                            {
                                match.Status.State = SoftwareUpdateState.NoAction;
                            }
                        }
                        else
                        {
                            // New items are added by reference, so later state changes on them
                            // show in both lists.
                            exsitingList.Add(item);
                        }
                    }
                }
            }

            // If every entry ended up expired and nothing new arrived, list is left unchanged and
            // keeps its expired entries.
            if (exsitingList.Count != 0)
            {
                list.Clear();
                foreach (UpdateSoftwareItem item in exsitingList)
                {
                    list.Add(item);
                }
            }
        }

        /// <summary>
        /// Drops entries in the ExpiredUpdate state. When every entry is expired, the list is left
        /// untouched rather than emptied.
        /// </summary>
        public void RefreshSoftwareList(ref List<UpdateSoftwareItem> list)
        {
            if (list != null && list.Count > 0)
            {
                List<UpdateSoftwareItem> tempList = new List<UpdateSoftwareItem>();
                tempList = list.Where(s => s.Status.State != SoftwareUpdateState.ExpiredUpdate).ToList();
                if (tempList != null && tempList.Count > 0)
                {
                    list.Clear();
                    foreach (UpdateSoftwareItem item in tempList)
                    {
                        list.Add(item);
                    }
                }
            }
        }
        #endregion BackgroundWork


        /// <summary>
        /// Kills every process with the given name, then polls once a second, for up to five
        /// seconds, until the helper reports it gone. Returns true when the final check reports 0,
        /// including when the process was not running to begin with. A result other than 0 or 1
        /// counts as not closed.
        /// </summary>
        public bool CloseMainWindow(string processName)
        {
            bool isClosed = false;

            int retVal = VCCommonFunc.Instance.IsProcessExistsInActiveSession(processName);

            if (retVal == 1)
            {
                KillProcess(processName);

                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(1000);
                    retVal = VCCommonFunc.Instance.IsProcessExistsInActiveSession(processName);
                    if (retVal == 0) break;
                }
            }

            retVal = VCCommonFunc.Instance.IsProcessExistsInActiveSession(processName);
            if (retVal == 0)
            {
                isClosed = true;
            }

            return isClosed;
        }

        /// <summary>
        /// GetProcessesByName returns matches from all sessions, so processes outside the active
        /// session are killed too. A Kill that throws leaves the loop, and the remaining processes
        /// are skipped.
        /// </summary>
        private void KillProcess(string Processname)
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName(Processname))
                {
                    process.Kill();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the Arguments text of the first Exec action in the self-patch task XML and saves
        /// the file. The walk finds Actions among the root's children, then Exec among its
        /// children, then Arguments among Exec's children. If a node is missing and paraEpid is
        /// non-empty, setting InnerText on null throws and the catch leaves the file unsaved. An
        /// empty paraEpid saves the file unchanged.
        /// </summary>
        public void ChangeArgumentsInTaskXml(string paraEpid)
        {
            string taskFile = System.IO.Path.Combine(new string[] { MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + @"DelSelfPatch.xml" });

            try
            {
                if (File.Exists(taskFile))
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.Load(taskFile);

                    XmlElement xel = xdoc.DocumentElement;
                    if (xel.HasChildNodes)
                    {
                        XmlNode xmlnain = xel.FirstChild;
                        if (xmlnain != null)
                        {
                            xmlnain = GetXmlNodeByName(xmlnain, "Actions");
                            xmlnain = GetFirstChild(xmlnain);

                            xmlnain = GetXmlNodeByName(xmlnain, "Exec");
                            xmlnain = GetFirstChild(xmlnain);

                            xmlnain = GetXmlNodeByName(xmlnain, "Arguments");
                            if (!string.IsNullOrEmpty(paraEpid)) xmlnain.InnerText = paraEpid;
                        }
                    }

                    xdoc.Save(taskFile);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Scans currentNode and its following siblings for an exact, case-sensitive Name match,
        /// returning null when none matches or the input is null. Name includes any namespace
        /// prefix, so a prefixed element does not match a bare name.
        /// </summary>
        private XmlNode GetXmlNodeByName(XmlNode currentNode, string name)
        {
            while(currentNode != null)
            {
                if (name == currentNode.Name)
                    break;
                else
                    currentNode = currentNode.NextSibling;
            }

            return currentNode;
        }

        /// <summary>
        /// Returns the first child, or the node itself when it has no children, so a search that
        /// follows then looks among that node's siblings instead.
        /// </summary>
        private XmlNode GetFirstChild(XmlNode currentNode)
        {
            if ((currentNode != null) && (currentNode.HasChildNodes))
            {
                currentNode = currentNode.FirstChild;
            }

            return currentNode;
        }

        /// <summary>
        /// When auto-update is off, an unchecked item that is neither single-install nor manual is
        /// checked and the change is reported to statusManager by Id. In every other case nothing
        /// changes.
        /// </summary>
        public void SetCheckUpdateState(UpdateStatusManager statusManager, bool autoUpdate, ref UpdateSoftwareItemContract item)
        {
            if (!autoUpdate && !item.CheckedUpdate && !item.SingleInstall && !item.IsManualUpdate)
            {
                item.CheckedUpdate = true;
                statusManager.UpdateCheckUpdate(item.Id, true);
            }
        }

        /// <summary>
        /// Seeds the config file from the default only when the target is missing, copying is
        /// requested and the source exists. The folder is everything before the last backslash of
        /// _configFile and is created if absent; File.Copy is called without overwrite.
        /// </summary>
        private void CopyDefaultFiles(string defaultConfigFilePath, bool copyFlag)
        {
            if (!File.Exists(_configFile))
            {
                if (copyFlag && File.Exists(defaultConfigFilePath))
                {
                    string targetFolder = _configFile.Substring(0, _configFile.LastIndexOf("\\"));
                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                    }

                    System.IO.File.Copy(defaultConfigFilePath, _configFile);
                }
            }
        }

        /// <summary>
        /// Publishes the single argument changeadvancesetting to other modules over cross-module
        /// pub/sub.
        /// </summary>
        public void PublishToAdvancedTool()
        {
            string[] paras = { "changeadvancesetting" };
            CommandLineParametersXME parasXme = new CommandLineParametersXME()
            {
                CommandLineParameters = paras
            };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(parasXme);
        }

        #region Properties
        /// <summary>
        /// Static, so every instance serializes marker-file creation and deletion on the same lock.
        /// </summary>
        private static object _fileLocker = new object();
        /// <summary>
        /// Static lock for writes to the status CSV, shared by all instances.
        /// </summary>
        private static object _fileLocker2 = new object();
        
        /// <summary>
        /// Field separator for status CSV lines, matching the comma WriteUpdateCheckStatusToFile
        /// writes.
        /// </summary>
        private char[] _seperator = new char[] { ',' };
        /// <summary>
        /// Relative config path appended to the program-data folder by plain concatenation. A
        /// language-specific default at the same relative path seeds it when missing.
        /// </summary>
        private string _configFile = MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME;
        private UpdateConfigSettingMgr _configMgr = new UpdateConfigSettingMgr();

        private static bool _isEULAAccepted = false;

        private string _taskFile = string.Empty;
        /// <summary>
        /// Status CSV in the self-heal folder, holding one EPID,flag line per update.
        /// </summary>
        private string _updateInfoFile = Path.Combine(MiteVel.Utilities.VCUtilities.VCPathManager.SelfHealFolderPath, "UpdateStatus.csv");

        /// <summary>
        /// Name of the empty marker file whose presence IsAutoUpdateFileExist reports.
        /// </summary>
        private const string AUTOUPDATE_FILE = "4D02974E-D5C0-439A-8359-239427C25512.dat";

        #region Sony Care_SelfHealUpdate
        public const string ONAPAYCHECKSTATUS = "OnAPayCheckStatus";

        /// <summary>
        /// Relative path used both under the program-data folder and under the language folder.
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = @"Config\CheckboxSetting.config";
        #endregion

        #endregion
        #region PELVOVAN Update Registry

        /// <summary>
        /// Base key under HKLM that holds the product key used by the registry methods.
        /// </summary>
        private const string REGISTRY_SONY_KEY = @"SOFTWARE\Sony Corporation";
        #endregion
    }
}
