/*
 * Finds a recovery program in one of five fixed install locations and launches it through the
 * admin service. DoesVRCExist and GetVRCParameter check the same list in the same order, the first
 * for availability and the second for LaunchVRC's path and working folder. LaunchVRC runs on its
 * own thread under the Memory state lock and asks the admin service over WCF to start the program.
 * It then raises VRCFinishEvent on the UI dispatcher. Two local flags let the catch clear the
 * external flag and raise the event exactly once, even when a step throws.
 */
using System;
using System.Security;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.StateManager;
using MiteVel.Utilities.VCUtilities;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using AdvancedToolsAPI;
using AdvancedToolsBL.Wcf;

namespace AdvancedToolsBL
{
    [Export(typeof(IVRC))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VRCPlgin : IVRC
    {
        public event VRCFinishedEventHandler VRCFinishEvent;
        /// <summary>
        /// IsVRCAvail
        /// </summary>
        /// <returns></returns>
        public bool IsVRCAvail()
        {
           
            bool bResult = false; 
            // Only the flag is used here; the path DoesVRCExist returns is ignored.
            DoesVRCExist(ref bResult);
            return (bResult);
        }

        /// <summary>
        /// LaunchVRC
        /// </summary>
        public void LaunchVRC()
        {
            Thread t = new Thread(() =>
            {
                // If the lock is refused, nothing runs and VRCFinishEvent is not raised.
                if (AppCore.StateManager.RequestLock(this, LockType.Memory))
                {
                    // bExternalFlagSet tracks whether the flag still needs clearing, and
                    // bFinishRaised tracks whether the event was already attempted, so the catch
                    // neither leaves the flag set nor raises the event twice.
                    bool bExternalFlagSet = false;
                    bool bFinishRaised = false;
                    try
                    {
                        #region Check whether VRC exists
                        string vrcFilePath = string.Empty;
                        string strWorkingDir = string.Empty;
                        const bool bCloseCurrentWindow = true;
                        // GetVRCParameter always yields some path, even when no candidate exists,
                        // and the launch below goes ahead without checking.
                        GetVRCParameter(ref vrcFilePath, ref strWorkingDir);
                        #endregion

                        #region Launch VRC
                        // If the service cannot be started or the connection never opens, nothing
                        // is launched, but the event below is still raised.
                        bool bRunning = VCCommonFunc.Instance.OpenVCAdminServic();
                        if (bRunning)
                        {
                            AdvancedToolsBL.Wcf.ToolsProxy toolInstance = new ToolsProxy();
                            if (AdvancedToolsBL.Wcf.ToolsProxy.WaitForWcf(ref toolInstance))
                            {
                                // The external flag is raised only while the admin service runs
                                // the program; if the launch throws, the catch below clears it.
                                ExternalStatus.SetExternalFlag(true);
                                bExternalFlagSet = true;
                                // The program gets no arguments; its working folder is the folder
                                // the match was found in.
                                toolInstance.LaunchProgramByVCAdmin(vrcFilePath, string.Empty, strWorkingDir, bCloseCurrentWindow);
                                ExternalStatus.SetExternalFlag(false);
                                bExternalFlagSet = false;
                                toolInstance.Close();
                            }
                        }
                        #endregion

                        if (VRCFinishEvent != null)
                        {
                            // This is set before Invoke, so if a handler throws, the catch does
                            // not raise the event a second time.
                            bFinishRaised = true;
                            AppCore.UIDispatcher.Invoke(new Action(() =>
                            {
                                VRCFinishEvent();
                            }), System.Windows.Threading.DispatcherPriority.DataBind);
                        }
                    }
                    catch
                    {
                        // The inner try keeps a failure during cleanup from escaping the thread,
                        // where an unhandled exception would end the process.
                        try
                        {
                            if (bExternalFlagSet)
                            {
                                ExternalStatus.SetExternalFlag(false);
                            }
                            if (!bFinishRaised && VRCFinishEvent != null)
                            {
                                AppCore.UIDispatcher.Invoke(new Action(() =>
                                {
                                    VRCFinishEvent();
                                }), System.Windows.Threading.DispatcherPriority.DataBind);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Runs on both the normal and the exception path; the lock is released only if
                    // still held.
                    if (AppCore.StateManager.IsLocked(LockType.Memory))
                    {
                        AppCore.StateManager.ReleaseLock(LockType.Memory);
                    }
                }
            });
            t.Start();
        }

        /// <summary>
        /// DoesVRCExist
        /// </summary>
        /// <param name="isExist"></param>
        /// <returns></returns>
        public string DoesVRCExist(ref bool isExist)
        {
            // Candidates are tried in the order below and the first existing file wins; for
            // example, if launcher.exe and vaiorecv.exe both exist under Program Files,
            // launcher.exe is chosen.
            bool bResult = false;
            string vrcFilePath = "";

            //Path for US version V2 or later
            string exePath = @"c:\program files\sony\pelvovan recovery\launcher.exe";
            if (File.Exists(exePath))
            {
                bResult = true;
                vrcFilePath = exePath;
            }
            else
            {
                //Path for Japanese version V2 or later
                exePath = @"c:\program files (x86)\sony\pelvovan recovery\launcher.exe";
                if (File.Exists(exePath))
                {
                    bResult = true;
                    vrcFilePath = exePath;
                }
                else
                {
                    //Path for US V2 in other OS
                    exePath = @"c:\windows\jaldalin\pelvovan recovery\launcher.exe";
                    if (File.Exists(exePath))
                    {
                        bResult = true;
                        vrcFilePath = exePath;
                    }
                    else
                    {
                        //Path for Japanese version V1
                        exePath = @"c:\program files (x86)\sony\pelvovan recovery\vaiorecv.exe";
                        if (File.Exists(exePath))
                        {
                            bResult = true;
                            vrcFilePath = exePath;
                        }
                        else
                        {
                            //Path for US version V1
                            exePath = @"c:\program files\sony\pelvovan recovery\vaiorecv.exe";
                            if (File.Exists(exePath))
                            {
                                bResult = true;
                                vrcFilePath = exePath;
                            }
                        }
                    }
                }
            }
            // With no match, isExist is false and the returned path is an empty string.
            isExist = bResult;
            return vrcFilePath;
        }

        /// <summary>
        /// Get VRC Parameter
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="workingDir"></param>
        private void GetVRCParameter(ref string filePath, ref string workingDir)
        {
            //Path for US version V2 or later
            string tempWorkingDir = string.Empty;
            // The working folder is the matching file's folder with a trailing backslash; if
            // nothing matches, filePath holds the last candidate checked, vaiorecv.exe under
            // Program Files, and workingDir stays empty.
            string exePath = @"c:\program files\sony\pelvovan recovery\launcher.exe";
            if (File.Exists(exePath))
            {
                tempWorkingDir = @"c:\program files\sony\pelvovan recovery\";
            }
            else
            {
                //Path for Japanese version V2 or later
                exePath = @"c:\program files (x86)\sony\pelvovan recovery\launcher.exe";
                if (File.Exists(exePath))
                {
                    tempWorkingDir = @"c:\program files (x86)\sony\pelvovan recovery\";
                }
                else
                {
                    //Path for US V2 in other OS
                    exePath = @"c:\windows\jaldalin\pelvovan recovery\launcher.exe";
                    if (File.Exists(exePath))
                    {
                        tempWorkingDir = @"c:\windows\jaldalin\pelvovan recovery\";
                    }
                    else
                    {
                        //Path for Japanese version V1
                        exePath = @"c:\program files (x86)\sony\pelvovan recovery\vaiorecv.exe";
                        if (File.Exists(exePath))
                        {
                            tempWorkingDir = @"c:\program files (x86)\sony\pelvovan recovery\";
                        }
                        else
                        {
                            //Path for US version V1
                            exePath = @"c:\program files\sony\pelvovan recovery\vaiorecv.exe";
                            if (File.Exists(exePath))
                            {
                                tempWorkingDir = @"c:\program files\sony\pelvovan recovery\";
                            }
                        }
                    }    
                }
            }
            filePath = exePath;
            workingDir = tempWorkingDir;
        }
    }
}
