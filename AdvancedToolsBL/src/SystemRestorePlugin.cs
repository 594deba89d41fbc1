/*
 * Launches Windows System Restore through the elevated tools service on a background thread and
 * logs a click metric at once. The worker takes the critical state lock and waits for the WCF
 * proxy. It then decrypts the launch batch file and asks the service to run it with the restore
 * executable's path and folder. Finally it deletes the decrypted copy and frees the lock.
 */
using System.ComponentModel.Composition;
using System.Threading;
using AdvancedToolsAPI;
using AdvancedToolsBL.Wcf;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using MiteVel.Utilities.VCUtilities;
using System.IO;
using MiteVelToolkit.App;
using MiteVelToolkit.Metrics;
using MiteVelToolkit;

namespace AdvancedToolsBL
{
    [Export(typeof(ISystemRestore))]
    public class SystemRestorePlugin : ISystemRestore
    {
        #region ISystemRestore Members

        public void LaunchSystemRestore()
        {
           Thread thread = new Thread(() =>
               {
                   string restorePath = ExternalAPPpathManager.Instance.WindowsRestorePath;
                   string restrotWorkingDir = Directory.GetParent(restorePath).ToString();
                   // If the critical lock is refused, nothing is launched and no lock is released.
                   if (AppCore.StateManager.RequestLock(this, MiteVelToolkit.StateManager.LockType.Critical))
                   {
                       var toolsProxy = new ToolsProxy();

                       if (ToolsProxy.WaitForWcf(ref toolsProxy))
                       {
                           FileSecurityManager fileSecurityManager = new FileSecurityManager();
                           string restoreBat = fileSecurityManager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);

                           // The proxy is closed and the decrypted copy deleted only when
                           // decryption returned a path.
                           if (!string.IsNullOrEmpty(restoreBat))
                           {
                               toolsProxy.LaunchProgramByVCAdmin(restoreBat, restorePath, restrotWorkingDir, true);

                               toolsProxy.Close();
                               fileSecurityManager.DeleteDecryptFile(restoreBat);
                           }


                       }
                       AppCore.StateManager.ReleaseLock(MiteVelToolkit.StateManager.LockType.Critical);
                   }
               });

           thread.Start();

            // Logged right after the thread starts, before the restore has run.
            MetricsController.LogItem("RestoreTab", "WindowsRestore", "Click");
        }
        #endregion
    }
}
