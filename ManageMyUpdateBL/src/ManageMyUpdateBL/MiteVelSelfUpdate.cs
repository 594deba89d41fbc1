/*
 * Wraps native update-service functions that are loaded at run time from DLLs whose file paths
 * come from HKLM registry values. The constructor runs VUInitialize, which loads the first DLL and
 * binds four of its exports to delegates. It then loads a second DLL for one more export and reads
 * an application id, setting the availability flag only once that id is found. The public check,
 * download, install and cancel methods each test the flag and their delegate, pass the stored id
 * to native code, and turn its HRESULT-style codes into UpdateResultCode values, defaulting to
 * UPDATE_ERROR_UNEXPECTED. FreeVULibrary, or the finalizer if FreeVULibrary is never called,
 * releases the module handles.
 */
#region "using..."

using System;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows;
using MiteVelToolkit;

#endregion

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Each instance owns two native module handles obtained in its constructor, so callers should
    /// use FreeVULibrary when finished to release them at a known point rather than whenever the
    /// finalizer runs.
    /// </summary>
    class MiteVelSelfUpdate
    {
        #region "const..."

        /// <summary>
        /// Registry key under HKLM that VUInitialize reads for both the SSUDLLPath and VCDLLPath
        /// values.
        /// </summary>
        const string VU5_REG_PATH = "SOFTWARE\\Sony Corporation\\PELVOVAN Update";
        /// <summary>
        /// Registry key under HKLM that supplies the UpdateAppId value used as the application name
        /// in every native call.
        /// </summary>
        const string VC_REG_PATH = "SOFTWARE\\Sony Corporation\\PELVOVAN Care";

        const string VU5_START_PATH = "\\Sony\\PELVOVAN Update 5\\PELVOVANUpdt.exe";
       /// <summary>
        /// return if there is sef update packages available
        /// </summary>
        const uint STATUS_NOTIFICATION = 2;
        /// <summary>
        /// return if there is any patch packages available
        /// </summary>
        const uint STATUS_PATCH = 1;
        /// <summary>
        /// return if there is no packages available
        /// </summary>
        const uint STATUS_NOUPDATES = 0;

        /// <summary>
        /// success
        /// </summary>
        const uint S_OK = 0;
        /// <summary>
        /// failed to call this function
        /// </summary>
        const uint E_FAIL = 0x80004005;
        /// <summary>
        /// other operation is in process
        /// </summary>
        const uint S_VU_VAIOUPDATEBUSY = 0x4020E;

        /// <summary>
        /// Timeout accessing server
        /// </summary>
        const uint E_VU_ACCESSINTERNETTIMEOUT = 0x80040203;
        /// <summary>
        /// Infomation data file can not find
        /// </summary>
        const uint E_VU_INFOFILENOTFOUND = 0x80040207;
        /// <summary>
        /// Infomation file xml error
        /// </summary>
        const uint E_VU_INFOFILEXMLERROR = 0x8004020A;
        /// <summary>
        /// patch file xml error
        /// </summary>
        const uint E_VU_PATCHXMLERROR = 0x8004020C;
        /// <summary>
        /// pelvovan update is updating itself
        /// </summary>
        const uint E_VU_SELFPATCHUPDATING = 0x80040202;
        /// <summary>
        /// download cancel
        /// </summary>
        const uint E_VU_CANCELDOWNLOAD = 0x8004020D;
        /// <summary>
        /// No internet connection
        /// </summary>
        const uint E_VU_INTERNETNOTAVAILABLE = 0x80040200;
        /// <summary>
        /// Application path invalid
        /// </summary>
        const uint E_VU_APPLICATIONPATHINVALID = 0x80040208;

        #endregion

        #region "delegate..."
        /// <summary>
        /// The delegates mirror the native export signatures; strings are marshalled as UTF-16
        /// pointers, and with no UnmanagedFunctionPointer attribute the platform default calling
        /// convention applies.
        /// </summary>
        private delegate int CancelSSUAPI([MarshalAs(UnmanagedType.LPWStr)] string strAppName);
        private delegate int DownloadSoftware([MarshalAs(UnmanagedType.LPWStr)] string strAppName);
        /// <summary>
        /// The caller passes a null buffer and only reads iStatus as a bit set, so the buffer size
        /// and the two flag outputs are received but never used.
        /// </summary>
        private delegate uint GetUpdateAvailableStatus([MarshalAs(UnmanagedType.LPWStr)] string strAppName,
                                                        bool bIsMandatory, out int iStatus,
                                                        [MarshalAs(UnmanagedType.LPWStr)] StringBuilder strBuffer,
                                                        out int iSize, out bool bIsNotifyDUN, out bool bNeedRebootOrShutDown);
        private delegate uint InstallSoftware([MarshalAs(UnmanagedType.LPWStr)] string strAppName,
                                                        [MarshalAs(UnmanagedType.LPWStr)] string strStartPath,
                                                        [MarshalAs(UnmanagedType.LPWStr)] string strStartOption);
        private delegate int IsMachineInfoUptodate(out bool bUptodate);
        #endregion

        #region "dll function..."

        /// <summary>
        /// Returns IntPtr.Zero when the export does not exist; the name is marshalled as ANSI,
        /// matching the native function, which only takes ANSI names.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr hSSUModule, string strProcName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hSSUModule);

        /// <summary>
        /// With the default ANSI character set this binds to LoadLibraryA, so the DLL path read
        /// from the registry is passed as ANSI text.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string strFileName);

        #endregion

        #region "member variables..."

        /// <summary>
        /// Set only by VUInitialize and reset at its start and by FreeVULibrary.
        /// </summary>
        bool _isVU5Available;

        /// <summary>
        /// Stays empty until VUInitialize finds a non-empty UpdateAppId, which is also the moment
        /// the availability flag becomes true.
        /// </summary>
        string _appName = string.Empty;
        /// <summary>
        /// IntPtr.Zero means not loaded; the finalizer and FreeVULibrary test this before freeing
        /// and reset it afterwards, so a handle is never freed twice.
        /// </summary>
        IntPtr _uptodateModule = IntPtr.Zero;
        IntPtr _SSUModule = IntPtr.Zero;

        /// <summary>
        /// These delegates point into the loaded modules and are valid only while those modules
        /// stay loaded; FreeVULibrary nulls them before freeing the handles.
        /// </summary>
        GetUpdateAvailableStatus fnGetUpdateAvailableStatus;
        DownloadSoftware fnDownloadSoftWare;
        InstallSoftware fnInstallSoftware;
        CancelSSUAPI fnCancelSSUAPI;
        IsMachineInfoUptodate fnIsMachineInfoUptodate;
        MiteVelToolkit.Logger.ILogger _logger;

        #endregion

        /// <summary>
        /// Resolves the logger from the application service locator on first use and caches it, so
        /// it is looked up only when something actually needs to be logged.
        /// </summary>
        private MiteVelToolkit.Logger.ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.Logger.ILogger>();
                }
                return _logger;
            }
        }

        public bool IfVU5Available
        {
            get { return _isVU5Available; }
        }

        /// <summary>
        /// Loading happens here and never throws; callers learn the outcome through IfVU5Available.
        /// </summary>
        public MiteVelSelfUpdate()
        {
            VUInitialize();
        }

        /// <summary>
        /// Runs only if the handles were not already released by FreeVULibrary, which leaves them
        /// as IntPtr.Zero.
        /// </summary>
        ~MiteVelSelfUpdate()
        {
            if (_SSUModule != IntPtr.Zero)
            {
                FreeLibrary(_SSUModule);
                _SSUModule = IntPtr.Zero;
            }
            if (_uptodateModule != IntPtr.Zero)
            {
                FreeLibrary(_uptodateModule);
                _uptodateModule = IntPtr.Zero;
            }
        }

        /// <summary>
        /// free dll module
        /// </summary>
        public void FreeVULibrary()
        {
            // Clearing the flag and delegates first makes every later public call return its
            // default result instead of calling into a module that is about to be unloaded.
            _isVU5Available = false;
            fnGetUpdateAvailableStatus = null;
            fnDownloadSoftWare = null;
            fnInstallSoftware = null;
            fnCancelSSUAPI = null;
            fnIsMachineInfoUptodate = null;
            if (_SSUModule != IntPtr.Zero)
            {
                FreeLibrary(_SSUModule);
                _SSUModule = IntPtr.Zero;
            }
            if (_uptodateModule != IntPtr.Zero)
            {
                FreeLibrary(_uptodateModule);
                _uptodateModule = IntPtr.Zero;
            }
        }

        /// <summary>
        /// check the update available status of pelvovan update
        /// </summary>
        /// <returns></returns>
        public bool GetAvailableSelfUpdate()
        {
            bool isSelfUpdateAvailable = false;

            // When there is no internet the native check is skipped and the method returns false
            // without touching the service.
            if (UpdateCheckAPI.CUpdateEnvironmentCheck.IsInternetAvailable())
            {
                bool bIsSelfUpdateAvailable = true;
                // The out value overwrites the initial true; the result is true only when the
                // status code is UPDATE_SUCCESS and the patch bit was set.
                int iSoftwareUpdateAvailableStatus = GetSoftwareUpdateAvailableStatus(out bIsSelfUpdateAvailable);
                if (iSoftwareUpdateAvailableStatus == UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_SUCCESS)
                {
                    if (bIsSelfUpdateAvailable)
                    {
                        isSelfUpdateAvailable = true;
                    }
                }
            }

            return isSelfUpdateAvailable;
        }

        /// <summary>
        /// get check result of software updates by pelvovan update
        /// </summary>
        /// <param name="bStatus">true if pelvovan update available</param>
        /// <returns>result code of update check</returns>
        public int GetSoftwareUpdateAvailableStatus(out bool bStatus)
        {
            // Stays UPDATE_ERROR_UNEXPECTED when the service is unavailable, the delegate is
            // missing, or the native call throws.
            int updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_ERROR_UNEXPECTED;
            bStatus = false;
            if (IfVU5Available)
            {
                try
                {
                    bool isMandatory = true;
                    int uiStatus = 0;
                    int size = 0;
                    bool IsNotifyDUN = false;
                    bool NeedRebootOrShutDown = false;

                    if (fnGetUpdateAvailableStatus != null)
                    {
                        // The mandatory flag is always true and no buffer is supplied, because
                        // only the status bits are needed here.
                        uint nRet = fnGetUpdateAvailableStatus(_appName, isMandatory, out uiStatus, null,
                                                                  out size, out IsNotifyDUN, out NeedRebootOrShutDown);
                        if (nRet == S_OK)
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_SUCCESS;

                            // Only the patch bit matters: a status of 3 gives 3 & 1 = 1 and sets
                            // true, while a status of 2 (notification only) gives 0 and sets
                            // false.
                            if ((1 == (uiStatus & STATUS_PATCH)))
                            {
                                bStatus = true;
                            }
                            else
                            {
                                bStatus = false;
                            }
                        }
                        else if (nRet == E_VU_INTERNETNOTAVAILABLE)
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_ERROR_NOINTERNET;
                        }
                        else if (nRet == E_VU_ACCESSINTERNETTIMEOUT)
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_ERROR_TIMEOUT;
                        }
                        else if (nRet == S_VU_VAIOUPDATEBUSY || nRet == E_VU_SELFPATCHUPDATING)
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_ERROR_VUBUSY;
                        }
                        else
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_ERROR_UNEXPECTED;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, so callers see only the result
                    // code and must not expect an exception from native failures.
                    Logger.Log(ex.Message, MiteVelToolkit.Logger.Category.Fatal, MiteVelToolkit.Logger.Priority.High);
                }

            }
            return updateCheckResult;
        }

        /// <summary>
        /// download current all software update
        /// </summary>
        /// <returns></returns>
        public int DownloadSoftwares()
        {
            int updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_ERROR_UNEXPECTED;

            if (IfVU5Available)
            {
                try
                {
                    if (fnDownloadSoftWare != null)
                    {
                        // The int result is reinterpreted as uint so failure codes, which are
                        // negative as int (such as 0x8004020D), can be compared with the uint
                        // constants.
                        uint nRet = (uint)fnDownloadSoftWare(_appName);
                        // Any code other than success or a cancelled download leaves the result as
                        // UPDATE_ERROR_UNEXPECTED.
                        if (nRet == S_OK)
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_SUCCESS;
                        }
                        else if (nRet == E_VU_CANCELDOWNLOAD)
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.DOWNLOAD_CANCELED;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message, MiteVelToolkit.Logger.Category.Fatal, MiteVelToolkit.Logger.Priority.High);
                }
            }

            return updateCheckResult;
        }

        /// <summary>
        /// install dowloaded software
        /// </summary>
        /// <returns></returns>
        public int InstallSoftwares(string path,string argument)
        {
            int updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_ERROR_UNEXPECTED;

            if (IfVU5Available)
            {
                try
                {
                    if (fnInstallSoftware != null)
                    {
                        // Only S_OK is told apart here; every native failure code becomes
                        // UPDATE_ERROR_UNEXPECTED.
                        uint nRet = fnInstallSoftware(_appName, path, argument);
                        if (nRet == S_OK)
                        {
                            updateCheckResult = UpdateCheckAPI.CUpdateEnvironmentCheck.UpdateResultCode.UPDATE_SUCCESS;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message, MiteVelToolkit.Logger.Category.Fatal, MiteVelToolkit.Logger.Priority.High);
                }
            }

            return updateCheckResult;

        }

        /// <summary>
        /// The native return value is ignored, so a failed cancel is not reported to the caller,
        /// and nothing happens when the service is unavailable.
        /// </summary>
        public void CancelVUAction()
        {
            try
            {
                if (_isVU5Available && fnCancelSSUAPI != null)
                {
                    fnCancelSSUAPI(_appName);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, MiteVelToolkit.Logger.Category.Fatal, MiteVelToolkit.Logger.Priority.High);
            }
        }

        #region "private..."

        private void VUInitialize()
        {
            // Reset first so a failure at any later step, whether an early return or an exception,
            // leaves the instance marked unavailable.
            _isVU5Available = false;

            try
            {
                string strSSUAPIFilepath = GetPathRegistData(VU5_REG_PATH, "SSUDLLPath");
                // An empty result, meaning the key or value is missing or the read failed, skips
                // all loading and leaves the service unavailable.
                if (!string.IsNullOrEmpty(strSSUAPIFilepath))
                {
                    _SSUModule = LoadLibrary(strSSUAPIFilepath);
                    if (_SSUModule != IntPtr.Zero)
                    {
                        IntPtr ptr = GetProcAddress(_SSUModule, "GetUpdateAvailableStatus");
                        // GetDelegateForFunctionPointer throws on a zero pointer, so a missing
                        // export ends up in the catch block below with the flag still false.
                        fnGetUpdateAvailableStatus = Marshal.GetDelegateForFunctionPointer(ptr, typeof(GetUpdateAvailableStatus)) as GetUpdateAvailableStatus;
                        if (fnGetUpdateAvailableStatus == null)
                        {
                            return;
                        }
                        ptr = GetProcAddress(_SSUModule, "DownloadSoftware");
                        fnDownloadSoftWare = Marshal.GetDelegateForFunctionPointer(ptr, typeof(DownloadSoftware)) as DownloadSoftware;
                        if (fnDownloadSoftWare == null)
                        {
                            return;
                        }
                        ptr = GetProcAddress(_SSUModule, "InstallSoftware");
                        fnInstallSoftware = Marshal.GetDelegateForFunctionPointer(ptr, typeof(InstallSoftware)) as InstallSoftware;
                        if (fnInstallSoftware == null)
                        {
                            return;
                        }
                        ptr = GetProcAddress(_SSUModule, "CancelSSUAPI");
                        fnCancelSSUAPI = Marshal.GetDelegateForFunctionPointer(ptr, typeof(CancelSSUAPI)) as CancelSSUAPI;
                        if (fnCancelSSUAPI == null)
                        {
                            return;
                        }
                    }
                    // VCDLLPath is read from the same update key and is reached even when the
                    // first module failed to load, in which case those four delegates stay null.
                    string strVCAPIFilepath = GetPathRegistData(VU5_REG_PATH, "VCDLLPath");
                    if (!string.IsNullOrEmpty(strVCAPIFilepath))
                    {
                        _uptodateModule = LoadLibrary(strVCAPIFilepath);
                        // If this module does not load, the code still goes on to read the
                        // application id; only a missing IsMachineInfoUptodate export in a loaded
                        // module stops it.
                        if (_uptodateModule != IntPtr.Zero)
                        {
                            IntPtr ptr = GetProcAddress(_uptodateModule, "IsMachineInfoUptodate");
                            fnIsMachineInfoUptodate = Marshal.GetDelegateForFunctionPointer(ptr, typeof(IsMachineInfoUptodate)) as IsMachineInfoUptodate;
                            if (fnIsMachineInfoUptodate == null)
                            {
                                return;
                            }
                        }
                        // UpdateAppId is read from the PELVOVAN Care key, not the PELVOVAN Update key. It
                        // is the name passed to every service call.
                        string strVCAppname = GetPathRegistData(VC_REG_PATH, "UpdateAppId");
                        // This is the only place the flag becomes true; without an application id
                        // the native functions cannot be called, because each one takes it.
                        if (!string.IsNullOrEmpty(strVCAppname))
                        {
                            _appName = strVCAppname;
                            _isVU5Available = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, MiteVelToolkit.Logger.Category.Fatal, MiteVelToolkit.Logger.Priority.High);
            }
        }

        /// <summary>
        /// Reads a value from HKLM with read-only access and returns its text, or an empty string
        /// when the key or value is missing or the read throws.
        /// </summary>
        private string GetPathRegistData(string strRegPath, string strSubKey)
        {
            string strValue = string.Empty;

            try
            {
                RegistryKey vuRegkey = Registry.LocalMachine.OpenSubKey(strRegPath, false);
                if (vuRegkey != null)
                {
                    Object Objvalue = vuRegkey.GetValue(strSubKey);
                    if (Objvalue != null)
                    {
                        // Non-string values are converted with ToString, so a DWORD value comes
                        // back as its decimal text rather than as an empty string.
                        strValue = Objvalue.ToString();
                    }
                    vuRegkey.Close();
                }
            }
            catch (Exception ex)
            {
                // Registry errors such as access denied are logged, and the empty default result
                // tells VUInitialize to skip that step.
                Logger.Log(ex.Message, MiteVelToolkit.Logger.Category.Fatal, MiteVelToolkit.Logger.Priority.High);
            }
            return strValue;
        }
        #endregion
    }
}
