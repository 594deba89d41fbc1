using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.IO;
using System.Globalization;
using Microsoft.Win32;

using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.App;



namespace BatteryCheckBL
{
    /// <summary>
    /// RSOC data collector for High
    /// </summary>
    [Export(typeof(IBatteryInfo))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RsocDataCollect : IBatteryInfo
    {
        /// <summary>
        /// May remain null after composition; every use that can fetch it falls back to
        /// AppCore.ApplicationService first.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        IHighPrivilegeCommonFunc _highPrivilegeComm;

        /// <summary>
        /// One wrapper shared by all log readers and the writer; each call reloads or moves its
        /// cursor, so calls must not interleave.
        /// </summary>
        private XMLWrapper _xmlwrap = new XMLWrapper();
        //Define the max RSOC collect per week
        private int iMaxRSOCVluNum = (7 * 24 * 4);

        //Define the times of  RSOC data collect in one hour and the time interval between two collect in minutes
        private int collectIntervalMins = 15;
        /// <summary>
        /// These three defaults match the 15 minute layout; the constructor replaces them from the
        /// configured interval.
        /// </summary>
        private int collectNumInOneHour = 4;
        //Define RSOC No
        private const Int32 RSOCNum = 1008;
        //Define culture info for parsing DateTime
        private CultureInfo _culture = new CultureInfo("en-US");

        //Save RSOC value and time info
        private List<RSOCInfo> rsocInfoList = new List<RSOCInfo>();
        //Save converted RSOC Data
        private List<double> rsocList = new List<double>();

        public RsocDataCollect()
        {
            // A result of 0 (no config file, or no node name) keeps the 15 minute defaults above.
            int intervalTime = GetIntervalTime(BattConstants.COLLECTINTERVALNODENAME, BattConstants.COLLECTINTERVAL);
            if (intervalTime != 0)
            {
                // Integer division: a 10 minute interval (600000 ms) gives 6 per hour, a cap of
                // 6*24*7 = 1008 records and 10 minutes. An interval over one hour makes the per
                // hour count 0, which disables the hourly sampling in ConvertPoint.
                this.collectNumInOneHour = BattConstants.SECONDOFONEHOUR / intervalTime;
                this.iMaxRSOCVluNum = this.collectNumInOneHour * 24 * 7;
                this.collectIntervalMins = intervalTime / 60 /1000;
            }
        }


        #region IBatteryInfo Members
        /// <summary>
        /// Reads the power profile; any parse or read failure is swallowed and Performance is
        /// returned.
        /// </summary>
        public BatteryUserType GetBatteryUserMode()
        {
            // Get battery user type
            BatteryUserType battUsrType = BatteryUserType.Performance;
            try
            {
                String userMode = string.Empty;
                int nMode = 0;

                if (File.Exists(BattConstants.VCCSettingFilePath))
                {
                    XMLWrapper xmlwrap = new XMLWrapper(); 
                    xmlwrap.LoadXmlFile(BattConstants.VCCSettingFilePath);

                    for (Int32 i = 0; i < xmlwrap.NumChildren; i++)
                    {
                        XMLWrapper xmlwrapPwrMgr = xmlwrap.GetChild(i);
                        // Finds the settings class by ClassID, then its child with SettingID "1",
                        // and takes that child's SettingData text.
                        if (xmlwrapPwrMgr.GetAttrValue(BattConstants.AttributeName).Equals(BattConstants.VCCSettingClassID))
                        {
                            for (Int32 j = 0; j < xmlwrapPwrMgr.NumChildren; j++)
                            {
                                XMLWrapper innerXMlWrapPwrMgr = xmlwrapPwrMgr.GetChild(j);
                                if (innerXMlWrapPwrMgr.GetAttrValue(BattConstants.SecondInnerNodeAttributeName).Equals(BattConstants.SecondInnerNodeAttributeValue))
                                {
                                    userMode = innerXMlWrapPwrMgr.GetChildContent(BattConstants.FirstInnerNodeName);
                                    break;
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(userMode))
                    {
                        nMode = int.Parse(userMode);
                    }
                    
                    // Only modes 16 and 32 count as energy saving; a missing or empty value gives
                    // 0 and so Performance.
                    if (nMode == 32 || nMode == 16)
                    {
                        battUsrType = BatteryUserType.EnergySave;
                    }
                    else
                    {
                        battUsrType = BatteryUserType.Performance;
                    }
                }
            }
            catch
            {
            }

            return battUsrType;
        }

        /// <summary>
        /// Rebuilds both lists on every call, so results depend only on the current log; an unknown
        /// type yields an empty list.
        /// </summary>
        public List<double> GetRSOCDataInfo(BatteryType battType)
        {
            //Clear the List
            rsocInfoList.Clear();
            rsocList.Clear();
          
            if (battType == BatteryType.Internal)
            {
                GetRSOCInfo(BattConstants.INTERNALBATTNODE);
                ConvertPoint(battType);
            }
            else if (battType == BatteryType.External)
            {
                GetRSOCInfo(BattConstants.EXTERNALVATTNODE);
                ConvertPoint(battType);
            }

            return rsocList;
        }

        /// <summary>
        /// Get first node date from RSOC log file
        /// </summary>
        /// <returns>string node date</returns>
        public string GetFirstNodeDate(BatteryType battType)
        {
            DateTime dt = DateTime.Now;
            // Falls back to today as yyyy/MM/dd when the log, its node or a record is missing.
            string firstNodeDate=string.Format(_culture, "{0:D4}/{1:D2}/{2:D2}", dt.Year, dt.Month, dt.Day);
            String nodeName = String.Empty;
            string RSOCLogFilePath = VCPathManager.RSOCLogFile;

            if (battType == BatteryType.Internal)
            {
                nodeName = BattConstants.INTERNALBATTNODE;
            }
            else
            {
                nodeName = BattConstants.EXTERNALVATTNODE;
            }

            if (File.Exists(RSOCLogFilePath))
            {
                _xmlwrap.Clear();
                _xmlwrap.LoadXmlFile(RSOCLogFilePath);

                if (_xmlwrap.FindChild2(BattConstants.RSOCNODE) && _xmlwrap.FindChild2(nodeName))
                {
                    // Records are inserted at the front when saved, so child 0 is the newest
                    // sample.
                    _xmlwrap.GetChild2(0);
                    firstNodeDate = _xmlwrap.GetAttrValue("Date");
                }
            }

            return firstNodeDate;
        }

        /// <summary>
        /// Get the 1w node date
        /// </summary>
        /// <param name="battType">
        /// Defines the node which will search ,
        /// {INTERNALBATTNODE,EXTERNALVATTNODE}
        /// </param>
        /// <returns>string 1w node date</returns>
        public string GetLastNodeDate(BatteryType battType)
        {
            // Walks from the newest record and keeps the last date still within seven days of it,
            // i.e. the oldest date in the one week window; defaults to today.
            string lastDate = string.Empty;
            string nodeName = string.Empty;
            string RSOCLogFilePath = VCPathManager.RSOCLogFile;
            DateTime dt = DateTime.Now;
            lastDate = string.Format(_culture, "{0:D4}/{1:D2}/{2:D2}", dt.Year, dt.Month, dt.Day);
            if (battType == BatteryType.Internal)
            {
                nodeName = BattConstants.INTERNALBATTNODE;
            }
            else
            {
                nodeName = BattConstants.EXTERNALVATTNODE;
            }

            if (File.Exists(RSOCLogFilePath))
            {
                _xmlwrap.Clear();
                _xmlwrap.LoadXmlFile(RSOCLogFilePath);
                if (_xmlwrap.FindChild2(BattConstants.RSOCNODE) && _xmlwrap.FindChild2(nodeName))
                {
                    int count = _xmlwrap.NumChildren;
                    RSOCInfo info = null;
                    string firstNodeDate = string.Empty;
                    string firstNodeTime = string.Empty;

                    for (int i = 0; i < count; i++)
                    {
                        info = new RSOCInfo();
                        _xmlwrap.GetChild2(i);
                        info.Date = _xmlwrap.GetAttrValue("Date");
                        info.Time = _xmlwrap.GetAttrValue("Time");

                        if (i==0)
                        {
                            firstNodeDate = info.Date;
                            firstNodeTime = info.Time;

                        }
                        if (IsInOneWeekNode(firstNodeDate, firstNodeTime, info.Date,info.Time))
                        {
                            lastDate = info.Date;
                        }
                        
                        // Moves back up to the battery node so the next GetChild2 indexes
                        // siblings.
                        _xmlwrap = _xmlwrap.GetParent();

                    }

                }
            }
            return lastDate;
        }

        /// <summary>
        /// Get RSOC value and date from RSOC log file
        /// </summary>
        /// <returns>A List of date and rsoc value</returns>
        private bool GetRSOCInfo(string parentNode)
        {
            bool res = false;
            try
            {
                string firstNodeDate = string.Empty;
                string firstNodeTime = string.Empty;
                string RSOCLogFilePath = VCPathManager.RSOCLogFile;
                RSOCInfo firstNodeinfo = null;
                RSOCInfo info = new RSOCInfo();

                if (File.Exists(RSOCLogFilePath))
                {
                    _xmlwrap.Clear();
                    _xmlwrap.LoadXmlFile(RSOCLogFilePath);
                }

                // If the file is missing, whatever the shared wrapper last held is searched here.
                if (_xmlwrap.FindChild2("RSOC") && _xmlwrap.FindChild2(parentNode))
                {
                    //Save the first node data
                    if (0 < _xmlwrap.NumChildren)
                    {
                        _xmlwrap.GetChild2(0);
                        firstNodeDate = _xmlwrap.GetAttrValue("Date");
                        firstNodeTime = _xmlwrap.GetAttrValue("Time");
                        info.Date = _xmlwrap.GetAttrValue("Date");
                        info.Time = _xmlwrap.GetAttrValue("Time");
                        //Get RsocInfo
                        string RSOC = _xmlwrap.GetAttrValue("Charge");
                        double RSOCNum = 0;
                        if (!string.IsNullOrEmpty(RSOC))
                        {
                            // Parsed with en-US, matching the culture used when the value was
                            // written.
                            RSOCNum = double.Parse(RSOC, _culture);
                        }
                        info.RSOC = RSOCNum;
                        //The first node
                        RSOCInfo firstinfo = new RSOCInfo();
                        firstinfo.Date = _xmlwrap.GetAttrValue("Date");
                        firstinfo.Time = _xmlwrap.GetAttrValue("Time");

                        //Get RsocInfo
                        firstinfo.RSOC = RSOCNum;

                        // Charge values above 100 are dropped; the first record is still used as
                        // the week anchor and as the spacing reference.
                        if (100 >= firstinfo.RSOC)
                        {
                            rsocInfoList.Add(firstinfo);
                        }
                        
                        _xmlwrap = _xmlwrap.GetParent();
                    }
 
                    for (int i = 1; i < _xmlwrap.NumChildren; i++)
                    {
                        firstNodeinfo = new RSOCInfo();
                        _xmlwrap.GetChild2(i);
                        firstNodeinfo.Date = _xmlwrap.GetAttrValue("Date");
                        firstNodeinfo.Time = _xmlwrap.GetAttrValue("Time");

                        //Get RsocInfo
                        string RSOC = _xmlwrap.GetAttrValue("Charge");
                        if (!string.IsNullOrEmpty(RSOC))
                        {
                            firstNodeinfo.RSOC = double.Parse(RSOC, _culture);
                        }

                        // Stops at the first record dated seven or more calendar days before the
                        // newest one.
                        if (!IsInOneWeekNode(firstNodeDate, firstNodeTime, firstNodeinfo.Date, firstNodeinfo.Time))
                        {
                            break;
                        }

                        // A record is kept only if it is more than interval minus one minutes
                        // older than the last kept one; with 15 minutes, a sample 14 minutes older
                        // is skipped.
                        if (!IsInvalid(info.Date, info.Time, firstNodeinfo.Date, firstNodeinfo.Time))
                        {
                            if (100 >= firstNodeinfo.RSOC)
                            {
                                rsocInfoList.Add(firstNodeinfo);
                                // Only kept records move the spacing reference, so a run of close
                                // samples is measured against the last accepted one.
                                info.Date = firstNodeinfo.Date;
                                info.Time = firstNodeinfo.Time;
                                info.RSOC = firstNodeinfo.RSOC; 
                            }

                        }

                        _xmlwrap = _xmlwrap.GetParent();
                        res = true;
                    }
                }
            }
            catch
            {
            }

            return res;
        }
        /// <summary>
        /// Judge if a node is in current week node
        /// </summary>
        /// <param name="firstDate">
        ///  Date of the first node
        /// </param>
        /// <param name="firstTime">
        ///  Time of the first node
        /// </param>
        /// <param name="currentDate">
        /// Date of the current node
        /// </param>
        /// <param name="currentTime">
        /// Time of the current node
        /// </param>
        /// <returns>
        ///  False if it's not in current week node True if is
        /// </returns>
        private bool IsInOneWeekNode(string firstDate, string firstTime, string currentDate, string currentTime)
        {
            bool res = false;
            try
            {
                DateTime d1 = DateTime.ParseExact(firstDate, "yyyy/MM/dd", _culture);
                DateTime d2 = DateTime.ParseExact(currentDate, "yyyy/MM/dd", _culture);
                // Compares calendar dates only; the time arguments are ignored. Dated 2024/01/08
                // against 2024/01/01 gives 7 days, which is outside.
                TimeSpan span = d1 - d2;
                int days = span.Days;
                if (7 > days)
                {
                    res = true;
                }
            }
            catch
            {
            }
            // Unparseable dates give false, which ends the week scan in GetRSOCInfo.
            return res;
        }

        /// <summary>
        /// Judge if a node is in current day node
        /// </summary>
        /// <param name="firstDate">
        ///  Date of the first node
        /// </param>
        /// <param name="firstTime">
        ///  Time of the first node
        /// </param>
        /// <param name="currentDate">
        /// Date of the current node
        /// </param>
        /// <param name="currentTime">
        /// Time of the current node
        /// </param>
        /// <returns>
        /// False if it's not in current day node True if is
        /// </returns>
        private bool IsInOneDayNode(string firstDate, string firstTime, string currentDate, string currentTime)
        {
            bool res = false;
            try
            {
                DateTime d1 = DateTime.ParseExact(firstDate, "yyyy/MM/dd", _culture);
                DateTime d2 = DateTime.ParseExact(currentDate, "yyyy/MM/dd", _culture);
                TimeSpan span = d1 - d2;
                int days = span.Days;
                if (1 > days)
                {
                    res = true;
                }
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// Convert read RSOC Data from old one to new
        /// </summary>
        /// <returns>
        /// A list includes RSOC Data
        /// </returns>
        private bool ConvertPoint(BatteryType battType)
        {
            bool res = false;
           
            //Only Convert when rsocList has items
            if (0 < rsocInfoList.Count)
            {
                //lastDate/lastTime mean the first node date in old list
                string lastDate = rsocInfoList[rsocInfoList.Count - 1].Date;
                string lastTime = rsocInfoList[rsocInfoList.Count - 1].Time;
                
                //Add the first node into new rsoc list
                rsocList.Add(rsocInfoList[0].RSOC); 
                
                int convertCount = 0;
                int i, j;
                //Convert others
                for (i = 1; i < rsocInfoList.Count; i++)
                {
                    convertCount = IsInShutdownPoint(rsocInfoList[i - 1].Date, rsocInfoList[i - 1].Time, 
                        rsocInfoList[i].Date, rsocInfoList[i].Time);

                    // A count of 0 (samples closer than the interval, or a parse failure) adds
                    // nothing, so that sample is dropped.
                    if (1 == convertCount)
                    {
                        rsocList.Add(rsocInfoList[i].RSOC);

                    }
                    else
                    {
                        // A gap of n intervals gives n-1 placeholders of -1 and then the sample;
                        // for example 45 minutes at 15 per slot gives -1, -1, value.
                        for (j = 0; j < convertCount; j++)
                        {
                            if (j == convertCount-1)
                            {
                                rsocList.Add(rsocInfoList[i].RSOC);
                            }
                            else
                            {
                                rsocList.Add(-1);
                            }

                        }
                    }
                }
                
                
                //Get lastNode.Date-CurrDate------lastNode.Time=00:00:00 Interval count
                int lastCount = 0;
                // Pads from the oldest sample back to its midnight; for 11:00 at 15 minutes that
                // is 660/15+1 = 45 slots, so after reversal the timeline starts at 00:00.
                lastCount = GetIntervalCountOfLastDay(lastDate, lastTime, lastDate, "00:00:00");

                //Add some -1 at last for 24 hour
                for (int k = 0; k < lastCount; k++)
                {
                    rsocList.Add(-1);
                }

                //Revere the list
                rsocList.Reverse();

                //Convert again
                List<double> lastRsocList = new List<double>();
                for (int  t = 0; t < rsocList.Count;t++ )
                {
                    // Keeps every collectNumInOneHour-th slot, starting at index 0, so one point
                    // per hour; with collectNumInOneHour 0 the list stays empty and is returned
                    // empty.
                    if (collectNumInOneHour >= 1 && ((t % collectNumInOneHour) == 0))
                    {
                        lastRsocList.Add(rsocList[t]);
                    }
                }
                //Guarantee the chart  display correct last hour info
                int totalCount = lastRsocList.Count;
                //Get Last Item
                if (lastRsocList.Count > 0 && lastRsocList.Last() == -1)
                {
                    Dictionary<BatteryType, double> dic = new Dictionary<BatteryType, double>();
                    if (null == _highPrivilegeComm)
                    {
                        _highPrivilegeComm = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                    }
                    // Uses the live charge for this battery type; for other keys it falls back to
                    // the last real point still in the list.
                    dic = _highPrivilegeComm.GetEstimatedChargeRemaining();

                    if (dic.Count > 0)
                    {
                        foreach (KeyValuePair<BatteryType, double> kvp in dic)
                        {
                            if (kvp.Key == battType)
                            {
                                lastRsocList.RemoveAt(totalCount - 1);
                                lastRsocList.Add(kvp.Value);
                            }
                            else
                            {
                                var ints = lastRsocList.Where(e => e != -1).ToList<double>();
                                if (ints.Count > 0)
                                {
                                    lastRsocList.RemoveAt(totalCount - 1);
                                    lastRsocList.Add(ints.Last());
                                }
                            }
                        }
                    }
                    else
                    {
                        var ints = lastRsocList.Where(e => e != -1).ToList<double>();
                        if (ints.Count > 0)
                        {
                            lastRsocList.RemoveAt(totalCount - 1);
                            lastRsocList.Add(ints.Last());
                        }
                    }
                }

                //Save rsoc list
                rsocList.Clear();
                // Replaces the field with the hourly list, which is what GetRSOCDataInfo returns.
                rsocList = lastRsocList;
                res = true;
                return res;
            }
            return res;
        }

        /// <summary>
        /// Get  '11:00:00 - 00:00:00' (11:00:00 -1 day 00:00:00) Interval count
        /// </summary>
        /// <param name="lastNodeDate">
        /// The Node Date Value
        /// </param>
        /// <param name="lastNodeTime">
        /// The Node Time Value
        /// </param>
        /// <returns>
        /// Specified Value Interval Count
        /// </returns>
        private int GetIntervalCountOfLastDay(string lastNodeDate, string lastNodeTime, string cmpDate, string cmpTime)
        {
            int iCount = 0;
            try
            {
                string lastNodeTimeStamp = string.Format("{0} {1}", lastNodeDate, lastNodeTime);
                string cmpTimeStamp = string.Format("{0} {1}", cmpDate, cmpTime);
                DateTime d1 = DateTime.Parse(lastNodeTimeStamp, _culture);
                DateTime d2 = DateTime.Parse(cmpTimeStamp, _culture);

                // Minutes from cmp to the node time; exactly midnight gives 0 padding slots,
                // otherwise the count rounds down then adds one.
                double valueInMin = (d1 - d2).TotalMinutes;
                if(0 ==valueInMin)
                {
                    iCount = 0;
                }
                else
                {
                    iCount = (int)(valueInMin / collectIntervalMins) + 1;
                }
            }
            catch
            {
            }
            return iCount;
        }

        /// <summary>
        /// Judge if the firstData/firstTime and secondDate/secondTime
        /// is minus 10 Minutes Data
        /// </summary>
        /// <param name="firDate">
        /// The first data 'Date' Info
        /// </param>
        /// <param name="firTime">
        ///  The first data 'Time' Info
        /// </param>
        /// <param name="secDate">
        /// The second data 'Date' Info
        /// </param>
        /// <param name="secTime">
        /// The second data 'Time' Info
        /// </param>
        /// <returns>
        /// True if minus 10 minute value, False if Not
        /// </returns>
        private bool IsInvalid(string firDate, string firTime, string secDate, string secTime)
        {
            bool res = false;
            try
            {
                string firstTimestamp = string.Format("{0} {1}", firDate, firTime);
                string secondTimestamp = string.Format("{0} {1}", secDate, secTime);
                DateTime d1 = DateTime.Parse(firstTimestamp, _culture);
                DateTime d2 = DateTime.Parse(secondTimestamp, _culture);

                double valueInMin = (d1 - d2).TotalMinutes;
                // True means the second sample is too close (at most interval minus one minutes
                // after the first) and is treated as a duplicate.
                if ((this.collectIntervalMins - 1) >= valueInMin)
                {
                    res = true;
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Judge if the first node is shutdown situation
        /// </summary>
        /// <param name="firDate">
        ///     the firDate 'year-month-day' value
        /// </param>
        /// <param name="firTime">
        ///  the firTime 'hour-minute-second' value
        /// </param>
        /// <param name="secDate">
        /// the secDate 'year-month-day' value
        /// </param>
        /// <param name="secTime">
        /// the secTime 'hour-minute-second' value
        /// </param>
        /// <returns>
        /// 0 if it's not shutdown situation
        /// else returns the count
        /// </returns>
        private int IsInShutdownPoint(string firDate, string firTime, string secDate, string secTime)
        {
            int res=0;
            try
            {
                string firstTimestamp = string.Format("{0} {1}", firDate, firTime);
                string secondTimestamp = string.Format("{0} {1}", secDate, secTime);
                DateTime d1 = DateTime.Parse(firstTimestamp, _culture);
                DateTime d2 = DateTime.Parse(secondTimestamp, _culture);

                // Get time between dates
                double valueInMin = (d1 - d2).TotalMinutes;
                // Above 2*interval-2 minutes the gap counts as several slots, rounded up; 31
                // minutes at 15 gives 3. Between interval-1 and that limit counts as one slot;
                // closer gives 0.
                if (2*this.collectIntervalMins-2 < valueInMin)
                {
                    if (valueInMin%this.collectIntervalMins == 0)
                    {
                        res = (int)(valueInMin / this.collectIntervalMins);
                    }
                    else
                    {
                        res = (int)(valueInMin / this.collectIntervalMins) + 1;
                    }
                }
                else if (this.collectIntervalMins - 1 < valueInMin)
                {
                    res  = 1;
                }

            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Calculate the ratio of RsocValue larger than 80
        /// </summary>
        /// <returns>
        /// int (Ratio)
        /// </returns>
        public int GetHighRSOCRatio(BatteryType battType)
        {
            int ratio = 0;
            //Define variable for read XMLLog
            int totalDataCount = 0;
            int count = 0;
            int total = 0;

            //Get Data
            GetRSOCDataInfo(battType);

            //Get newRsocList which rsoc value larger than 80
            List<double> newRsocList = rsocList.Where(e => e > 80).ToList<double>();

            count =newRsocList.Count;
            newRsocList.Clear();

            newRsocList = rsocList.Where(e => e != -1).ToList<double>();
            total = newRsocList.Count;
            
            if (0 != total)
            {
                //calculate the ratio
                ratio = 100 * count / total;
            }

            return ratio;
        }

        /// <summary>
        /// Get Status Value based on critreia  RSOC value of battery
        /// </summary>
        /// <returns>
        /// Int(Status)
        /// </returns>
        private int GetHighRSOCStatus(BatteryType battType)
        {
            // 1 when the feature queried by IsEnableBCF is on, 2 when every valid point is exactly
            // 100, 3 when more than half exceed 80, else 0.
            int status = 0;
            //Get Data
            GetRSOCDataInfo(battType);

            int count = 0;
            int rsoc100cnt = 0;

            //Get newRsocList without invalid items
            List<double> newRsocList = rsocList.Where(e => e != -1).ToList<double>();
            int total = newRsocList.Count;
            // Unlike other callers, this uses _highPrivilegeComm without fetching it first.
            if (_highPrivilegeComm.IsEnableBCF())
            {
                status = 1;
            }
            else if (0 < total)
            {
                List<double> largeList = newRsocList.Where(e => e > 80).ToList<double>();
                count = largeList.Count;
                largeList.Clear();

                largeList = newRsocList.Where(e => e == 100).ToList<double>();
                rsoc100cnt = largeList.Count;

                if (rsoc100cnt == total)
                {
                    status = 2;
                }
                else if (count > total / 2)
                {
                    status = 3;
                }
            }

            return status;
        }

       
        /// <summary>
        /// Save RSOC value and battery info into XML
        /// </summary>
        /// <returns>
        /// True if success, False if failed
        /// </returns>
        public bool SaveRSOC()
        {
            bool res = false;
            //RSOC Value
            Dictionary<BatteryType, double> hbattRSOCList = new Dictionary<BatteryType, double>();
            if (null == _highPrivilegeComm)
            {
                _highPrivilegeComm = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            }

            try
            {
                if (_highPrivilegeComm.IsSupportBCF())
                {
                    //Get RSOC
                    hbattRSOCList = _highPrivilegeComm.GetEstimatedChargeRemaining();
                    int driverNum = 0;
                    _highPrivilegeComm.GetBatteryDriverNum(ref driverNum);
                    res = SaveRSOC(hbattRSOCList, driverNum, _highPrivilegeComm.IsBatteryExist());
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Saves a sample of the given charges (taken where the battery care function is supported)
        /// under each battery's node, as of now.
        /// </summary>
        internal bool SaveRSOC(Dictionary<BatteryType, double> hbattRSOCList, int driverNum, bool isBatteryExist)
        {
            bool res = false;
            try
            {
                //Get CurrentTime
                DateTime dt = DateTime.Now;
                string date = string.Format(_culture, "{0:D4}/{1:D2}/{2:D2}", dt.Year, dt.Month, dt.Day);
                string time = string.Format(_culture, "{0:D2}:{1:D2}:{2:D2}", dt.Hour, dt.Minute, dt.Second);
                if (isBatteryExist && hbattRSOCList.Count > 0)
                {
                    // With one driver every returned value goes under the internal node,
                    // whatever its key.
                    if (1 == driverNum)
                    {
                        foreach (KeyValuePair<BatteryType, double> kvp in hbattRSOCList)
                        {
                            SaveXMLFile(BattConstants.INTERNALBATTNODE, date, time, kvp.Value.ToString(_culture));
                            res = true;
                        }
                    }
                    if (2 == driverNum)
                    {
                        foreach (KeyValuePair<BatteryType, double> kvp in hbattRSOCList)
                        {
                            if (kvp.Key == BatteryType.Internal)
                            {
                                SaveXMLFile(BattConstants.INTERNALBATTNODE, date, time, kvp.Value.ToString(_culture));
                            }
                            if (kvp.Key == BatteryType.External)
                            {
                                SaveXMLFile(BattConstants.EXTERNALVATTNODE, date, time, kvp.Value.ToString(_culture));
                            }
                        }
                        // With two drivers success is reported even if no key matched either
                        // battery type.
                        res = true;
                    }
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Save a Node into XML File
        /// </summary>
        /// <param name="nodeName">
        /// The battery node the record is stored under
        /// </param>
        /// <param name="collectDate">
        /// The date of the node
        /// </param>
        /// <param name="collectTime">
        /// The time of the node
        /// </param>
        /// <param name="rsoc">
        /// The rsoc content of the node
        /// </param>
        /// <returns>
        /// True if success, False if failed
        /// </returns>
        private bool SaveXMLFile(string nodeName, string collectDate, string collectTime,string rsoc)
        {
            bool res = false;
            string RSOCLogFilePath = VCPathManager.RSOCLogFile;

            // The wrapper is reloaded from disk, so its cursor begins at the root before
            // descending.
            if (File.Exists(RSOCLogFilePath))
            {
                //1. File exists
                _xmlwrap.LoadXmlFile(RSOCLogFilePath);
                if (!_xmlwrap.FindChild2(BattConstants.RSOCNODE))
                {
                    _xmlwrap.NewChild(BattConstants.RSOCNODE, "");
                    _xmlwrap.FindChild2(BattConstants.RSOCNODE);

                    //Get Version
                    string strVersion = VCCommonFunc.Instance.GetVersion();

                    _xmlwrap.AddAttribute("appName", "PELVOVAN Care");
                    _xmlwrap.AddAttribute("version", strVersion);
                }
                if (!_xmlwrap.FindChild2(nodeName))
                {
                    _xmlwrap.NewChild(nodeName, "");
                    _xmlwrap.FindChild2(nodeName);
                }

                //Judge if saved lien number reached the max line number
                //if true, delete last child
                if (iMaxRSOCVluNum < _xmlwrap.NumChildren)
                {
                    _xmlwrap.DeleteCurrentNodeLastChild();
                }
            }
            else if (CreateFile())
            {
                //2. File not exists
                _xmlwrap.NewChild(nodeName, "");
                _xmlwrap.FindChild2(nodeName);

            }


            // New records go first so the list stays newest first, which all readers rely on.
            _xmlwrap.NewChildToFirst("RsocInfo", "");
            _xmlwrap.FindChild2("RsocInfo");
            _xmlwrap.AddAttribute("Date", collectDate);
            _xmlwrap.AddAttribute("Time", collectTime);
            _xmlwrap.AddAttribute("Charge", rsoc);

            if (_xmlwrap.SaveXml(RSOCLogFilePath))
            {
                res = true;
            }
            return res;
        }
        /// <summary>
        /// Create  xmlTemplete
        /// </summary>
        /// <returns>
        /// True or false
        /// </returns>
        private bool CreateFile()
        {
            bool res = false;
            try
            {
                //2.1 clear
                //Get Version
                string strVersion = VCCommonFunc.Instance.GetVersion();
                _xmlwrap.Clear();
                _xmlwrap.Tag = BattConstants.ROOTNODE;
                _xmlwrap.Encoding = "utf-8";
                _xmlwrap.Standalone = true;
                _xmlwrap.AddAttribute("version", "1.0");
                _xmlwrap.NewChild(BattConstants.RSOCNODE, "");
                _xmlwrap.FirstChild2();
                _xmlwrap.AddAttribute("appName", "PELVOVAN Care");
                _xmlwrap.AddAttribute("version", strVersion);
                res = true;
            }
            catch
            {
            }

            return res;
        }
        /// <summary>
        /// Update MBReport
        /// </summary>
        /// <returns>
        /// True or false
        /// </returns>
        private bool UpdateOCCReport()
        {
            bool res = false;

            return res;
        }


        /// <summary>
        /// Read Configure File And Get Specified Content
        /// </summary>
        /// <param name="nodeName">
        /// The Specified nodeName For XML Node
        /// </param>
        /// <param name="defaultValue">
        /// The Default Value if failed to get the specified value
        /// </param>
        /// <returns>
        /// The Specified Value or Default value
        /// </returns>
        private int GetIntervalTime(string nodeName,int defaultValue)
        {
            int result=0;
            try
            {
                
                //Get the Path of Configuration.xml        
                string configFile =(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Configuration.xml");
                if(!string.IsNullOrEmpty(configFile)&&File.Exists(configFile)&&!string.IsNullOrEmpty(nodeName))
                {
                    result = ParseXML(configFile,nodeName,defaultValue);
                }
            }
            catch 
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Parse Configuration.xml
        /// </summary>
        /// <param name="fileName">
        /// The Path of the Configuration.xml File
        /// </param>
        /// <param name="nodeName">
        ///  The Specified XML Node Name
        /// </param>
        /// <param name="defaultValue">
        /// The Default Value if failed to get the specified value
        /// </param>
        /// <returns>
        /// The Specified Value or Default value
        /// </returns>
        private int ParseXML(string fileName,string nodeName,int defaultValue)
        {
            int result=0;
            try
            {
                XmlDocument doc = new XmlDocument();
                // Stops the document from resolving external resources while loading.
                doc.XmlResolver = null;
                if (!string.IsNullOrEmpty(fileName)&&File.Exists(fileName))
                {
                    try
                    {
                        XmlNode node = null;
                        XmlNode rootNode = null;
                    
                        doc.Load(fileName);
                        rootNode = doc.DocumentElement;
                        node = rootNode.FirstChild;
                        bool bExistNode = false;
                        // Steps through siblings looking for the name; if none matches, node ends
                        // on the last child and bExistNode stays false.
                        for (int i = 0; i < rootNode.ChildNodes.Count; i++)
                        {
                            if (null != node)
                            {
                                if (node.Name.Equals(nodeName))
                                {
                                    bExistNode = true;
                                    break;
                                }
                                else
                                {
                                    if (null != node.NextSibling)
                                    {
                                        node = node.NextSibling;
                                    }
                                }
                            }
                           
                        }
                        if (bExistNode && null != node && null != node.Attributes)
                        {
                            XmlAttribute xmlAttr = node.Attributes["value"];
                            if (null != xmlAttr)
                            {
                                string sNodeValue = xmlAttr.Value;
                                // A non-numeric value throws and gives the default; an existing
                                // node without a "value" attribute returns 0.
                                result = Convert.ToInt32(sNodeValue);
                            }
                        }
                        else
                        {
                            result = defaultValue;
                        }
                    }
                    catch (Exception)
                    {
                        result = defaultValue;
                        
                    }
               
                }
           
            }
            catch
            {
                result = defaultValue;
            }
            return result;
        }
        #endregion
    }
}
