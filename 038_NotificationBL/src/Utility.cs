/*
 * Helpers that start companion programs and decide when toasts may appear. Starting a program
 * checks its digital signature first. The tray launcher first looks for a running copy in the
 * console session, under a per-instance lock, and starts one only if none is found. Toasts that
 * can't be shown while Windows reports the user busy are appended to a per-user XML file under a
 * process-wide lock. Once the user accepts notifications again, they are read back, marked
 * displayed, and the file is deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;

using MiteVel.Utilities.VCUtilities;

namespace NotificationBL
{
    internal class Utility
    {
        #region "Declarations"
        /// <summary>
        /// Per instance, so only calls through the same Utility are kept from starting the tray
        /// program twice at once.
        /// </summary>
        private object _syncLaunchVCSystemTray = new object();

        /// <summary>The held toasts are one file per user, shared by every Utility of the process.</summary>
        private static readonly object _syncQuietTime = new object();

        /// <summary>SHQueryUserNotificationState: the user may be shown notifications now.</summary>
        private const int QUNS_ACCEPTS_NOTIFICATIONS = 5;
        #endregion

        #region API
        /// <summary>
        /// Returns the id of the session attached to the physical console; each candidate process's
        /// session is compared with it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int state);
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Resolves name against the application's base folder and returns false, without starting
        /// anything, when the signature check fails. Returns true once the program has started;
        /// with wait it also needs exit code 0. Any exception, such as a missing file, yields
        /// false.
        /// </summary>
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
                        // Draining the redirected output before waiting keeps a child that fills
                        // the pipe buffer from blocking both processes.
                        process.StandardOutput.ReadToEnd();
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

        /// <summary>
        /// Returns 1 when a process of that name runs in the active console session, else 0. The
        /// name is cut at its first ".exe", so "vcsystemtray.exe" searches for "vcsystemtray". Each
        /// found name is lower-cased, with ".exe" appended, before comparing.
        /// </summary>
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
                // A process that ends or can't be read during the check counts as not found, and
                // the loop goes on with the next one.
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

        /// <summary>
        /// False while the user is not to be disturbed: Windows' quiet time (the first hour after a
        /// new user's first logon), a full-screen program, a presentation, a locked or busy
        /// desktop. Where Windows can't tell (no shell), notifications pop up.
        /// </summary>
        public bool PopUpNotification()
        {
            try
            {
                int state;
                // A return of 0 is S_OK; any other result, or a failure to call into shell32,
                // falls through to true.
                if (SHQueryUserNotificationState(out state) == 0)
                {
                    return state == QUNS_ACCEPTS_NOTIFICATIONS;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>Keeps a toast that can't be shown now, after those kept before it.</summary>
        public void SaveNotificationDuringQuietTime(NotificationInformation notificationInformation)
        {
            // The lock is static, so reading, appending and rewriting the shared file can't
            // interleave between instances or threads.
            lock (_syncQuietTime)
            {
                List<NotificationInformation> held = LoadHeldNotifications();
                held.Add(notificationInformation);
                string file = HeldNotificationsFile;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // File.Create truncates, so the whole list, old items plus the new one, replaces
                // the file.
                using (var stream = File.Create(file))
                {
                    new XmlSerializer(typeof(List<NotificationInformation>)).Serialize(stream, held);
                }
            }
        }

        /// <summary>
        /// Once the user may be disturbed again, hands back the toasts kept meanwhile, in the order
        /// they came, marked displayed, and forgets them; during quiet time it hands back none.
        /// </summary>
        public void ResendNotificationAfterQuietTime(ref List<NotificationInformation> itemsNeedResend)
        {
            // During quiet time the file is left as it is, so held toasts wait for a later call.
            if (!PopUpNotification())
            {
                return;
            }
            lock (_syncQuietTime)
            {
                List<NotificationInformation> held = LoadHeldNotifications();
                // Only items not yet marked displayed are appended to the caller's list, which
                // keeps the items it already had.
                foreach (var item in held.Where(i => !i.Displayed))
                {
                    item.Displayed = true;
                    itemsNeedResend.Add(item);
                }
                // The file is removed whole, so items already marked displayed in it are dropped
                // too.
                if (File.Exists(HeldNotificationsFile))
                {
                    File.Delete(HeldNotificationsFile);
                }
            }
        }

        private static string HeldNotificationsFile
        {
            // One file per Windows user name, in a Notification folder under the program data
            // path, named after the user with an .xml extension.
            get { return Path.Combine(VCPathManager.VCProgramDataPath, "Notification", Environment.UserName + ".xml"); }
        }

        /// <summary>
        /// Any failure to open or deserialize yields an empty list, so an unreadable file is
        /// overwritten by the next save.
        /// </summary>
        private static List<NotificationInformation> LoadHeldNotifications()
        {
            try
            {
                using (var stream = File.OpenRead(HeldNotificationsFile))
                {
                    return (List<NotificationInformation>)new XmlSerializer(typeof(List<NotificationInformation>)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                // None kept yet, or a file that can't be read: start afresh.
                return new List<NotificationInformation>();
            }
        }

        /// <summary>
        /// Returns true when the tray program already runs in the active console session; otherwise
        /// returns the result of starting it without waiting.
        /// </summary>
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
