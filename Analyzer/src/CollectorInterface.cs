using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Analyzer
{
    /// <summary>
    /// Provides a mechanism to call the external esrv binary to produce files which the
    /// Analyzer will analyze for normal/abnormal behaviors. This mechanism is used when Analyzer is running in 
    /// Stand Alone Mode to do the Command and File based interface necessary to support this type of scenario.
    /// </summary>
    public class CollectorInterface
    {
        public string REGISTRY_USER_ESRV_SVC_PORTS = @"SYSTEM\CurrentControlSet\services\USER_ESRV_SVC\ports";  // need this set in Constructor

        /// <summary>
        /// Init
        /// </summary>
        public CollectorInterface()
        {
            REGISTRY_USER_ESRV_SVC_PORTS = globalData.EsrvRegistryPath + "USER_" + globalData.EsrvRegistryKey + @"\ports";
        }

        /// <summary>
        /// Gets a List of RegKeys strings from the Registry that should be the name of an expert_type file in TraceFolder.  
        /// </summary>
        /// <returns></returns>
        public List<string> GetRegistrySubKeys()
        {
            List<string> RegKeyList = new List<string>();

            try
            {
                // Opened read-only. A missing key yields null and an empty list, not an exception.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(REGISTRY_USER_ESRV_SVC_PORTS, false);
                if (rk != null)
                {
                    string EsrvRegKeyString;
                    // Get all the values under "Ports" which start with 49 and put them in the RegKeyList
                    foreach (string s in rk.GetValueNames())
                    {
                        EsrvRegKeyString = s;
                        // Only value names starting with "49" are kept. Each is taken to name an
                        // expert_type file in the trace folder.
                        if (EsrvRegKeyString.StartsWith("49"))
                            RegKeyList.Add(EsrvRegKeyString);
                    }
                }
            }
            catch
            {
                // Ignoring Exception since if the key doesn't exist, that fine; we're guaranteed resiliency here.
            }
            return RegKeyList;
        }

        /// <summary>
        /// Request an Esrv command by launching the esrv binary and waiting for it to exit.
        /// </summary>
        /// <param name="currStatus"></param>
        /// <returns></returns>
        [PermissionSet(SecurityAction.Demand, Name="FullTrust")]  // http://msdn2.microsoft.com/en-us/library/system.security.permissions.securityaction.aspx
        public bool RequestESRVCommand(ref CollectorStatusObject currStatus)
        {
            // Clear any old Exception
            currStatus.procExceptionString = "";   
            try
            {
                Process myProcess = new Process();
                // Taken before launch. WaitForProcessFiles accepts only files written or created
                // at or after this time, so files from earlier runs are ignored.
                currStatus.procReqStart = DateTime.Now;

                // The launch blocks until esrv exits, so ExitCode is valid below.
                bool waitForExit = true;
                string returnString = LaunchEsrv(myProcess, currStatus.cmdArgs, currStatus.startUpPath, waitForExit);

                // LaunchEsrv returns esrv's standard output or an exception message. Either way a
                // non-empty string is only logged, not treated as failure.
                if (returnString != "")
                    globalData.addmsg("Error: Esrv interface requesting:" + currStatus.cmdArgs + ": ReturnString was not empty =" + returnString);
                // Throws if the process never started, which lands in the catch and returns false.
                currStatus.exitCode = myProcess.ExitCode;
            }
            catch (Exception ex)
            {
                // A non-empty string here makes WaitForProcessFiles return false immediately.
                currStatus.procExceptionString = ex.Message;
                globalData.addmsg("Error: Esrv interface failed requesting:" + currStatus.cmdArgs + ": Exception String=" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Launch the Esrv process with the passed in ESRV CommandLine.
        /// Caller specifies whether to block waiting for the Process to Exit.
        /// </summary>
        /// <param name="myProcess"></param>
        /// <param name="strCmdLine"></param>
        /// <param name="startUpPath"></param>
        /// <param name="waitforExit"></param>
        /// <returns></returns>
        [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
        public string LaunchEsrv(Process myProcess, string strCmdLine, string startUpPath, bool waitforExit)
        {
            // The binary is resolved relative to startUpPath, which is also the working directory,
            // so its output files land there.
            string fullpath = startUpPath + "\\esrv";

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fullpath);
                startInfo.WorkingDirectory = startUpPath;
                startInfo.Arguments = strCmdLine;
                // UseShellExecute must be false for RedirectStandardOutput to be allowed.
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                myProcess.StartInfo = startInfo;
                myProcess.Start();
                if (waitforExit)
                {
                    // Output is read before waiting, so esrv can't block on a full pipe buffer.
                    string sReturn = myProcess.StandardOutput.ReadToEnd();
                    myProcess.WaitForExit();
                    return sReturn;
                }
                else
                    return ("");
            }
            catch (Exception e)
            {
                // Failures are reported as text, not thrown. Callers cannot tell an error message
                // from normal output.
                return e.Message;
            }
        }


        /// <summary>
        /// For each expected file type, wait periodically until a file of that type written since the request
        /// started appears, then wait until it can be opened.  Give up after a maximum number of retries.
        /// </summary>
        /// <param name="dirName"></param>
        /// <param name="procStatus"></param>
        /// <returns></returns>
        public bool WaitForProcessFiles(string dirName, CollectorStatusObject procStatus)
        {
            String fname = "NotFound";
            bool isFileReady = false;
            // Gives each file type about 5 polls of 1 second to appear.
            int maxSleepPeriods = 5;
            int fileReady = 0;

            // A failed request produces no files, so polling is skipped.
            if (procStatus.procExceptionString != "")
            {
                //
                // Exit when exception encountered
                //
                return false;
            }

            try
            {
                foreach (String fileType in procStatus.fileTypes)
                {
                    // Everything from the first '*' on is dropped; e.g. "proc*.tdt" gives "proc".
                    // A pattern without '*' makes IndexOf return -1 and Remove throw, which the
                    // outer catch handles.
                    String fileTypeNoExt = fileType.Remove(fileType.IndexOf('*'));
                    int sleeps;
                    // Reset per file type so a name found for a previous type is not reused.
                    fname = "NotFound";
                    isFileReady = false;
                    for (sleeps = 0; sleeps < maxSleepPeriods; sleeps++)
                    {
                        List<String> fExists = new List<String>();
                        DateTime tNow = DateTime.Now;
                        DateTime tReqStart = procStatus.procReqStart;
                        // See if last write happened after we did a New Request (Pickup Overwrites too)
                        // Zero length files get special treatment where the Creation time is not acceptable
                        if (fileType.EndsWith(DtScpWifiConfigSetup.FIND_DAT_V5_EXT))
                        {
                            DirectoryInfo di = new DirectoryInfo(dirName);
                            FileInfo[] fileList = di.GetFiles(fileType);

                            foreach (FileInfo fi in fileList)
                            {
                                FileInfo myFile = fi;

                                // Zero-length files pass this test whatever their write time, then
                                // are filtered again by creation time.
                                if ((myFile.Length == 0)
                                    || (myFile.LastWriteTime >= tReqStart)
                                   )
                                {
                                    // An empty file created during this request is still being
                                    // written, so it is skipped. An empty file that existed before
                                    // the request is accepted.
                                    if (   (myFile.Length == 0)
                                        && (myFile.CreationTime >= tReqStart)
                                        )
                                        continue;

                                    fname = myFile.Name;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Non-.dat types are matched against the other extension, using the
                            // stem plus '*'.
                            String ft = fileTypeNoExt + @"*" + DtScpWifiConfigSetup.FIND_TDT_V5_EXT ;
                            DirectoryInfo di = new DirectoryInfo(dirName);
                            FileInfo[] fileList = di.GetFiles(ft);
                            
                            foreach (FileInfo fi in fileList)
                            {
                                FileInfo myFile = fi;

                                // Only creation time is checked here, so an older file overwritten
                                // in place is not picked up.
                                if (myFile.CreationTime >= tReqStart)
                                {
                                    fname = myFile.Name;
                                    break;
                                }
                            }
                        }

                        //
                        // Did we find the guy we were looking for.
                        //
                        if (fname != "NotFound")
                        {
                            //
                            // Found the file we were looking for... bail 
                            //
                            break;
                        }
                        //
                        // Sleep, try again
                        //
                        Thread.Sleep(1000);        ////// GIVES THE ESRV.EXE TIME TO PROCESS //////
                    }
                    //
                    // Record situation where we timed out waiting for file type
                    //
                    if (fname == "NotFound")
                    {
                        // A missing file is logged as Info but still makes the final count fall
                        // short, so the method returns false.
                        String msg = "Info: " + fileType + " file is not found.";
                        globalData.addmsg(msg);
                    }
                    else 
                    {
                        /////////////////////////////////
                        // We found the target file   //
                        /////////////////////////////////

                        //
                        // Wait (up to some timeout) for file to get unlocked & readable by us
                        //
                        int sleeps2 = 0;
                        isFileReady = false;
                        // Up to 5 attempts, about 1 second apart, to get write access.
                        while (isFileReady == false && sleeps2 < 5)
                        {
                            try
                            {
                                // Opening for write and locking one byte proves esrv has released
                                // the file. The file contents are not changed.
                                FileStream outFile = new FileStream(dirName + @"\" + fname, FileMode.Open, FileAccess.Write);
                                outFile.Lock(0L, 1L);
                                outFile.Close();
                                isFileReady = true;
                            }
                            catch (Exception ex)
                            {
                                //
                                // Sleep, try again
                                //
                                Thread.Sleep(1000);        ////// WAIT FOR ESRV.EXE TO RELEASE THE FILE //////
                                sleeps2++;
                                // This logs the discovery poll count (sleeps), not the unlock
                                // retry count (sleeps2).
                                globalData.addmsg("Info: some esrv file not ready. <" + fname + "> Retry:" + sleeps + " Message: " + ex.Message);
                            }
                        }
                        //
                        // File never became ready, skip it
                        //
                        if (!isFileReady)
                            continue;
                        // Counted only when the file was both found and unlocked.
                        fileReady++;
                    }
                }   // loop (foreach) through file types 
            }
            catch 
            {
                //
                // Record the failure
                //
                globalData.addmsg("Error: Analyzer-Esrv interface WaitForProcessFiles failed.");
            }
            //
            // Have the subset of acceptable files from collector dir
            //
            if (fileReady == procStatus.fileTypes.Count)
            {
                //
                // Cleanly exited wait loop.  
                //
                procStatus.procExceptionString = "";
                return true;
            }
            else   // we did not get the right # of files
            {

                // Success requires every listed file type to be ready. An exception part way
                // through leaves fileReady short as well.
                procStatus.procExceptionString = "Fewer files ready than expected. (" + fileReady + " out of " + procStatus.fileTypes.Count + ")";
                return false;
            }
        }   // Wait for files..
    }   // CollectorInterface
}
