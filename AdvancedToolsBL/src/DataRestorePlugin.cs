/*
 * Checks for an external data-restore executable at the path from ExternalAPPpathManager and, if
 * it exists, runs it hidden on a new background thread. LaunchDataRestore returns as soon as that
 * thread starts, so its result means only that the file existed and the thread began. The shared
 * external status flag is set while the tool runs and cleared afterwards. When the worker
 * finishes, CloseEvent is raised on the UI dispatcher.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;

namespace AdvancedToolsBL
{
    /// <summary>
    /// Exported as a shared part, so every importer gets the same instance and the same CloseEvent
    /// subscribers.
    /// </summary>
    [Export(typeof(IDataRestore))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DataRestorePlugin : IDataRestore
    {
        public event DataRestoreCloseEventHandler CloseEvent;

        public bool IsDataRestoreAvail()
        {
            bool isAvail = false;
            if (File.Exists(ExternalAPPpathManager.Instance.PelvovanDataRestoreToolPath))
            {
                isAvail = true;
            }
            return isAvail;
        }

        public bool LaunchDataRestore()
        {
            bool isLaunched = false;
            string restoreToolPath = ExternalAPPpathManager.Instance.PelvovanDataRestoreToolPath;
            string toolPath = string.Empty;
            try
            {
                if (File.Exists(restoreToolPath))
                {
                    // Strips the file name. For C:\Tools\Restore.exe the last backslash is at
                    // index 8, so toolPath becomes C:\Tools. A path with no backslash makes
                    // Remove(-1) throw, and the outer catch returns false.
                    int lastSlash = restoreToolPath.LastIndexOf('\\');
                    toolPath = restoreToolPath.Remove(lastSlash);

                    Thread thread = new Thread(() =>
                        {
                            try
                            {
                                Process process = new Process();
                                ProcessStartInfo startInfo = new ProcessStartInfo(ExternalAPPpathManager.Instance.PelvovanDataRestoreToolPath);
                                startInfo.WorkingDirectory = toolPath;
                                startInfo.UseShellExecute = false;
                                startInfo.RedirectStandardOutput = true;
                                startInfo.CreateNoWindow = true;
                                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                process.StartInfo = startInfo;
                                process.Start();
                                // Reading the redirected output asynchronously keeps the pipe
                                // drained while WaitForExit blocks.
                                process.BeginOutputReadLine();
                                MiteVelToolkit.ExternalStatus.ExternalStatus.SetExternalFlag(true);
                                process.WaitForExit();
                                MiteVelToolkit.ExternalStatus.ExternalStatus.SetExternalFlag(false);
                            }
                            catch (Exception)
                            {
                            }

                            // Failures above are swallowed, so this runs whether or not the tool
                            // ran. Invoke blocks the worker until the UI thread has run the
                            // handlers.
                            if (CloseEvent != null)
                            {
                                Action closeAction = () => CloseEvent();
                                AppCore.UIDispatcher.Invoke(closeAction, DispatcherPriority.DataBind);
                            }
                        });
                    thread.Start();
                    isLaunched = true;
                }
            }
            catch
            {
                isLaunched = false;
            }
            return isLaunched;
        }
    }
}
