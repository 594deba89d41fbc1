namespace CollectPOTDataBL
{
    /// <summary>
    /// Contain all constants needed in this assembly.
    /// </summary>
    public class POTConstants
    {
        /// <summary>
        /// Root node storing device runtime.
        /// </summary>
        public const string TIMENODE = "TimeNode";

        /// <summary>
        /// Detail node storing time information.
        /// </summary>
        public const string TIMEINFO = "TimeInfo";

        /// <summary>
        /// Detail node storing time information.
        /// </summary>
        public const string TIMELENGTH = "TimeLength";

        /// <summary>
        /// Data of Eventlog.
        /// </summary>
        public const string TIMEWRITTEN = "TimeWritten";

        /// <summary>
        /// Data of Eventlog. 
        /// </summary>
        public const string RECORDNUMBER = "RecordNumber";

        /// <summary>
        /// Data of last RecordNumber. 
        /// </summary>
        public const string LASTRECORDNUMBER = "LastRecordNumber";

        /// <summary>
        /// Data of Eventlog.
        /// </summary>
        public const string INSERTIONSTRING = "InsertionStrings";

        /// <summary>
        /// Data of Eventlog.
        /// </summary>
        public const string SOURCENAME = "SourceName";

        /// <summary>
        /// Data of Eventlog.
        /// </summary>
        public const string MWPTROUBLESHOOTER = "Microsoft-Windows-Power-Troubleshooter";

        /// <summary>
        /// Data of Eventlog.
        /// </summary>
        public const string KGENERAL = "Microsoft-Windows-Kernel-General";

        /// <summary>
        /// Data of Eventlog.
        /// </summary>
        public const string MESSAGE = "Message";

        /// <summary>
        /// start-up date of the machine 
        /// </summary>
        public const string STARTUP_DATE = "StartUpDate";

        /// <summary>
        /// awake time of the machine 
        /// </summary>
        public const string AWAKE_TIME = "AwakeTime";

        /// <summary>
        /// power on time
        /// </summary>
        public const string POWERONTIME = "PowerOnTime";

        /// <summary>
        /// power off time
        /// </summary>
        public const string POWEROFFTIME = "PowerOffTime";

        /// <summary>
        /// sleep time of the machine 
        /// </summary>
        public const string SLEEP_TIME = "SleepTime";

        /// <summary>
        ///  connected standby of the machine 
        /// </summary>
        public const string CONNECTEDSTANDBY = "ConnectedStandBy";

        /// <summary>
        /// FastStartUp time
        /// </summary>
        public const string FASTSTARTUPTIME = "FastStartUpTime";

        /// <summary>
        /// Hibernate time of the machine 
        /// </summary>
        public const string HIBERNATETIME = "HibernateTime";

        /// <summary>
        /// total time of the machine 
        /// </summary>
        public const string TOTALLENGTH = "TotalLength";

        /// <summary>
        /// file name
        /// </summary>
        public const string FILE_NAME = "TimeRemain.xml";

        /// <summary>
        /// title of the metrics
        /// </summary>
        public const string COLLECT_DATA = "CollectData";

        /// <summary>
        /// sleep time no.
        /// </summary>
        public const string DTSLEEPTIME = "4";

        /// <summary>
        /// hibernate time no.
        /// </summary>
        public const string DTHEBERNATETIME = "5";

        /// <summary>
        /// FastStartUp time no.
        /// </summary>
        public const string DTFASTSTARTUPTIME = "6";

        /// <summary>
        /// connected standby
        /// </summary>
        public const string DTCSBY = "7";
    }
}
