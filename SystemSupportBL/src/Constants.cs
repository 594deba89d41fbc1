/*
 * Holds the fixed strings the system-information code relies on: the element names used to build
 * the saved XML tree, the file-name suffix for that file, the registry value name for the last
 * check time, and relative folder names under the program data folder. SYSTEM_INFO_XML begins with
 * a backslash so it can be appended straight onto a folder path.
 */
namespace SystemSupportBL
{
    class Constants
    {
        #region CONSTANT DEFINE

        /// <summary>
        /// Root tag of the saved XML document, set by InitSystemInformationFile.
        /// </summary>
        public const string SYSTEM_TNFORMATION = "Systeminformation";
        public const string HARDWARE_CONFIGURATION = "Hardwareconfiguration";
        public const string PRODUCTINFORMATION = "Productinformation";
        /// <summary>
        /// Element name of the group that holds the application version, the third child under the
        /// root.
        /// </summary>
        public const string VC_INFORMATION = "MiteVel";
        public const string CPU = "CPU";
        public const string CPU_CLOCK_FREQUENCY = "CPUclockfrequency";
        public const string SYSTEM_MEMORY = "Systemmemory";
        public const string CACHE_MEMORY = "Cachememory";
        public const string MANU_FACTURER = "Manufacturer";
        public const string MODEL_NAME = "Modelname";
        public const string VERSION_VC = "MiteVelversion";
        public const string SERVICE_TAG_NUMBER = "ServiceTagnumber";
        public const string SERIAL_NUMBER = "Serialnumber";
        public const string BIOS_VERSION = "BIOSversion";
        public const string OS_VERSION = "OSversion";
        public const string ME_VERSION = "MEversion";
        public const string SYSTEM_TYPE = "Systemtype";
        /// <summary>
        /// The leading backslash supplies the separator, e.g. "...\Localsite\SystemInfo" + this
        /// gives "...\Localsite\SystemInfo\SystemInformation.xml".
        /// </summary>
        public const string SYSTEM_INFO_XML = @"\SystemInformation.xml";
        public const string VC_INFORMATION_PATH = "Localsite\\SystemInfo";
        /// <summary>
        /// Registry value name written by SaveNextTrigerTime with a "yyyy/MM/dd HH:mm:ss"-shaped
        /// text.
        /// </summary>
        public const string REG_KEY_LASTVAUCHECK = "LastCheckSystemInfo";
        public const string VC_LOCALSITE_PATH = "Localsite";
      
        #endregion
    }
}
