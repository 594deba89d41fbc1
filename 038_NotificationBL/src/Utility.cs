using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using MiteVel.Utilities.VCUtilities;

namespace NotificationBL
{
    internal class Utility
    {
        #region "Declarations"
        private object _syncLaunchVCSystemTray = new object();
        #endregion

        #region API
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WTSGetActiveConsoleSessionId();
        #endregion

        #region "Private Methods"
        public bool LaunchTargetProcess(string name,string command, bool wait)
        {
            bool bLaunchTaregetprocess = true;
            try
            {
                using (var process = new Process())
                {
                    string applicationpath =
                        AppDomain.CurrentDomain.BaseDirectory.ToString();
                    string exepath = Path.Combine(applicationpath, name);
                    if (!VCCommonFunc.Instance.VerifyDigitalSignature(exepath))
                    {
                        return false;
                    }
                    var info = new ProcessStartInfo(exepath)
                    {
                        WorkingDirectory = applicationpath,
                        Arguments = command,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Normal
                    };
                    process.StartInfo = info;
                    process.Start();
                    if (wait)
                    {
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            bLaunchTaregetprocess = false;
                        }
                    }
                }
            }
            catch
            {
                bLaunchTaregetprocess = false;
            }
            return bLaunchTaregetprocess;
        }

        private int IsVCsystemTrayExistsInActiveSession(string targetProcess)
        {
            var nProcessExistinActiveSession = 0;
            var strProcessNameWithoutExtn = string.Empty;
            var winsessionid = WTSGetActiveConsoleSessionId();

            int found = targetProcess.IndexOf(".exe");

            if (found != -1)
                strProcessNameWithoutExtn = targetProcess.Substring(0, found);

            Process[] runingsystrayprocess = Process.GetProcessesByName(strProcessNameWithoutExtn);

            foreach (Process process in runingsystrayprocess)
            {
                try
                {
                    var  strProcName = process.ProcessName;
                     strProcName += ".exe";    
                    if ((strProcName.ToLowerInvariant().Equals(strProcessNameWithoutExtn+".exe")) && (process.SessionId == winsessionid))
                    {
                       nProcessExistinActiveSession=1;
                        break;
                    }
                }
                catch
                {
                    nProcessExistinActiveSession = 0;
                }
            }
            return nProcessExistinActiveSession;
        }

        public bool LaunchVCSystemTrayProcess()
        {

            bool bLaunchvcsystemtray = true;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this._syncLaunchVCSystemTray, ref lockTaken);
                if (IsVCsystemTrayExistsInActiveSession("vcsystemtray.exe") == 0)
                {
                    bLaunchvcsystemtray = LaunchTargetProcess("vcsystemtray.exe","",false);
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this._syncLaunchVCSystemTray);
            }
            return bLaunchvcsystemtray;
        }
        #endregion
    }
}
