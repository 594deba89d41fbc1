/*
 * Runs the usage-report analyzer from the command line: it parses the arguments, checks them,
 * loads extra arguments from optional files and then builds an Interval over the data directory
 * and time range. CmdLineOptions takes out the /cmdline-style options and returns the rest, which
 * go on to dtConfigInfo and dtSysInfo. Messages gathered in globalData.messages during the run are
 * written to the log file at the end. Any failure in argument handling ends the process with exit
 * code 160 or 161, or 2 if an argument file cannot be opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace Analyzer
{
    //----------------------------------------------------------------------------+
    // AnalyzerCmd Main Class
    //----------------------------------------------------------------------------+
    class AnalyzerCmd
    {
        static void Main(string[] args)
        {
            Console.Write("Intel(R) System Usage Report AnalyzerCmd.\n");
            Console.Write("Copyright (R) 2014, Intel Corporation. All rights reserved.\n");

            Console.Write("Begin AnalyzerCmd:");

            // Switching before any parsing means DateTime.TryParse in SetCmdLineOptions and the
            // DateTime.ToString below use invariant formats whatever the machine's locale is; the
            // local culture is restored at the end of Main.
            CultureOps.SwitchToInvariantCulture();

            //always take manual analytic run as not optin
            globalData.bWillCallSummary = false;
            globalData.bOptinCheck = false;

            globalData.bAnalyzerTaskSupport = false;

            // With no arguments the tool prints its version, registry key and usage, then exits
            // with code 160.
            if (args.Length == 0)
            {
                Console.WriteLine("\nVersion: " + Convert.ToString(globalData.Version) + ".");
                Console.WriteLine("Collector registry key: " + globalData.EsrvRegistryKey + ".");
                Console.WriteLine("Usage: AnalyzerCmd [/Directory=<NECESSARY. Directory with data to analyze> \n"
                                    + "                      /ConfigInfoFile=<file with analyzer configuration info> ]\n"
                                    + "                      /SysInfoFile=<file with system parameters for each client system> ]\n"
                                    + "                      /LogFile=<log file name> ]\n");
                System.Environment.Exit(160);
            }

            // Options start as sentinels: NOVALUE for paths, MinValue/MaxValue for times and the
            // default log name, so later checks can tell which options were actually given.
            CmdLineOptions cmdLineOptions =
                   new CmdLineOptions(Analyzer.CmdLineOptions.NOVALUE,
                                      DateTime.MinValue, DateTime.MaxValue,
                                      Analyzer.CmdLineOptions.NOVALUE,
                                      Analyzer.CmdLineOptions.NOVALUE,
                                      CmdLineOptions.DEFAULT_LOG_FILE);

            List<string> argList = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                argList.Add(args[i]);
            }

            //read the seeting of analyzer and set interval parameters.( startTime, endTime, configinfo.)
            try
            {
                // The returned list holds only the arguments CmdLineOptions did not recognize, and
                // only these are passed on to the config and sysinfo parsers.
                argList = cmdLineOptions.SetCmdLineOptions(argList);
            }
            catch (Exception e)
            {
                Console.WriteLine("Commandline processing Exception:" + e.Message);
                System.Environment.Exit(160);
            }

            //check the setting of analyzer such as start time, end time, etc, if has error, return
            if (cmdLineOptions.startTime == DateTime.MinValue 
                || cmdLineOptions.endTime == DateTime.MinValue
                || cmdLineOptions.startTime == cmdLineOptions.endTime)
            {
                Console.WriteLine("Commandline processing error: start time and end time setting are not correct.");
                System.Environment.Exit(160);
            }



            //check the setting of folder, if has error, return
            CheckDirectoryArgument(cmdLineOptions.directory);

            //If a log file is supplied, make sure its folder exists
            try
            {
                // A custom log path is resolved against the current directory, and its parent
                // folder is created so that File.CreateText below can open it.
                if (cmdLineOptions.logFile != CmdLineOptions.DEFAULT_LOG_FILE)
                {
                    //the folder to save analyzer log file 
                    string filepath = System.IO.Path.GetFullPath(cmdLineOptions.logFile);
                    String validatedFilePath = System.IO.Path.GetDirectoryName(filepath);
                    if (!System.IO.Directory.Exists(validatedFilePath)) System.IO.Directory.CreateDirectory(validatedFilePath);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Commandline processing Exception:" + e.Message);
                System.Environment.Exit(160);
            }

            if (cmdLineOptions.logFile == CmdLineOptions.DEFAULT_LOG_FILE)
                Console.WriteLine("Warning: Default Log File is created" + CmdLineOptions.DEFAULT_LOG_FILE + " \n");

  

            // A default-constructed DateTime equals DateTime.MinValue; its invariant-culture
            // string is used as the placeholder date in the default system info.
            DateTime unknownDate = new DateTime();


            Interval.dtSysInfo                       defaultSysInfo = new Interval.dtSysInfo("unkSerialNum", "unkStag", unknownDate.ToString());
            Interval.dtConfigInfo                    configInfo = new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.NoDtree,
                                                                                            Interval.dtConfigInfo.SaveForUploadFlag.NotForUpload,
                                                                                            Interval.dtConfigInfo.SaveAsPreviousFlag.MakePrevious,
                                                                                            "");




            StreamWriter logWriter = null;


            try
            {
                // File.CreateText creates the file or empties an existing one, so each run starts
                // a fresh log.
                logWriter = File.CreateText(cmdLineOptions.logFile);   //find log file configuration.
                if (logWriter != null)
                {
                    logWriter.Flush();  //write to the file.

                    //see if there are exra arguments to include
                    if (cmdLineOptions.configInfoFile != CmdLineOptions.NOVALUE)
                        argList = AddArgsFromFile(argList, "/configinfo", cmdLineOptions.configInfoFile, logWriter);

                    if (cmdLineOptions.sysInfoFile != CmdLineOptions.NOVALUE)
                        argList = AddArgsFromFile(argList, "/sysinfo", cmdLineOptions.sysInfoFile, logWriter);



                    //These return only if there's an error
                    argList = configInfo.SetFromOptions(argList);  //analyzers configuration.xml file

                    // Order matters: each SetFromOptions returns the list without what it
                    // consumed, so sysinfo parsing sees only what the config parsing left.
                    argList = defaultSysInfo.SetFromOptions(argList); //get syteminfo from configration file.


                    Interval.dtConfigInfo firstConfigInfo = configInfo;

                    //initialize all the data default in the data intervals, reading data from config files and generate line chart
                    Interval singleInterval = new Interval(cmdLineOptions.directory, cmdLineOptions.startTime, cmdLineOptions.endTime, configInfo, defaultSysInfo);

                    //output the analyzer log.
                    if (logWriter != null)
                    {
                        // Messages stored in globalData.messages during the analysis reach the log
                        // only here, after the Interval has been built; if an exception escapes
                        // first, none of them are written.
                        foreach (var message in globalData.messages)
                        {
                            logWriter.WriteLine(message);
                        }

                        logWriter.Close();
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Top level Analyzer Exception: " + e.Message);
            }
            finally
            {
                // The finally block closes the writer on the exception path too; closing a
                // StreamWriter that is already closed is harmless.
                if (logWriter != null)
                {
                    try
                    {
                        logWriter.Close();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Top level Analyzer Exception: " + e.Message);
                    }
                }
            }



            CultureOps.SwitchToLocalCulture();
  
        }


        /// <summary>
        /// Estimates the collector version from which data files are in the directory. It starts at
        /// 4.0, an enrolled machine gives 5.0, batt-screen*.td5 or therm*.td5 files give 5.0, and
        /// p*.dat or du*.td5 files give 6.1. Later checks overwrite earlier ones, so a 6.1 match
        /// always wins. Directory.GetFiles throws if the directory does not exist, and nothing here
        /// catches it.
        /// </summary>
        static double GetCollectorVersion(string DataDirectory, string EsrvRegistryKey)
        {
            double version = 4.0;

            // Search directory for .dat or .da5 files.
            string[] esrv_file_names = System.IO.Directory.GetFiles(DataDirectory, "s*.dat");
            string[] whrm_file_names = System.IO.Directory.GetFiles(DataDirectory, "w*.da5");
            string[] ppm_file_names = System.IO.Directory.GetFiles(DataDirectory, "p*.dat");
            string[] pwe_file_names = System.IO.Directory.GetFiles(DataDirectory, "du*.td5");
            string[] batt_screen_file_names = System.IO.Directory.GetFiles(DataDirectory, "batt-screen*.td5");
            string[] therm_file_names = System.IO.Directory.GetFiles(DataDirectory, "therm*.td5");


            // This write to the global registry key stays in effect after the method returns.
            globalData.EsrvRegistryKey = EsrvRegistryKey;
            ParticipationController control = new ParticipationController();

            if (control.IsEnrolled())
            {
                // 5.0 is a good default for an OptedIn machine that isn't obviously a 6.1 
                version = 5.0;
            }

            if (batt_screen_file_names.Length > 0 || therm_file_names.Length > 0)
            {
                // if the user removes the esrv_nn_nn_nn_nn_nn_nn.dat or w*.da5 files, this file indicates 5.0.
                version = 5.0;                          // actually TestDrop or later collector
            }

            if (ppm_file_names.Length > 0 || pwe_file_names.Length > 0)
            {
                version = 6.1;
            }

            return version;
        }

        /// <summary>
        /// Check the directory argument and exit when it is missing or does not exist.
        /// </summary>
        /// <param name="directory">director to validate,</param>
        static void CheckDirectoryArgument(string directory)
        {
            // NOVALUE means no /directory option was given, which gives exit 160. A path that does
            // not exist, or cannot be examined, gives exit 161 instead.
            if (directory != CmdLineOptions.NOVALUE )
            {
                try
                {
                    DirectoryInfo validatedDirectory = new DirectoryInfo(directory);
                    if (!validatedDirectory.Exists)
                        throw new System.Exception("Directory in argument does not exist");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Commandline processing Exception:" + e.Message + ". Could not open Directory = '" + directory + "' \n");
                    System.Environment.Exit(161);
                }
        
            }
            else
            {
                Console.WriteLine("Commandline processing: Directory Argument is needed \n");
                System.Environment.Exit(160);
            }
        }

        /// <summary>
        /// Reads every line of the file, lowercases it and adds the prefix pre unless the line
        /// already starts with it, then appends it to argList. The same list object is changed in
        /// place and also returned. For example, with pre "/configinfo" the line "Foo=1" becomes
        /// "/configinfo" + "foo=1". If the file cannot be opened, the error goes only to the log
        /// writer and the process exits with code 2.
        /// </summary>
        static List<string> AddArgsFromFile(List<string> argList, string pre, string filename, StreamWriter logWriter)
        {
            StreamReader dsr = null;
            try
            {
                dsr = new StreamReader(filename);
            }
            catch (System.Exception e)
            {
                logWriter.WriteLine("Commandline processing Exception:" + e.Message + ". Could not open Argument File = '" + filename + "'");
                Environment.Exit(2);
            }

            while (!dsr.EndOfStream)
            {
                string configInfoArg = dsr.ReadLine().ToLower();

                if (!configInfoArg.StartsWith(pre))
                {
                    configInfoArg = pre + configInfoArg;
                }

                argList.Add(configInfoArg);

            }
            if (dsr != null) dsr.Close();
            return argList;
        }
    }

    /// <summary>
    /// Parses the options that belong to the command line itself. Each option is matched, in
    /// lowercase, against tokens that start with "/cmdline", so users can type either
    /// "/directory=..." or "/cmdline/directory=...".
    /// </summary>
    internal class CmdLineOptions
    {
        static string pre = "/cmdline";

        /// <summary>
        /// Every token is lowercase because the arguments are lowercased before matching, so any
        /// parsed path or value is lowercase too.
        /// </summary>
        static string directoryToken              = pre + "/directory=";
        static string analyzedirectoryToken       = pre + "/analyzedirectory=";
        static string startTimeToken              = pre + "/starttime=";
        static string endTimeToken                = pre + "/endtime=";
        static string configInfoFileToken         = pre + "/configinfofile=";
        static string sysInfoFileToken            = pre + "/sysinfofile=";
        static string logFileToken                = pre + "/logfile=";

        /// <summary>
        /// This sentinel marks a path option that was not supplied; callers compare against it
        /// instead of null.
        /// </summary>
        internal static string NOVALUE            = "noValue";

        internal static string DEFAULT_LOG_FILE = "LogFile.txt";

        internal string directory;
        internal string analyzedirectory;
        internal DateTime startTime;
        internal DateTime endTime;
        internal string configInfoFile;
        internal string sysInfoFile;
        internal string logFile;



        /// <summary>
        /// This overload makes analyzedirectory equal to directory, so that SetCmdLineOptions can
        /// later tell whether analyzedirectory was set separately.
        /// </summary>
        internal CmdLineOptions(string __directory,
                 DateTime __startTime, DateTime __endTime,
                 string __configInfoFile, string __sysInfoFile, 
                 string __logfile)
        {
            directory = __directory;
            analyzedirectory = __directory;
            startTime = __startTime;
            endTime = __endTime;
            configInfoFile = __configInfoFile;
            sysInfoFile = __sysInfoFile;
            logFile = __logfile;
        }

        internal CmdLineOptions(string __directory, string __analyzedirectory, 
                 DateTime __startTime, DateTime __endTime,
                 string __configInfoFile, string __sysInfoFile,
                 string __logfile)
        {
            directory = __directory;
            analyzedirectory = __analyzedirectory;
            startTime = __startTime;
            endTime = __endTime;
            configInfoFile = __configInfoFile;
            sysInfoFile = __sysInfoFile;
            logFile = __logfile;
        }

        //deals with the settings of analyzer, read the setting fo analyzer into the variable of cmdline setting.
        internal List<string> SetCmdLineOptions(List<string> argList)
        {
            List<string> argRemainder = new List<string>();
            argRemainder.AddRange(argList);


            for (int i = 0; i < argList.Count; i++)
            {
                string arg,arg2;
                char[] charsToTrim = { ',', ' ' };

                arg = argList[i];
                arg.TrimEnd(charsToTrim);
                
                string argFilterName = arg.ToLower();

                //Skip anything that is not an option
                if (argFilterName.IndexOf("/") != 0)
                {
                    continue;
                }

                // seeing if there may be a filter value after the filter arg
                if (i + 1 < argList.Count)
                {
                    arg2 = argList[i + 1]; 
                    if (arg2.IndexOf("/") != 0)
                    {
                        argFilterName = argFilterName + " " + arg2.TrimEnd(charsToTrim).ToLower();
                    }
                }

                //make sure the /commandline key is still there
                if (!argFilterName.StartsWith(pre))
                    argFilterName = pre + argFilterName;

                //Check for argument : Could be directory, starttime, endtime or configinfofile
                if (argFilterName.StartsWith(directoryToken))
                {
                    string oldDirectory = directory;
                    directory = argFilterName.Remove(0, (directoryToken).Length);


                    // analyzedirectory follows directory unless /analyzedirectory has already set
                    // it to something else.
                    if (analyzedirectory == oldDirectory) analyzedirectory = directory;

                    argRemainder.Remove(arg);
                }
                else if (argFilterName.StartsWith(analyzedirectoryToken))
                {
                    analyzedirectory = argFilterName.Remove(0, (analyzedirectoryToken).Length);

                    argRemainder.Remove(arg);
                }
                else if (argFilterName.StartsWith(startTimeToken))
                {
                    // An unparsable start time is stored as MinValue, which Main then rejects.
                    if (!DateTime.TryParse(argFilterName.Remove(0, (startTimeToken).Length), out startTime)) startTime = DateTime.MinValue;

                    argRemainder.Remove(arg);
                }
                else if (argFilterName.StartsWith(endTimeToken))
                {
                    if (!DateTime.TryParse(argFilterName.Remove(0, (endTimeToken).Length), out endTime))
                        endTime = DateTime.MinValue;

                    argRemainder.Remove(arg);
                }
                else if (argFilterName.StartsWith(configInfoFileToken))
                {
                    configInfoFile = argFilterName.Remove(0, (configInfoFileToken).Length);

                    // The analyze directory is joined to the file name without adding a separator,
                    // so "c:\data\" plus "cfg.txt" gives "c:\data\cfg.txt", but "c:\data" would
                    // give "c:\datacfg.txt". This happens only if the directory option comes
                    // earlier in the arguments than this option; otherwise the name is kept as
                    // given.
                    if (analyzedirectory != NOVALUE) configInfoFile = Path.GetFullPath(analyzedirectory + configInfoFile);

                    argRemainder.Remove(arg);
                }
                else if (argFilterName.StartsWith(sysInfoFileToken))
                {
                    sysInfoFile = argFilterName.Remove(0, (sysInfoFileToken).Length);

                    // This uses the same joining rule and the same order dependence as the config
                    // info file above.
                    if (analyzedirectory != NOVALUE) sysInfoFile = Path.GetFullPath(analyzedirectory + sysInfoFile);

                    argRemainder.Remove(arg);
                }
                else if (argFilterName.StartsWith(logFileToken))
                {
                    // The log path is not resolved here; Main resolves it with GetFullPath
                    // relative to the current directory.
                    logFile = argFilterName.Remove(0, (logFileToken).Length);

                    argRemainder.Remove(arg);
                }

            }



            return argRemainder;
        }


          

   
    }

}
