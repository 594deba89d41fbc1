namespace MssPlugin
{
    /// <summary>
    /// This represents the MSS (Malware Scan Service)'s router component.
    /// We use an Interface so that it is easier to maintain the code if there are seperate implementations for different versions.
    /// </summary>
    interface IMcMss
    {
        //install location of mss.
        int Configure(string installDir);

        bool IsGood();

        //this will return MSS's full build scanresults.xml path
        string GetScanXMlPath();

        //this will return MSS's app dir path
        string GetMssAppPath();

        //this will return MSS's ftstate.ini path
        string GetFtstatePath();

        //this will return MSS's registry path
        string GetRegPath();

        //this will return MSS's startup dll name
        string GetStartupDll();

        /// <summary>
        /// Writes two key/value pairs into the ftstate file; returns 5 when Configure has not
        /// succeeded and 9 when the write fails.
        /// </summary>
        int SaveUserSetting(string key1, string value1, string key2, string value2);
    }

    //[NameSpace] MssPlugin
    public static class CmdLineParams
    {
        public static class CMss
        {
            public const string Scan = "/nosplash /silentscan";
            public const string Update = "/nosplash /silentUpdate";
            public const string Loud = "";
            public const string SilentScanShowResult = "/SilentScanShowResult";
        }
        public static class CMsc
        {
            public const string UpdateSettings = "update_settings";
            public const string Activation = "my_account";
            public const string Subscription = "my_account";
            public const string Home = "home";
            public const string UpdateCheck = "update_check";
            public const string Desktop = "/desktopicon";
        }
    }

    //[NameSpace] MssPlugin
    public class ScanResultXMLTagNames
    {
        //used for reading the scanresultxml (part of the @> mssc <@ data contract)

        //Note these fields should be a direct word for word copy of the string type constants defined in CMssv3ScanResult (internal)

        public const string overallstate = "overallstate";
        public const string avdetails = "avdetails";
        public const string fwdetails = "fwdetails";
        public const string sadetails = "sadetails";
        public const string state = "state";
        public const string name = "name";
        public const string ismcafee = "ismcafee";
        public const string scanresult = "scanresult";
    }

    
    //This represents the MSS (Malware Scan Service)'s router component.
    //We use an Interface so that it is easier to maintain the code if there are seperate implementations for different versions.
    //[NameSpace] MssPlugin
    public class CMssv3 : IMcMss
    {
        protected string m_AppDirName;
        protected string m_ftstatepath;
        protected string m_scanresultxmlpath;
        protected string m_appPath;
        protected string m_startupDll;
        private bool m_IsGood = false;

        #region IMcMss Members

        /// <summary>
        /// Returns 7 for an empty appDir, 9 for an empty ALLUSERSPROFILE, 5 when the uninstall key
        /// or its ExePath value is missing, otherwise SUCCESS even on an unknown OS; check IsGood
        /// afterwards.
        /// </summary>
        public int Configure(string appDir)
        {
            m_IsGood = false; //reset to false

            if (appDir.Length == 0)
                return 7;

            //read the MSS install folder.
            m_AppDirName = appDir;

            string appData = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");

            // Throws if ALLUSERSPROFILE is unset, since GetEnvironmentVariable then returns null.
            if (appData.Length == 0)
                return 9;

            //the MssReg key under laptop hive
            Microsoft.Win32.RegistryKey regKeyMssv3 = Utility.GetRegistryKey(GetRegPath());

            if (regKeyMssv3 == null)
            {
                return 5;
            }

            object exePath = regKeyMssv3.GetValue("ExePath");

            if (exePath == null || string.IsNullOrEmpty(exePath.ToString()))
            {
                return 5;
            }

            m_appPath = exePath.ToString();

            //the dll file name used for starting scan process under run32dll
            m_startupDll = "SecurityScanner.dll";

            switch (Utility.CurrentOS)
            {

                case WinOS.Windows95:
                case WinOS.Windows98:
                case WinOS.WindowsNT:
                case WinOS.WindowsMe:
                case WinOS.Windows4:
                case WinOS.Windows2000:
                case WinOS.WindowsXP:
                case WinOS.Windows2003:
                case WinOS.Windows2008:
                    {
                        // Older systems keep shared data under an "Application Data" subfolder of
                        // the all-users profile; Vista and 7 use the profile folder directly.
                        m_ftstatepath = appData + @"\Application Data\" + appDir + @"\Ftstate.ini";
                        m_scanresultxmlpath = appData + @"\Application Data\" + appDir + @"\scanresults.xml";
                        m_IsGood = true;
                        break;
                    }
                case WinOS.WindowsVista:
                case WinOS.Windows7:
                    {
                        m_ftstatepath = appData + @"\" + appDir + @"\Ftstate.ini";
                        m_scanresultxmlpath = appData + @"\" + appDir + @"\scanresults.xml";
                        m_IsGood = true;
                        break;
                    }
                // Paths stay unset, so GetFtstatePath and GetScanXMlPath return null and
                // SaveUserSetting returns 5.
                case WinOS.UnKnown:
                    {
                        m_IsGood = false;
                        break;
                    }
            }
            return CMcPluginErrorCode.SUCCESS;
        }

        public bool IsGood()
        {
            return m_IsGood;
        }

        public string GetScanXMlPath()
        {
            return m_scanresultxmlpath;
        }

        public int SaveUserSetting(string key1, string value1, string key2, string value2)
        {
            if (!IsGood())
                return 5;

            if (Utility.SetFstateValue(GetFtstatePath(), key1, value1, key2, value2))
                return CMcPluginErrorCode.SUCCESS;
            else
                return 9;
        }

        public string GetFtstatePath()
        {
            return m_ftstatepath;
        }

        public string GetMssAppPath()
        {
            return m_appPath;
        }

        public string GetStartupDll()
        {
            return m_startupDll;
        }

        public string GetRegPath()
        {
            // On 64-bit Windows the uninstall entry is read from the 32-bit registry view under
            // Wow6432Node.
            if (System.Environment.Is64BitOperatingSystem)
            {
                return @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_AppDirName;
            }
            else
            {
                return @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + m_AppDirName;
            }
        }
        #endregion
    }

    //[NameSpace] MssPlugin
    public class CMssV3ProdState
    {
        /// <summary>
        /// These values are read from the state elements of the scan result file and must match the
        /// numbers written there.
        /// </summary>
        public const int PRODUCTSTATE_UNKNOWN = 0;
        public const int PRODUCTSTATE_NOT_INSTALLED = 1;
        public const int PRODUCTSTATE_INSTALLED = 2;
        public const int PRODUCTSTATE_ENABLED = 3;
        public const int PRODUCTSTATE_DISABLED = 4;
        public const int PRODUCTSTATE_MULTIPLE = 5;
        public const int PRODUCTSTATE_OUTOFDATE = 6;
        public const int PRODUCTSTATE_EXPIRED = 7;
        public const int PRODUCTSTATE_OUTOFGRACE = 8;
        public const int PRODUCTSTATE_DEACTIVATED = 9;
        public const int PRODUCTSTATE_DONOTCARE = 10;
    };
}
