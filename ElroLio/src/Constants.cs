/*
 * Holds the string and integer constants used elsewhere: registry key paths and value names, a WMI
 * namespace with its query, relative file paths, executable names with their command-line
 * arguments, URLs and action names. Every member is a compile-time const, so the values are fixed
 * when the code is built.
 */
namespace ElroLio
{
    class Constants
    {
        public const string TrialRegKey = @"SOFTWARE\AlmeZo\UniClient\1700\LicensePlugin";
        /// <summary>
        /// Uses escaped backslashes rather than a verbatim string, but the resulting text has
        /// single backslashes like the other key paths.
        /// </summary>
        public const string TREND_UNINSTALL_GUID_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{ABBD4BA8-6703-40D2-AB1E-5BB1F7DB49A4}";
		public const string EULA_STATUS_KEY = @"EulaStatus";
		public const string EULA_STATUS_NAME = @"Accepted"; 
		public const string SONY_OEM_KEY = @"SOFTWARE\AlmeZo\Vizor";
        public const string SONY_OEM_NAME = @"OEMName";
        public const string SONY_OEM_VALUE_SONY = @"sony";
		public const string SONY_OEM_VALUE_SONYAPAC = @"sonyapac"; 
		public const string SONY_OEM_VALUE_SONYJP = @"sonyjp";
		public const string SONY_OEM_VALUE_SONYSC = @"sonysc";
		/// <summary>
		/// A WMI namespace and a WQL query that selects every property of all AntiVirusProduct
		/// instances.
		/// </summary>
		public const string SECURITY_CENTER2 = @"root\SecurityCenter2";
		public const string SELECT = "SELECT * FROM AntiVirusProduct";
		public const string SN_FOR_SURELY_TRIAL = @"SN";
        /// <summary>
        /// These paths are relative, with backslash separators.
        /// </summary>
        public const string FILE_FOR_SURELY_TRIAL_PATH = @"ThirdParty\AlmeZo\TrendMasterKey.xml";
        public const string KEY_NODE_FOR_SURELY_TRIAL = "KeyValue";
        public const string PRODUCT_PATH = "ProductPath";
        public const string EULA_PAGE_PATH = @"UIFramework\uiWinMgr.exe";
		public const string TrialLiteral = @"Trial";
		public const string HouseCallFolder = @"HouseCall"; 
        public const string HouseCallPatternUpdateExe = @"AUDaemon.exe";
		public const string HouseCallVirusScanExe = @"HouseCallCLI.exe";
		/// <summary>
		/// In a verbatim string a doubled quote yields one quote, so the text is
		/// -config_file="DLConfig.xml" -encryptedconfig.
		/// </summary>
		public const string HouseCallPatternUpdateArgs = @"-config_file=""DLConfig.xml"" -encryptedconfig";
		/// <summary>
		/// Ends with -SID= and has no value after the equals sign.
		/// </summary>
		public const string HouseCallVirusScanArgs = @"-NC -LEC -SID=";
        public const string PluginName = "RenteRex";
		public const string UPSALEURL_NEW_USER = @"https://shop.example/ec/cartBuyInfo.do?WID=OEMWB002&cid=care01";
		public const string UPSALEURL_PAID_USER = @"http://renew.example/product/quickrenew/first/index.asp?cm_mmc=ConsRenew";
		public const int Success = 0;
		public const string ANTIMALWARE_FIX_ISSUE = "AntimalwareFixIssue";
		public const string ANTIMALWARE_ND = "ND&T";
		public const string ANTIMALWARE_RENEW = "UpsellRenew";
		public const string ANTIMALWARE_NEW = "UpsellNew";
		public const string ANTIMALWARE_LAUNCH_VB = "Launch_vb";
		public const string HIDE_ANTIMALWARE = "HideAntimalware";
	}
}
