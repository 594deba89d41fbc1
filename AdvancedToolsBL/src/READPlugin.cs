/*
 * Decides whether the recovery tool can be offered, and launches it through the admin service.
 * IsREADAvail rules it out on an upgrade install, or on OS version 6.2 and later when a legacy
 * flag file exists; otherwise it asks the high-privilege helper for a partition check. LaunchREAD
 * works on its own thread while holding the Memory state lock. It decrypts a launcher batch path
 * and asks the admin service over WCF to run it with the program name and region folder. It then
 * deletes the decrypted copy and raises READFinishEvent on the UI dispatcher.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Diagnostics;
using System.Resources;
using System.Threading;

using System.Windows;
using System.Windows.Threading;

using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit.HighPrivilegeCommonFunc;

using AdvancedToolsBL.Wcf;
using AdvancedToolsAPI;


namespace AdvancedToolsBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IREAD))]
    public class READPlugin : IREAD
    {
        #region IPlugin members
        public const string PLUGIN_LOCALIZATION_NAME = @"AdvancedTools";
        #endregion
        private const string OPT_USE_LEGACY_READ = "UseLegacyRead";
        #region public fields

        /// <summary>
        /// High privilege validate instance
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;

        private ILocalizationSupport _localizationSupport = null;
        #endregion

        #region IREAD Members

        public bool IsREADAvail()
        {
            bool bResult = false;
            Version winVers = Environment.OSVersion.Version;
            // A two-part Version has build and revision of -1, so every 6.2.x and later compares
            // as greater or equal; for example 6.1.7601 is below it and 10.0 is above.
            Version win81 = new Version("6.2");

            if ( VCCommonFunc.IsVA8Uupgrade() || ((winVers >= win81) && System.IO.File.Exists(VCPathManager.LegacyFlagFile)) )
            {
                bResult = false;
            }
            else
            {
                if (null == _highCommonFunc)
                {
                    _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                }
                int partition = _highCommonFunc.CheckWin7RecoveryPartition();
                var log = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                if(log!=null)
                    log.Log(string.Format("IsREADAvail() CheckWin7RecoveryPartition results: {0}", partition), Category.Debug, Priority.Medium);

                // Only a check result of 1 or 2 makes the tool available; any other value,
                // including 0, reports it unavailable.
                bResult = (1 == partition || 2 == partition);
            }
             return bResult;
        }

        public event READFinishedEventHandler READFinishEvent; 

        /// <summary>
        /// Launch READ
        /// </summary>
        public void LaunchREAD()
        {
            // A separate thread keeps the caller free while the launch runs; it is not marked as
            // background.
            Thread t = new Thread(() =>
            {

                // If the Memory lock is refused, the thread ends at once and READFinishEvent is
                // not raised.
                if (AppCore.StateManager.RequestLock(this, LockType.Memory))
                {
                    try
                    {
                        var fileSecMgr = new FileSecurityManager();

                        #region Check whether READ exists
                        // The decrypted copy is a temporary file that must be removed once the
                        // launch returns, as DeleteDecryptFile below does.
                        string decrypted = fileSecMgr.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                        string exeName = "VCREAD.exe";

                        // Used only when the localization service cannot be found.
                        string region = "US\\en-US";

                        _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();

                        if (_localizationSupport != null)
                        {
                            region =  _localizationSupport.GetRegionFolder();
                        }
                        
                        // With the default region this gives "VCREAD.exe US\en-US", passed as the
                        // arguments to the decrypted batch file.
                        string readParam = exeName + " " + region;

                        string strWorkingDir = "";
                        const bool bCloseCurrentWindow = true;
                        #endregion

                        #region Launch READ
                        // If the service cannot be started, the launch is skipped, but the
                        // decrypted file is still deleted and the event still raised.
                        bool bRunning = VCCommonFunc.Instance.OpenVCAdminServic();
                        if (bRunning)
                        {
                            AdvancedToolsBL.Wcf.ToolsProxy toolInstance = new ToolsProxy();
                            // WaitForWcf discards the proxy made above and hands back its own,
                            // after up to 50 one-second retries.
                            if (AdvancedToolsBL.Wcf.ToolsProxy.WaitForWcf(ref toolInstance))
                            {
                                // The external flag is true only for the span of the launch call
                                // and is cleared before the proxy closes.
                                ExternalStatus.SetExternalFlag(true);
                                toolInstance.LaunchProgramByVCAdmin(decrypted, readParam, strWorkingDir, bCloseCurrentWindow);
                                ExternalStatus.SetExternalFlag(false);
                                toolInstance.Close();
                            }

                        }
                        fileSecMgr.DeleteDecryptFile(decrypted);
                        #endregion

                        if (READFinishEvent != null)
                        {
                            // Invoke is synchronous, so the worker waits for the UI-thread
                            // handlers before it releases the lock.
                            AppCore.UIDispatcher.Invoke(new Action(() =>
                            {
                                READFinishEvent();
                            }), System.Windows.Threading.DispatcherPriority.DataBind);
                        }
                    }
                    catch
                    {
                       
                    }

                    // This runs after the catch as well, so the lock is freed even when a step
                    // throws, but only if it is still held.
                    if (AppCore.StateManager.IsLocked(LockType.Memory))
                    {
                        AppCore.StateManager.ReleaseLock(LockType.Memory);
                    }
                }
            });
            t.Start();
        }
        #endregion
    }
}
