/*
 * Reads the Windows System event log through WMI for power-on, shutdown, suspend, resume and
 * connected standby events newer than a record number kept in the registry. It pairs each shutdown
 * with the power-on before it and saves one record per pair through CollectPOTDataXML.
 * StartThreadForPOT runs CalculateAndSave on its own thread. That method fills four instance lists
 * through a series of scans, computes the time spans for each pair from them and then moves the
 * stored mark forward. On a first run nothing is gathered and only a starting mark is stored. Each
 * scan catches its own failures, so a failed scan just leaves its list short.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Metrics;

namespace CollectPOTDataBL
{
    /// <summary>
    /// collect the POT data and pass data to XML Wrapper
    /// </summary>
    public class POTCollection
    {
        /// <summary>
        /// define the event log struct
        /// </summary>
        public struct EventLogInfo
        {
            /// <summary>
            /// Details Number
            /// </summary>
            public string DetailsNumber;
            /// <summary>
            /// current record number
            /// </summary>
            public string CurRecordNumber;
            /// <summary>
            /// complete time
            /// </summary>
            public DateTime InfoTime;
        }

        /// <summary>
        /// power on time list
        /// </summary>
        private List<EventLogInfo> _powerOnTimeList = new List<EventLogInfo>();

        /// <summary>
        /// shut down time list
        /// </summary>
        private List<EventLogInfo> _shutDownTimeList = new List<EventLogInfo>();

        /// <summary>
        /// sleep time list
        /// </summary>
        private List<EventLogInfo> _sleepTimeList = new List<EventLogInfo>();

        /// <summary>
        /// resume time list
        /// </summary>
        private List<EventLogInfo> _resumedTimeList = new List<EventLogInfo>();

        /// <summary>
        /// save data to XML
        /// </summary>
        private CollectPOTDataXML _saveDataToXML = new CollectPOTDataXML();

        /// <summary>
        /// last node to collect
        /// </summary>
        private string _lastNodeToCollected = string.Empty;

        /// <summary>
        /// last node has collected
        /// </summary>
        private string _lastNodeHasCollected = string.Empty;

        /// <summary>
        /// each action of POT
        /// </summary>
        private Thread _potCollection = null;

        /// <summary>
        /// add the item in to the lists
        /// </summary>
        /// <param name="recordNum"></param>
        /// <param name="detailsNumber"></param>
        /// <param name="createTime"></param>
        /// <param name="classification"></param>
        private void AddItemToList(string recordNum, string detailsNumber, string createTime, int classification)
        {
            try
            {
                // Parses the event time with en-US culture and files the entry by classification:
                // 0 is shutdown, 1 power-on, 2 a suspend-type start (sleep, hibernate, fast
                // startup or connected standby entry), and 3 a resume-type end. Any other value is
                // ignored. If parsing fails, the entry is dropped without notice.
                EventLogInfo temp = new EventLogInfo();

                System.Globalization.CultureInfo englishCulture = new System.Globalization.CultureInfo("en-US");
                DateTime tempDateTime = new DateTime();
                tempDateTime = System.DateTime.Parse(createTime, englishCulture);

                temp.CurRecordNumber = recordNum;
                temp.DetailsNumber = detailsNumber;
                temp.InfoTime = tempDateTime;

                switch (classification)
                {
                    case 0:
                        _shutDownTimeList.Add(temp);
                        break;
                    case 1:
                        _powerOnTimeList.Add(temp);
                        break;
                    case 2:
                        _sleepTimeList.Add(temp);
                        break;
                    case 3:
                        _resumedTimeList.Add(temp);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// determine whether the current OS is more than win8
        /// </summary>
        /// <returns>true if it is win8 or newer. false no.</returns>
        private static bool IsOSWin8()
        {
            // Compares only major.minor against 6.2. If reading the version throws, both values
            // stay 0.0 and the comparison returns true.
            Version currentOSVersion = new Version();
            Version win8Version = new Version();

            try
            {
                OperatingSystem osInfo = Environment.OSVersion;

                string version = osInfo.Version.Major.ToString() + "." + osInfo.Version.Minor.ToString();

                currentOSVersion = new Version(version);
                win8Version = new Version("6.2");
            }
            catch
            {
            }

            return currentOSVersion >= win8Version;
        }

        /// <summary>
        /// use to calculate the time span
        /// </summary>
        /// <param name="sourseTime">sourse time</param>
        /// <param name="targetTime">target time</param>
        /// <returns>time span from target time to sourse time</returns>
        private TimeSpan CalculateLength(DateTime sourseTime, DateTime targetTime)
        {
            // The result is negative when targetTime is later, so callers pass the later event
            // first. For example, a shutdown at 18:00 minus a power-on at 08:00 gives 10:00:00.
            return sourseTime - targetTime;
        }

        /// <summary>
        /// determine whether the last record number had collected
        /// </summary>
        /// <returns>true exist 
        ///          false not exist</returns>
        private bool IsLastRecordNumberExistReg()
        {
            // Reads the stored mark into _lastNodeHasCollected, which is the lower bound for every
            // scan. A missing key, missing value, non-string value or empty string all give false,
            // and CalculateAndSave treats that as a first run.
            bool isExist = false;

            RegistryKey mainKey = null;

            try
            {
                mainKey = Registry.LocalMachine.OpenSubKey("Software\\Sony Corporation\\PELVOVAN Care");
                if (null != mainKey)
                {
                    _lastNodeHasCollected = mainKey.GetValue("LastRecordNumber") as string;
                    if (!string.IsNullOrEmpty(_lastNodeHasCollected))
                    {
                        isExist = true;
                    }

                    mainKey.Close();
                }

            }
            catch
            {
            }
            return isExist;
        }

        /// <summary>
        /// set the reg for the last record no.
        /// </summary>
        /// <param name="lastRecordNum"></param>
        private void SetRegForLastRecordNum(string lastRecordNum)
        {
            // Writes through the high privilege service rather than the registry API used for
            // reading. If the service cannot be resolved, nothing is stored and the next run scans
            // from the old mark again.
            IHighPrivilegeCommonFunc demandObj = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

            if (null != demandObj)
            {
                demandObj.SetRegistryValue(POTConstants.LASTRECORDNUMBER, lastRecordNum);
            }
        }

        /// <summary>
        /// compare soure string and targer string
        /// </summary>
        /// <param name="sourseA">string need to be compared </param>
        /// <param name="sourseB">string based on</param>
        /// <returns>true string need to be compared is bigger</returns>
        private bool StringCMP(string sourseA, string sourseB)
        {
            bool isBigger = false;
            // RecordCMP returns -1, 0 or 1, so only a strict "greater than" gives true; equal
            // strings give false.
            if (1 == RecordCMP(sourseA, sourseB))
            {
                isBigger = true;
            }

            return isBigger;
        }

        /// <summary>
        /// compare two record numbers by their value
        /// </summary>
        /// <param name="sourseA">record number need to be compared</param>
        /// <param name="sourseB">record number based on</param>
        /// <returns>-1, 0 or 1 as the first is smaller, equal or bigger</returns>
        private int RecordCMP(string sourseA, string sourseB)
        {
            // A longer record number is the bigger one, e.g. "10000" after "9999"; numbers of one
            // length compare as text.
            if (sourseA.Length != sourseB.Length)
            {
                return sourseA.Length.CompareTo(sourseB.Length);
            }

            return sourseA.CompareTo(sourseB);
        }

        /// <summary>
        /// insert a signal to convert TimeWritten to datatime
        /// </summary>
        /// <param name="source"></param>
        private void InsertMark(ref string source)
        {
         
            try
            {
                // Turns the WMI datetime text yyyymmddHHMMSS.ffffff+UUU into
                // yyyy-mm-ddTHH:MM:SS.ffffff0Z. The five single-character inserts add the date and
                // time separators, the 0Z insert at 26 lands after the six fraction digits, and
                // Remove(28, 4) drops the sign and the three-digit offset. An input too short
                // throws partway through, and source keeps the inserts already made.
                source = source.Insert(4, "-");
                source = source.Insert(7, "-");
                source = source.Insert(10, "T");
                source = source.Insert(13, ":");
                source = source.Insert(16, ":");
                source = source.Insert(26,"0Z");
                source = source.Remove(28, 4);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// collect createTime, record no and Details no
        /// </summary>
        /// <param name="time"></param>
        /// <param name="createTime"></param>
        /// <param name="recordNum"></param>
        private void CollectEventDetailFromEventLog(ManagementBaseObject time, out string createTime, out string recordNum)
        {
            // Any exception from these reads propagates to the calling scan, whose catch ends that
            // whole scan.
            createTime = time.GetPropertyValue(POTConstants.TIMEWRITTEN).ToString();
            recordNum = time.GetPropertyValue(POTConstants.RECORDNUMBER).ToString();

            InsertMark(ref createTime);
        }

        /// <summary>
        /// to string from timespan
        /// </summary>
        /// <param name="temp"></param>
        /// <returns></returns>
        private string ChangeTimeSpanToString(TimeSpan temp)
        {
            // Days fold into the hour field, so 1 day 2 h 3 min 4 s gives 26:03:04. Fractions of a
            // second are dropped.
            return string.Format("{0:D2}:{1:D2}:{2:D2}", (temp.Days * 24) + temp.Hours, temp.Minutes, temp.Seconds);
        }

        /// <summary>
        /// get the latest power on time from event log
        /// </summary>
        private void GetFisrtPowerOnTimeRecordNumber()
        {
            // Runs only when no mark is stored. It saves the record number of the first
            // Kernel-General code 12 event the query returns. The power-on scan keeps a record
            // equal to the mark, so on the next run that power-on can still pair with the first
            // shutdown after it.
            try
            {

                SelectQuery time = new SelectQuery(@"Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '12'");
                ManagementObjectSearcher timeCol = new ManagementObjectSearcher(time);

                foreach (ManagementBaseObject timeName in timeCol.Get())
                {
                    string sourceName = timeName.GetPropertyValue(POTConstants.SOURCENAME).ToString();

                    if (sourceName.Equals(POTConstants.KGENERAL))
                    {
                        string createTime = string.Empty;
                        string recordNum = string.Empty;

                        CollectEventDetailFromEventLog(timeName, out createTime, out recordNum);

                        SetRegForLastRecordNum(recordNum);

                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// get Power on time information from event log
        /// </summary>
        private void GetPowerOnTimeInfo()
        {
            try
            {

                SelectQuery time = new SelectQuery(@"Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '12'");
                ManagementObjectSearcher timeCol = new ManagementObjectSearcher(time);

                foreach (ManagementBaseObject timeName in timeCol.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;

                    CollectEventDetailFromEventLog(timeName, out createTime, out recordNum);

                    // Results are treated as ordered newest first. Records above the newest
                    // shutdown are skipped because no shutdown collected in this run closes them.
                    if (-1 == RecordCMP(_lastNodeToCollected, recordNum))
                    {
                        continue;
                    }
                    // Unlike the other scans, this test keeps a record equal to the mark and stops
                    // only below it. For example, with mark 500 the power-on 500 is kept and 499
                    // ends the scan.
                    if (-1 == RecordCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    string sourceName = timeName.GetPropertyValue(POTConstants.SOURCENAME).ToString();

                    if (sourceName.Equals(POTConstants.KGENERAL))
                    {
                        AddItemToList(recordNum, "12", createTime, 1);
                    }
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// get Shut down time information from event log
        /// </summary>
        private void GetShutDownTimeInfo()
        {
            try
            {

                SelectQuery time = new SelectQuery(@"Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '13'");
                ManagementObjectSearcher timeCol = new ManagementObjectSearcher(time);
                // No upper bound applies in this scan, because this scan sets it. It must run
                // before the others, which skip records above _lastNodeToCollected.
                int i = 0;

                foreach (ManagementBaseObject timeName in timeCol.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;

                    CollectEventDetailFromEventLog(timeName, out createTime, out recordNum);

                    if ( 0 == i )
                    {
                        // The newest shutdown is both the upper bound for the other scans and the
                        // mark saved for the next run. It is written after the data is saved.
                        _lastNodeToCollected = recordNum;
                        i++;
                    }

                    // StringCMP is false for a record equal to or below the mark. For example,
                    // with mark 500 the shutdown 500 is not collected again and ends the scan.
                    if (!StringCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    // The bound at i == 0 comes from the first result whatever its source, while
                    // only Kernel-General events are listed.
                    string sourceName = timeName.GetPropertyValue(POTConstants.SOURCENAME).ToString();

                    if(sourceName.Equals(POTConstants.KGENERAL))
                    {
                        AddItemToList(recordNum, "13", createTime, 0);
                    }
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// get Sleep and Hibernate time information
        /// </summary>
        private void GetSuspendTimeInfo()
        {
            try
            {
                SelectQuery time = new SelectQuery(@"Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '42'");
                ManagementObjectSearcher timeCol = new ManagementObjectSearcher(time);

                foreach (ManagementBaseObject timeName in timeCol.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;

                    CollectEventDetailFromEventLog(timeName, out createTime, out recordNum);
                    if (-1 == RecordCMP(_lastNodeToCollected, recordNum))
                    {
                        continue;
                    }

                    object informationString = timeName.GetPropertyValue(POTConstants.INSERTIONSTRING);

                    string[] temp = new string[5];

                    temp = (string[])(informationString);

                    // The first insertion string gives the suspend kind. Only the sleep, hibernate
                    // and fast startup kinds pass the test below.
                    string suspendType = temp[0];

                    if (!StringCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    if (suspendType.Equals(POTConstants.DTSLEEPTIME) || suspendType.Equals(POTConstants.DTHEBERNATETIME) || suspendType.Equals(POTConstants.DTFASTSTARTUPTIME))
                    {
                        // The kind stored here is not read during pairing. The bucket a span is
                        // added to comes from the matching resume entry's kind.
                        AddItemToList(recordNum, suspendType, createTime, 2);
                    }

                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// get Resume time information from event log
        /// </summary>
        private void GetResumedTimeInfo()
        {
            try
            {

                SelectQuery time = new SelectQuery(@"Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '1'");
                ManagementObjectSearcher timeCol = new ManagementObjectSearcher(time);

                foreach (ManagementBaseObject timeName in timeCol.Get())
                {
                    object informationString = timeName.GetPropertyValue(POTConstants.INSERTIONSTRING);

                    string temStr = string.Empty;
                    string flag = string.Empty;
                    string createTime = string.Empty;
                    string recordNum = string.Empty;
                    string[] temp = new string[20];

                    CollectEventDetailFromEventLog(timeName, out createTime, out recordNum);

                    if (-1 == RecordCMP(_lastNodeToCollected, recordNum))
                    {
                        continue;
                    }
                    temStr = timeName.GetPropertyValue(POTConstants.SOURCENAME).ToString();

                    // Only Power-Troubleshooter events are read, and their eleventh and thirteenth
                    // insertion strings decide the kind.
                    if (temStr.Equals(POTConstants.MWPTROUBLESHOOTER))
                    {
                        temp = (string[])(informationString);

                        flag = temp[10];
                        string normalWake = temp[12];

                        if (!StringCMP(recordNum, _lastNodeHasCollected))
                        {
                            break;
                        }

                        // A sleep-kind flag, or a flag of 0 with a thirteenth string of 3, is
                        // listed as a sleep resume. Hibernate and fast startup flags are listed
                        // under their own kind. The two tests cannot both match, so an event is
                        // listed at most once.
                        if (flag.Equals(POTConstants.DTSLEEPTIME) || ( flag.Equals("0") && normalWake.Equals("3")))
                        {
                            AddItemToList(recordNum, POTConstants.DTSLEEPTIME, createTime, 3);
                        }

                        if (flag.Equals(POTConstants.DTHEBERNATETIME) || flag.Equals(POTConstants.DTFASTSTARTUPTIME))
                        {
                            AddItemToList(recordNum, flag, createTime, 3);
                        }
                    }
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// get In Connected standby Time
        /// </summary>
        private void GetInConnectedStandbyInfo()
        {
            try
            {

                SelectQuery time = new SelectQuery(@"Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '506'");
                ManagementObjectSearcher timeCol = new ManagementObjectSearcher(time);

                foreach (ManagementBaseObject timeName in timeCol.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;

                    CollectEventDetailFromEventLog(timeName, out createTime, out recordNum);

                    if (-1 == RecordCMP(_lastNodeToCollected, recordNum))
                    {
                        continue;
                    }

                    if (!StringCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    // Connected standby entries share the suspend list (classification 2), and the
                    // exit scan's entries share the resume list (3). CalculateSleepTimeLength
                    // pairs them like any sleep and resume and adds the span to csByTime through
                    // DTCSBY.
                    AddItemToList(recordNum, POTConstants.DTCSBY, createTime, 2);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// get out Connected standby time
        /// </summary>
        private void GetOutConnectedStandbyInfo()
        {
            try
            {

                SelectQuery time = new SelectQuery(@"Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '507'");
                ManagementObjectSearcher timeCol = new ManagementObjectSearcher(time);

                foreach (ManagementBaseObject timeName in timeCol.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;

                    CollectEventDetailFromEventLog(timeName, out createTime, out recordNum);
                    if (-1 == RecordCMP(_lastNodeToCollected, recordNum))
                    {
                        continue;
                    }

                    if (!StringCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    // Exit entries carry DTCSBY, so the pairing puts their span into connected
                    // standby time regardless of which suspend entry they match.
                    AddItemToList(recordNum, POTConstants.DTCSBY, createTime, 3);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// thread POT collection
        /// </summary>
        public void StartThreadForPOT()
        {
            try
            {
                // Runs CalculateAndSave once on a below-normal, single-threaded-apartment thread
                // and returns at once. As a background thread it does not keep the process alive,
                // so process exit can cut the work short. A failure to create or start the thread
                // is swallowed.
                _potCollection = new Thread(CalculateAndSave);
                _potCollection.IsBackground = true;
                _potCollection.Priority = ThreadPriority.BelowNormal;
                _potCollection.Name = "POTCollectionStart";
                _potCollection.SetApartmentState(ApartmentState.STA);
                _potCollection.Start();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// calculate the sleep or hibernate or connected standby time, save the calculated data to the xml
        /// </summary>
        private void CalculateAndSave()
        {
            try
            {
                bool isExist = IsLastRecordNumberExistReg();
                if (!isExist)
                {
                    GetFisrtPowerOnTimeRecordNumber();
                    return;
                }

                // Order matters here: the shutdown scan sets _lastNodeToCollected, which the scans
                // that follow use as their upper bound.
                GetShutDownTimeInfo();
                GetPowerOnTimeInfo();
                GetSuspendTimeInfo();
                GetResumedTimeInfo();

                // Connected standby events are scanned only when IsOSWin8 reports version 6.2 or
                // later.
                if (IsOSWin8())
                {
                    GetInConnectedStandbyInfo();
                    GetOutConnectedStandbyInfo();
                }

                foreach (EventLogInfo curShutDown in _shutDownTimeList)
                {
                    EventLogInfo goal = new EventLogInfo();
                    foreach (EventLogInfo curPowerOn in _powerOnTimeList)
                    {
                        // For each shutdown, the first power-on with a smaller record number is
                        // its pair. With lists filled newest first, that is the power-on closest
                        // before it.
                        if (StringCMP(curShutDown.CurRecordNumber, curPowerOn.CurRecordNumber))
                        {
                            TimeSpan length = CalculateLength(curShutDown.InfoTime, curPowerOn.InfoTime);
                            TimeSpan sleepLength = new System.TimeSpan();
                            TimeSpan standbyLength = new System.TimeSpan();
                            TimeSpan hibernateLength = new System.TimeSpan();
                            TimeSpan fastStartUpLength = new System.TimeSpan();

                            CalculateSleepTimeLength(curShutDown.CurRecordNumber, curPowerOn.CurRecordNumber, out sleepLength, out hibernateLength, out standbyLength, out fastStartUpLength);

                            // Example: power-on 08:00, shutdown 18:00, 2 h sleep and 1 h hibernate
                            // give a length of 10 h, awake 7 h and total 9 h. Total keeps sleep
                            // and standby time but excludes hibernate and fast startup.
                            TimeSpan awakeTime = length - hibernateLength - fastStartUpLength - sleepLength - standbyLength;
                            TimeSpan totalTime = length - hibernateLength - fastStartUpLength;

                            // The start-up date is the power-on time written as year/month/day
                            // hour:minute:second, with two-digit fields after the year.
                            string startUpDate = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", curPowerOn.InfoTime.Year, curPowerOn.InfoTime.Month, curPowerOn.InfoTime.Day, curPowerOn.InfoTime.Hour, curPowerOn.InfoTime.Minute, curPowerOn.InfoTime.Second);
                            string ssTime = ChangeTimeSpanToString(sleepLength);
                            string hbTime = ChangeTimeSpanToString(hibernateLength);
                            string csTime = ChangeTimeSpanToString(standbyLength);
                            string fstTime = ChangeTimeSpanToString(fastStartUpLength);
                            string awkTime = ChangeTimeSpanToString(awakeTime);
                            string ttlTime = ChangeTimeSpanToString(totalTime);

                            // One record is appended per pair. The save result is not checked, and
                            // the loop goes on either way.
                            _saveDataToXML.SaveXMLFile(startUpDate, awkTime, ssTime, csTime, fstTime, hbTime, ttlTime);

                            goal = curPowerOn;
                            break;
                        }
                    }

                    // The paired power-on is removed so an older shutdown cannot reuse it. When
                    // nothing matched, goal stays default with a null record number and nothing is
                    // removed.
                    if (!string.IsNullOrEmpty(goal.CurRecordNumber))
                    {
                        _powerOnTimeList.Remove(goal);
                    }
                }

                // If any earlier step throws, this is skipped and the old mark stays, so the next
                // run scans the same range again. When no shutdown was found, the mark also stays
                // unchanged.
                if (!string.IsNullOrEmpty(_lastNodeToCollected))
                {
                    SetRegForLastRecordNum(_lastNodeToCollected);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// calculate the sleep time, hibernate time, connectedstandby time and fast startup time every time the system restart.
        /// </summary>
        /// <param name="ShutDownNumber"></param>
        /// <param name="PowerOnNumber"></param>
        /// <param name="sleepTime"></param>
        /// <param name="hibernateTime"></param>
        /// <param name="csByTime"></param>
        /// <param name="fastStartUpTime"></param>
        private void CalculateSleepTimeLength(string ShutDownNumber, string PowerOnNumber, out TimeSpan sleepTime, out TimeSpan hibernateTime, out TimeSpan csByTime, out TimeSpan fastStartUpTime)
        {
            // For one power-on and shutdown pair, this sums the span between each resume inside
            // the pair and the suspend entry it matches. Each span goes into a bucket chosen by
            // the resume entry's kind. The out values start at zero, so a pair with no suspend
            // gives four zero spans.
            bool hasExist = false;
            sleepTime = new System.TimeSpan();
            hibernateTime = new System.TimeSpan();
            csByTime = new System.TimeSpan();
            fastStartUpTime = new System.TimeSpan();

            try
            {
                foreach (EventLogInfo curResume in _resumedTimeList)
                {
                    hasExist = false;

                    // Resumes above the shutdown are skipped, and the loop stops at the first
                    // resume below the power-on, again treating the list as newest first.
                    if (-1 == RecordCMP(ShutDownNumber, curResume.CurRecordNumber))
                    {
                        continue;
                    }

                    if ( 1 == RecordCMP(PowerOnNumber, curResume.CurRecordNumber))
                    {
                        break;
                    }

                    EventLogInfo goal = new EventLogInfo();
                    foreach (EventLogInfo curSleep in _sleepTimeList)
                    {
                        // The first suspend entry not above the resume is the candidate. It counts
                        // only if the resume lies before the shutdown and the suspend lies after
                        // the power-on.
                        if (-1 == RecordCMP(curResume.CurRecordNumber, curSleep.CurRecordNumber))
                        {
                            continue;
                        }

                        if (1 == RecordCMP(ShutDownNumber, curResume.CurRecordNumber) && -1 == RecordCMP(PowerOnNumber, curSleep.CurRecordNumber))
                        {
                            hasExist = true;
                            switch (curResume.DetailsNumber)
                            {
                                case POTConstants.DTSLEEPTIME:
                                    // Example: a suspend at 12:00 and a sleep-kind resume at 13:30
                                    // add 01:30:00 to sleepTime. A resume of any other kind adds
                                    // nothing, but its suspend entry is still removed.
                                    sleepTime = CalculateLength(curResume.InfoTime, curSleep.InfoTime) + sleepTime;
                                    break;
                                case POTConstants.DTHEBERNATETIME:
                                    hibernateTime = CalculateLength(curResume.InfoTime, curSleep.InfoTime) + hibernateTime;
                                    break;
                                case POTConstants.DTFASTSTARTUPTIME:
                                    fastStartUpTime = CalculateLength(curResume.InfoTime, curSleep.InfoTime) + fastStartUpTime;
                                    break;
                                case POTConstants.DTCSBY:
                                    csByTime = CalculateLength(curResume.InfoTime, curSleep.InfoTime) + csByTime;
                                    break;
                                default:
                                    break;
                            }

                            goal = curSleep;
                            break;
                        }
                    }

                    if (hasExist && !string.IsNullOrEmpty(goal.CurRecordNumber))
                    {
                        // Removing the used suspend entry stops it from pairing with an older
                        // resume. The removal runs after the inner loop has ended, so the list is
                        // not changed while it is being enumerated.
                        _sleepTimeList.Remove(goal);
                    }

                }
            }
            catch
            {
                // On an exception, the out values keep the sums reached so far.
                return;
            }
        }
    }
}
