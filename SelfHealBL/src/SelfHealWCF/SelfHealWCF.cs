/*
 * Runs the privileged side of the updater, which has three parts. A WCF service answers whether
 * patches exist and launches the updater under a state lock. A host type exposes that service, and
 * a named-pipe client proxy calls it from the UI side. The proxy targets the host's endpoint
 * address, and WaitForEvent retries opening it until the service answers. LaunchSelfHeal runs a
 * program only if it is the updater in the application's own base directory.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Principal;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.Logger;

namespace SelfHealBL.SelfHealWCF
{
    /// <summary>
    /// Summary description for SelfHeal Patch Scan WCF
    /// </summary>
    public class SelfHeal : ISelfHealServiceContract
    {
        /// <summary>
        /// Determines if patches exist on server
        /// </summary>
        /// <returns></returns>
        public bool GetPatchesByPriority(int priority, string cultureFolder)
        {
            // Any failure, such as an unreachable server or a null result, leaves the answer
            // false.
            bool hasPatches = false;

            try
            {
                global::SelfHeal.SelfHealClient proxy = new global::SelfHeal.SelfHealClient();
                proxy.SetLanguage(cultureFolder);
                global::SelfHeal.Patch[] patches = proxy.GetPatchesByPriority((global::SelfHeal.Priority)priority);

                if (patches.Length > 0)
                {
                    hasPatches = true;
                }
            }
            catch
            {
            }

            return hasPatches;
        }

        public int LaunchSelfHeal(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            int exitCode = 0;
            // A request for any other file or working directory returns 0, which callers read as
            // nothing installed.
            if (!IsSelfHealUpdater(fileName, workDirecotry))
            {
                return exitCode;
            }
            // The program runs only if the SelfHeal lock is granted; otherwise 0 is returned.
            if (MiteVelToolkit.App.AppCore.AppCore.StateManager.RequestLock(this, MiteVelToolkit.StateManager.LockType.SelfHeal))
            {
                exitCode = Utilities.GetEixtCodeFromProgram(fileName, commandLine, workDirecotry, waitExist);
            }
            if (MiteVelToolkit.App.AppCore.AppCore.StateManager.IsLocked(MiteVelToolkit.StateManager.LockType.SelfHeal))
            {
                MiteVelToolkit.App.AppCore.AppCore.StateManager.ReleaseLock(MiteVelToolkit.StateManager.LockType.SelfHeal);
            }
            return exitCode;
        }

        private static bool IsSelfHealUpdater(string fileName, string workDirecotry)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(workDirecotry))
                return false;
            try
            {
                // Both sides are normalised before comparing. With base directory C:\App\, a
                // fileName of c:\app\.\SelfHealUpdate.exe and a workDirecotry of C:\App both
                // match: full paths resolve the dot, trailing separators are trimmed and the
                // comparison ignores case.
                string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string expectedFile = Path.GetFullPath(Path.Combine(baseDir, "SelfHealUpdate.exe"));
                string requestedDir = Path.GetFullPath(workDirecotry).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                return string.Equals(Path.GetFullPath(fileName), expectedFile, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(requestedDir, baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // A malformed path makes GetFullPath throw, which counts as a mismatch.
                return false;
            }
        }
    }


    /// <summary>
    /// Summary description for SelfHeal Patch Scan WCF Host
    /// </summary>
    public class SelfHealAdminHost : AbstractWcfHost<SelfHeal, ISelfHealServiceContract>
    {

    }
    /// <summary>
    /// Summary description for SelfHeal Patch Scan WCF proxy
    /// </summary>
    public class SelfHealAdminProxy : ClientBase<ISelfHealServiceContract>, ISelfHealServiceContract
    {
        /// <summary>
        /// Number of open attempts in WaitForEvent; with a 500 ms pause after each failure, this
        /// gives the service roughly 25 seconds to come up.
        /// </summary>
        const int TEST_TIMES = 50;
        /// <summary>
        /// Unlimited send and receive timeouts let LaunchSelfHeal block for as long as the updater
        /// runs.
        /// </summary>
        public SelfHealAdminProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AbstractWcfHost<SelfHeal, ISelfHealServiceContract>.EndpointAddress())
        {
        }

        public bool GetPatchesByPriority(int priority, string cultureFolder)
        {
            return Channel.GetPatchesByPriority(priority, cultureFolder);
        }

        public int LaunchSelfHeal(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            return Channel.LaunchSelfHeal(fileName, commandLine, workDirecotry, waitExist);
        }

        /// <summary>
        /// The incoming instance is discarded and replaced, and each failed Open aborts the proxy
        /// and tries a fresh one. On success the caller gets an opened proxy and true; after 50
        /// failures it gets a new unopened proxy and false.
        /// </summary>
        public static bool WaitForEvent(ref SelfHealAdminProxy instance)
        {
            bool retVal = false;
            int i = 0;
            instance = new SelfHealAdminProxy();
            while (i < TEST_TIMES)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new SelfHealAdminProxy();
                    System.Threading.Thread.Sleep(500);

                    i++;
                    continue;
                }
                break;
            }
            if (i != TEST_TIMES)
            {
                retVal = true;
            }
            return retVal;
        }
    }
}
