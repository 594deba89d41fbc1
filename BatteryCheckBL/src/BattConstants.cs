using System.Security.Cryptography.X509Certificates;

namespace BatteryCheckBL
{
    /// <summary>
    /// Names and defaults for the charge log and for the power profile file; the log nodes are
    /// nested RootNode, RSOC, then one node per battery holding RsocInfo records.
    /// </summary>
    public class BattConstants
    {
        #region Public Member Variables
        public const string ROOTNODE = "RootNode";
        public const string RSOCNODE = "RSOC";
        public const string INTERNALBATTNODE = "RsocInternal";
        public const string EXTERNALVATTNODE = "RsocExternal";
        public const string RSOCRECORDNODE = "RsocInfo";
        /// <summary>
        /// Fixed path to the profile file read by GetBatteryUserMode; when it is absent the mode
        /// stays Performance.
        /// </summary>
        public const string VCCSettingFilePath = "C:\\ProgramData\\Sony Corporation\\PELVOVAN Control Center\\CurrentSettingProfileData.xml";
        public const string VCCSettingClassID = "F6C9FEA9-EAEB-492e-B2D0-6FB840C97866";
        public const string AttributeName = "ClassID";
        public const string SecondInnerNodeAttributeName = "SettingID"; 
        public const string SecondInnerNodeAttributeValue = "1";
        public const string FirstInnerNodeName = "SettingData";
        //Defines the collect interval nodename
        public const string COLLECTINTERVALNODENAME = "RSOCCollectTimeInterval";
        //Defines Default Collect interval(10 * 60 * 1000 milliseconds,10Mins per collect)
        public const int COLLECTINTERVAL = 10 * 60 * 1000;
        //Defines the number of milliseconds for one hour
        public const int SECONDOFONEHOUR = 60 * 60 * 1000;
        //Defines the battery information log in the data folder, and how many collections it keeps
        //(a week at the default interval)
        public const string BATTINFOLOGFILE = "BatteryInfoLog.xml";
        public const int MAXBATTINFONUM = 7 * 24 * 6;
        #endregion
    }
}
