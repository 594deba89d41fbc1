/*
 * Restarts Windows after the utility wrapper's SetBIOSSetupFlag succeeds, and decides whether that
 * option is shown. RebootToBios calls DoExitWin only when the flag call returns true. DoExitWin
 * enables the shutdown privilege on the process token through Win32 calls and then calls
 * ExitWindowsEx. IsRebootToBiosVisable shows the option only when the advanced-diagnostics setting
 * is on and the wrapper reports support.
 */
using System;
using System.ComponentModel.Composition;

using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security;
using System.Windows.Forms;

using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using AdvancedToolsAPI;
using MiteVelToolkit.Logger;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.XRSUtilitiesWrapper;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;

namespace AdvancedToolsBL
{
    [Export(typeof(IRebootToBios))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RebootToBiosPlugin : IRebootToBios
    {
        #region DllImports
        //DLL imports for Reboot to BIOS
        [System.Flags]
        public enum ExitWindows : uint
        {
            LogOff = 0x00,
            ShutDown = 0x01,
            Reboot = 0x02,
            Force = 0x04,
            PowerOff = 0x08,
            ForceIfHung = 0x10,
        }

        /// <summary>
        /// Mirrors the Win32 TOKEN_PRIVILEGES layout with one LUID_AND_ATTRIBUTES entry: 4 + 8 + 4
        /// bytes with no padding because of Pack = 1, and Count must be 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("user32.dll")]
        static extern bool ExitWindowsEx(ExitWindows uFlags, uint dwReason);
        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern IntPtr GetCurrentProcess();
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string host,
        string name, ref long pluid);
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok,
        bool disall, ref TokPriv1Luid newst, int len, IntPtr prev,
        IntPtr relen);
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h,
        int acc, ref IntPtr phtok);

        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        #endregion

        static bool DoExitWin(ExitWindows DoFlag)
        {
            bool ok = false;
            try
            {
                TokPriv1Luid tkp;                  // Token information
                //---  Get this process's access token  ---
                IntPtr hproc = GetCurrentProcess();  // Obtain current process's handle.
                IntPtr htok = IntPtr.Zero;
                // Adjust and query rights are both needed for AdjustTokenPrivileges to change the
                // token.
                ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
                tkp.Count = 1;
                tkp.Luid = 0;
                tkp.Attr = SE_PRIVILEGE_ENABLED;
                // Fills tkp.Luid with the local identifier of the shutdown privilege, which
                // AdjustTokenPrivileges needs instead of the name.
                ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tkp.Luid);
                // The previous state is not requested, so the buffer length is 0 and both output
                // pointers are null; the privilege must be enabled before ExitWindowsEx or the
                // restart is refused.
                ok = AdjustTokenPrivileges(htok, false, ref tkp, 0, IntPtr.Zero, IntPtr.Zero);
                // Each call reassigns ok, so the method returns the ExitWindowsEx result alone.
                ok = ExitWindowsEx((ExitWindows)DoFlag, 0x00020000);
            }
            catch
            {
                
            }
            return ok;
        }
       
        #region IRebootToBios Members

        /// <summary>
        /// Reboot to bios
        /// </summary>
        public void RebootToBios()
        {
            SnyUtilsWrapper snyUtilsInstance = SnyUtilsWrapper.Instance;
            try
            {
                // The restart happens only when the flag was set; a false result or an exception
                // leaves the machine running, and exceptions are swallowed.
                if (snyUtilsInstance.SetBIOSSetupFlag())
                {
                    DoExitWin(ExitWindows.Reboot);
                }
            }
            catch
            {
                
            }
        }

        public bool IsRebootToBiosVisable()
        {
            bool isVisable = false;
            bool isEnableAdvanceDiag = false;

            // Built with new rather than through MEF, so its localization import falls back to the
            // service locator, and in audit mode it reads its own fields, which start false.
            HDDConfigSettingMgr hddCfgMgr = new HDDConfigSettingMgr();
            isEnableAdvanceDiag = hddCfgMgr.GetConfigSetting().ShowAdvancedDiagnostics;

            SnyUtilsWrapper snyUtil = SnyUtilsWrapper.Instance;
            
            // Because of short-circuit evaluation, the wrapper is asked about support only when
            // the setting is on.
            if (isEnableAdvanceDiag && snyUtil.IsSupportRebootToBIOS())
            {
                isVisable = true;
            }

            return isVisable;
        }

        #endregion
    }
}
