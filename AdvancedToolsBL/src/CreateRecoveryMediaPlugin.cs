/*
 * Exposes recovery-media creation to other modules. IsCRMAvail weighs the OS version, a legacy
 * flag file, the upgrade flag and the recovery partition. LaunchCRM decrypts a launcher batch file
 * on a new thread, and asks the admin service through ToolsProxy to run VCCreatRecoveryMedia.exe
 * with the region folder, waiting for it to exit. It then deletes the decrypted file.
 * CRMFinishEvent subscribers are called on the UI dispatcher whether the run succeeded or threw,
 * but not when the Program lock was already held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using AdvancedToolsAPI;
using System.Windows.Threading;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.App;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using MiteVelToolkit.StateManager;

namespace AdvancedToolsBL
{
/// <summary>
/// Provides functionality foe creating Recovery Boot Disc.
/// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICreateRecoveryMedia))]
    public class CreateRecoveryMediaPlugin : ICreateRecoveryMedia
    {
        /// <summary>
        /// Provides Elevate privileges functionality.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;
        /// <summary>
        /// Fetched from the service locator on each launch. When it is unavailable, the region
        /// folder stays US\en-US.
        /// </summary>
        private ILocalizationSupport _localizationSupport = null;

        /// <summary>
        /// Checks whether CreateRecoveryMedia is available or not.
        /// </summary>
        /// <returns></returns>
        public bool IsCRMAvail()
        {
            bool bAvailable = false;
            Version osVer = Environment.OSVersion.Version;
            Version compareVer = new Version("6.2");
            // The legacy flag file matters only on 6.2 and later. On 6.1, bLegacyGUI is false
            // whatever the file.
            bool bLegacyGUI = (osVer >= compareVer) && System.IO.File.Exists(MiteVel.Utilities.VCUtilities.VCPathManager.LegacyFlagFile);
            if (!MiteVel.Utilities.VCUtilities.VCCommonFunc.IsVA8Uupgrade() && !bLegacyGUI)
            {
                // The MEF import may be left null, so the instance is resolved on demand and kept
                // in the field.
                if (null == _highCommonFunc)
                {
                    _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                }
                // Only a result of 1 counts as available. The raw value is logged.
                int iResult = _highCommonFunc.CheckWin7RecoveryPartition();
                ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                if(logger != null)
                {
                    logger.Log(string.Format("IsCRMAvail() CheckWin7RecoveryPartition results: {0}", iResult), Category.Debug, Priority.Info);
                }
                bAvailable = (iResult == 1);
            }

            return bAvailable;
        }


        /// <summary>
        /// Backing delegate for CRMFinishEvent, changed only through the compare-exchange loops
        /// below.
        /// </summary>
        CRMFinishEventHandler _crmFinishedHandler;

        /// <summary>
        /// Notifies that CreateRecoveryMedia is finished.
        /// </summary>
        public event CRMFinishEventHandler CRMFinishEvent
        {
            add
            {
                CRMFinishEventHandler handler = this._crmFinishedHandler;
                CRMFinishEventHandler assumed;

                // Combines with the value last read and publishes only if the field still holds
                // that value. If another thread changed it in between, the loop retries with the
                // new value. The remove loop below works the same way.
                do
                {
                    assumed = handler;
                    CRMFinishEventHandler newHandler = (CRMFinishEventHandler)System.Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange<CRMFinishEventHandler>(ref this._crmFinishedHandler, newHandler, assumed);
                } while (handler != assumed);
            }
            remove
            {
                CRMFinishEventHandler handler = this._crmFinishedHandler;
                CRMFinishEventHandler assumed;

                do
                {
                    assumed = handler;
                    CRMFinishEventHandler newHandler = (CRMFinishEventHandler)System.Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange<CRMFinishEventHandler>(ref this._crmFinishedHandler, newHandler, assumed);
                } while (handler != assumed);
            }
        }

     /// <summary>
     /// Launches CreateRecoveryMedia tool.
     /// </summary>
        public void LaunchCRM()
        {
            // The worker thread exists because the admin call waits for the tool to exit.
            Thread createThread = new Thread(() =>
            {
                // While the Program lock is held, nothing runs and no finish event is raised.
                if (!AppCore.StateManager.IsLocked(LockType.Program))
                {
                    // Set before invoking subscribers, so a handler that throws does not make the
                    // catch block call them a second time.
                    bool bFinishRaised = false;
                    try
                    {
                        MiteVel.Utilities.VCUtilities.FileSecurity.FileSecurityManager fileSecurityManager = new MiteVel.Utilities.VCUtilities.FileSecurity.FileSecurityManager();
                        string decryptBatFilePath = fileSecurityManager.GetDecryptFilePath(MiteVel.Utilities.VCUtilities.VCPathManager.LaunchProcessBatPath);
                        string strCmdPath = "VCCreatRecoveryMedia.exe";
                        // Default region folder. The arguments become the exe name plus the
                        // region, for example "VCCreatRecoveryMedia.exe US\en-US".
                        string tmpCulture = "US\\en-US";
                        _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                        if (_localizationSupport != null)
                        {
                            tmpCulture = _localizationSupport.GetRegionFolder();
                        }
                        string commandArgs = strCmdPath + " " + tmpCulture;
                        string workingDirectory = "";
                        bool waitForExit = true;
                        try
                        {
                            // If the admin service does not open or the proxy never connects, the
                            // tool is skipped but the finish event is still raised.
                            bool bWcfOpen = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.OpenVCAdminServic();
                            if (bWcfOpen)
                            { 
                                AdvancedToolsBL.Wcf.ToolsProxy service = new AdvancedToolsBL.Wcf.ToolsProxy();
                                if (AdvancedToolsBL.Wcf.ToolsProxy.WaitForWcf(ref service))
                                {
                                    try
                                    {
                                        // The external flag is set only while the admin call runs.
                                        // It is cleared, and the proxy closed, even if the call
                                        // throws.
                                        ExternalStatus.SetExternalFlag(true);
                                        service.LaunchProgramByVCAdmin(decryptBatFilePath, commandArgs, workingDirectory, waitForExit);
                                    }
                                    finally
                                    {
                                        ExternalStatus.SetExternalFlag(false);

                                        service.Close();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Deletes the decrypted batch file whether or not the launch
                            // succeeded.
                            fileSecurityManager.DeleteDecryptFile(decryptBatFilePath);
                        }

                        if (_crmFinishedHandler != null)
                        {
                            Action eventPublish = () =>
                            {
                                _crmFinishedHandler();
                            };
                            bFinishRaised = true;
                            // Invoke blocks this worker thread until subscribers finish on the UI
                            // thread.
                            AppCore.UIDispatcher.Invoke(eventPublish, DispatcherPriority.DataBind);
                        }
                    }
                    catch (Exception ex)
                    {
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        if (logger != null)
                        {
                            logger.Log(string.Format("LaunchCRM() failed: {0}", ex.Message), Category.Debug, Priority.Info);
                        }
                        // Copied to a local so the dispatched lambda uses the subscriber list as
                        // it stood when the failure was handled.
                        CRMFinishEventHandler handler = _crmFinishedHandler;
                        if (!bFinishRaised && handler != null)
                        {
                            Action eventPublish = () =>
                            {
                                handler();
                            };
                            AppCore.UIDispatcher.Invoke(eventPublish, DispatcherPriority.DataBind);
                        }
                    }
                }
            });
            createThread.Start();
        }
        
    }
}
