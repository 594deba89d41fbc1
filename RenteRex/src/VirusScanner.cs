/*
 * Reads license state from a registry key, runs batch scripts from a scanner subfolder as hidden
 * child processes, and reports scan outcomes through a shared ParseResults object and the
 * VirusScanStatus event. For a scan, StartVirusScan creates a new GUID, passes it to Scan.bat and
 * blocks until the script exits. It then reads the XML report from a log folder named after that
 * GUID and deletes the folder. CancelScan only sets a flag, which the wait loop in
 * LaunchProgramWithReturnCode reads and acts on by killing the child process. Firewall, antivirus
 * and antispyware states come from the Windows Security Center API.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVel.Utilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.APIs.VirusScanner;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.StateManager;

#endregion

namespace RenteRex
{
    /// <summary>
    /// With the shared creation policy, MEF creates one instance for all importers, so _results,
    /// _guid and _canceled are common to every caller.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IVirusScanner))]
    public class VirusScanner : IVirusScanner
    {
        #region Events

        /// <summary>
        /// Raised synchronously on the thread that calls StartVirusScan: first Staring, then
        /// InProgress, then Canceled, Error or Done, unless parsing or cleanup throws first.
        /// </summary>
        public event VirusScanStatusEventHandler VirusScanStatus;

        #endregion

        #region Constructor

        public VirusScanner()
        {
            // Each command is built once here, and the command accessors return these same
            // instances; the renew and activate handlers have empty bodies.
            _upsale = new DelegateCommand(OnUpsale);
            _activate = new DelegateCommand(OnActivate);
            _renew = new DelegateCommand(OnExpired);

            // Both services are resolved once and kept for the life of the instance.
            _logger = ApplicationService.GetInstanceOf<ILogger>();
            _localize = ApplicationService.GetInstanceOf<ILocalizationService>();

            // One ParseResults is reused for every scan and its fields are overwritten in place,
            // so holders of Results see later scans' values; the error path replaces only
            // LocalizedMessage and leaves VirusCount from the previous parse.
            _results = new ParseResults();
        }

        #endregion

        #region Public Methods

        public ParseResults Results
        {
            get { return _results; }
        }

        public string UpsaleURL
        {
            get { return "https://shop.example/ec/cart.do?WID=PARTNER_ID"; }
        }


        /// <summary>
        /// True only when SN_TYPE reads full or trial, ignoring case, and IsActivated also passes;
        /// for example, SN_TYPE "Trial" with ExpireDate -1 gives false.
        /// </summary>
        public bool IsFullProductInstalled()
        {
            if ((IsFullVersion() || IsTrial()) && IsActivated())
            {
                return true;
            }
            return false;
        }

        public bool RequiresInternetConnection()
        {
            return true;
        }

        /// <summary>
        /// Returns false only when ExpireDate parses as a negative int or registry access throws; a
        /// missing key, a missing value or a non-numeric value all reach the final true.
        /// </summary>
        public bool IsActivated()
        {
            var expireSeconds = 0;

            try
            {
                var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\UniClient\1700\LicensePlugin", false);
                if (key != null)
                {
                    object value = key.GetValue("ExpireDate");
                    if (value != null)
                    {
                        if (int.TryParse(value.ToString(), out expireSeconds))
                        {
                            if (expireSeconds < 0)
                                return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                _logger.Log(
                    string.Format("Exception in VirusScanner.IsActivated: {0} \\n {1}", e.Message, e.StackTrace),
                    Category.Exception, Priority.Medium);
                return false;
            }
        }

        /// <summary>
        /// Treats ExpireDate as seconds since 1970-01-01 and reports expiry against the local
        /// clock; for example, 86400 maps to one day after that epoch, which is already past, so
        /// the result is true.
        /// </summary>
        public bool IsExpired()
        {
            try
            {

                int expireSeconds = 0;
                uint expireUint = 0;

                var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\UniClient\1700\LicensePlugin", false);
                if (key != null)
                {
                    object value = key.GetValue("ExpireDate");
                    if (value != null)
                    {
                        // The int parse filters out negatives and anything above int.MaxValue, so
                        // the uint parse below only ever sees 0 through int.MaxValue.
                        if (int.TryParse(value.ToString(), out expireSeconds))
                        {
                            if (expireSeconds < 0)
                                return false;

                            if (uint.TryParse(value.ToString(), out expireUint))
                            {
                                // The epoch has an unspecified DateTimeKind and is compared with
                                // DateTime.Now, so the stored seconds are read as local wall-clock
                                // time rather than UTC.
                                var expireDate = new DateTime(1970, 1, 1).AddSeconds(expireUint);
                                if (DateTime.Now > expireDate)
                                    return true;

                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Log("Exception in VirusScanner.IsExpired: " + e.Message + e.StackTrace, Category.Exception,
                            Priority.Medium);
                return false;
            }
            // Reached when the key or the ExpireDate value is absent; that case counts as not
            // expired.
            return false;
        }

        public bool IsUpToDate()
        {
            return false;
        }

        /// <summary>
        /// Compares SN_TYPE with "trial" ignoring case; a non-string value makes the cast throw,
        /// and this method does not catch it.
        /// </summary>
        public bool IsTrial()
        {
            var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\UniClient\1700\LicensePlugin", false);
            if (key != null)
            {
                var snType = (string) key.GetValue("SN_TYPE");
                if (snType != null)
                {
                    if (snType.ToLowerInvariant() == "trial")
                        return true;
                }
            }
            return false;
        }


        public ICommand UpsaleCommand()
        {
            return _upsale;
        }

        public ICommand RenewCommand()
        {
            return _renew;
        }

        public ICommand ActivateCommand()
        {
            return _activate;
        }


        /// <summary>
        /// Runs Update.bat with no arguments in the scanner subfolder and waits for it; the result
        /// is true only on exit code 0, and a cancel (-2) or launch exception (-1) is logged as a
        /// failure.
        /// </summary>
        public bool UpdateDataFiles()
        {
            var startupPath = ""; // working directory
            var ret = -1; // return value from our program

            var path = VCUtilities.VCPathManager.VCProgramFilesPath;


            var curPath = new StringBuilder(path);
            curPath.Append("HouseCall");
            startupPath = curPath.ToString();

            // The script name is relative, and LaunchProgramWithReturnCode makes startupPath both
            // the process working directory and the child's.
            ret = LaunchProgramWithReturnCode("Update.bat", "", startupPath);

            if (ret == 0)
            {
                return true;
            }
            else
            {
                // _lastOutput holds the standard output captured from this run, or an earlier
                // run's output if the launch threw.
                _logger.Log(string.Format("Failed to launch AUDaemon. Return value:{0}", ret), Category.Information,
                            Priority.Medium);
                _logger.Log("Details:", Category.Information, Priority.Medium);
                _logger.Log(_lastOutput, Category.Information, Priority.Medium);

                return false;
            }
        }

        public ProtectionState GetFirewallState()
        {
            // Each of these three getters maps one provider flag through
            // GetSecurityProviderHealth.
            return GetSecurityProviderHealth(WSCTest.FIREWALL);
        }

        public ProtectionState GetGeneralAntivirusState()
        {
            return GetSecurityProviderHealth(WSCTest.ANTIVIRUS);
        }

        public ProtectionState GetPartnerAntivirusState()
        {
            // Every call throws; callers must not invoke this.
            throw new NotSupportedException();
        }

        public ProtectionState GetAntispywareState()
        {
            return GetSecurityProviderHealth(WSCTest.ANTISPYWARE);
        }


        /// <summary>
        /// Blocks the calling thread until the script exits, so a cancel has to come from another
        /// thread through CancelScan.
        /// </summary>
        public void StartVirusScan()
        {
            var startupPath = ""; // working directory
            var ret = -1; // return value from our program

            // Clears any cancel requested before this scan began, so that request cannot kill the
            // new process.
            _canceled = false;

            var path = VCUtilities.VCPathManager.VCProgramFilesPath;

            if (VirusScanStatus != null)
            {
                VirusScanStatus(this, new VirusScanEventArgs(ScanState.Staring));
            }

            // A fresh GUID per scan is the script's only argument; ParseScanResults and Cleanup
            // rebuild the log path from _guid, so they must run before another StartVirusScan
            // replaces it.
            _guid = Guid.NewGuid();
            var curPath = new StringBuilder(path);
            curPath.Append("HouseCall\\");
            startupPath = curPath.ToString();

            var gid = _guid.ToString();

            if (VirusScanStatus != null)
            {
                VirusScanStatus(this, new VirusScanEventArgs(ScanState.InProgress));
            }

            ret = LaunchProgramWithReturnCode("Scan.bat", gid, startupPath);

            // -2 means the wait loop killed the process; the log folder is neither parsed nor
            // deleted in this branch.
            if (ret == -2)
            {
                if (VirusScanStatus != null)
                {
                    VirusScanStatus(this, new VirusScanEventArgs(ScanState.Canceled));
                }
                return;
            }
            else if (ret != 0)
            {
                _logger.Log(string.Format("Failed to launch HouseCall. Return value:{0}\nDetails:\n{1}", ret, _lastOutput), Category.Information,
                            Priority.Medium);
                _results.LocalizedMessage = _localize.GetLocalizedResource<string>("RenteRex", "05.01_AntivirusText_1a11");
                if (VirusScanStatus != null)
                {
                    VirusScanStatus(this, new VirusScanEventArgs(ScanState.Error));
                }
                return;
            }
            else
            {
                // The report must be parsed before Cleanup deletes the folder that holds it.
                ParseScanResults();
                Cleanup();
            }

            if (VirusScanStatus != null)
            {
                VirusScanStatus(this, new VirusScanEventArgs(ScanState.Done));
            }
        }

        /// <summary>
        /// Only sets the flag; the running wait loop sees it within about 100 ms, kills the child
        /// and clears the flag.
        /// </summary>
        public void CancelScan()
        {
            _canceled = true;
        }


        /// <summary>
        /// Builds &lt;program files path&gt;&lt;scanner
        /// subfolder&gt;\log\&lt;_guid&gt;\scanreport.xml, so it reads the report of the scan that
        /// last set _guid.
        /// </summary>
        public void ParseScanResults() // local file
        {
            var curPath = new StringBuilder(VCUtilities.VCPathManager.VCProgramFilesPath);
            curPath.Append("HouseCall");
            curPath.Append("\\log\\");
            curPath.Append(_guid.ToString() + "\\");

            curPath.Append("scanreport.xml");
            var parser = new ResultsParser(curPath.ToString());

            _results.VirusCount = parser.NumVirusFound;
            // A count of 0 gives no fix command and the clean message, 1 gives the upsale command
            // and the singular message, and 3 is formatted into the plural template; a negative
            // count matches no branch, so message and command keep their old values.
            if (_results.VirusCount == 0)
            {
                _results.FixItemCommand = null;
                _results.LocalizedMessage = _localize.GetLocalizedResource<string>("RenteRex", "05.01_AntivirusText_1a8");
            }
            else if (_results.VirusCount == 1)
            {
                _results.FixItemCommand = UpsaleCommand();
                _results.LocalizedMessage = _localize.GetLocalizedResource<string>("RenteRex", "05.01_AntivirusText_1a2");
            }
            else if (_results.VirusCount > 1)
            {
                _results.FixItemCommand = UpsaleCommand();
                string fmt = _localize.GetLocalizedResource<string>("RenteRex", "05.01_AntivirusText_1a1");
                _results.LocalizedMessage = string.Format(fmt, _results.VirusCount);
            }
        }

        /// <summary>
        /// Shows a modal task dialog with Retry as the default and Cancel, and returns the
        /// TaskDialogResult as an int.
        /// </summary>
        public int ShowRetryDialog(string caption, string message)
        {
            TaskDialogResult result = TaskDialogResult.None;

            var td = new TaskDialog();
            td.OwnerWindowHandle = (IntPtr)0;
            // Not cancelable, so one of the two buttons ends the dialog.
            td.Cancelable = false;
            td.Caption = caption;
            td.Icon = TaskDialogStandardIcon.Information;
            td.Text = message;
            td.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            var retryButton = new TaskDialogButton("RetryButton", _localize.GetLocalizedResource<string>("RenteRex", "05.05_Button_2"));
            // Each button closes the dialog with its own result, which Show then returns.
            retryButton.Click += (sender, e) => td.Close(TaskDialogResult.Retry);
            retryButton.Default = true;
            td.Controls.Add(retryButton);

            var cancelButton = new TaskDialogButton("CancelButton", _localize.GetLocalizedResource<string>("RenteRex", "05.05_Button_3"));
            cancelButton.Default = false;
            cancelButton.Click += (sender, e) => td.Close(TaskDialogResult.Cancel);
            td.Controls.Add(cancelButton);

            result = td.Show();
            td = null;

            return (int) result;
        }

        #endregion

        #region Helper Command Methods

        private void OnUpsale()
        {
            // The browser launcher is resolved on every click rather than stored.
            ILaunchBrowser launcher = ApplicationService.GetInstanceOf<ILaunchBrowser>();
            launcher.LaunchBrowser(UpsaleURL);
        }

        private void OnExpired()
        {
        }

        private void OnActivate()
        {
        }

        #endregion

        #region Helper

        /// <summary>
        /// Each value is passed as the provider flag to WscGetSecurityProviderHealth.
        /// </summary>
        private enum WSCTest
        {
            FIREWALL = 0x00000001,
            ANTIVIRUS = 0x00000004,
            ANTISPYWARE = 0x00000008,
        }

        /// <summary>
        /// The first argument selects the provider type and the second receives its health value;
        /// the returned int is not read by this class.
        /// </summary>
        [DllImport("wscapi.dll")]
        public static extern int WscGetSecurityProviderHealth(int x, ref int y);

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true if the installed license is a full version.
        /// </summary>
        private bool IsFullVersion()
        {
            var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\UniClient\1700\LicensePlugin", false);
            if (key != null)
            {
                var snType = (string) key.GetValue("SN_TYPE");
                if (snType != null)
                {
                    if (snType.ToLowerInvariant() == "full")
                        return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Runs a command from the command line with a specified working directory
        /// (startup path) and command args. This function waits until the command
        /// has completed executing before returning. The return value for this
        /// function gives you back the return value of the program run.
        /// </summary>
        /// <param name="command">
        /// Full path of command (including filename and extension) to run.
        /// </param>
        /// <param name="cmdArgs">
        /// Command line arguments
        /// </param>
        /// <param name="startupPath">
        /// The starting path for the program (working directory).
        /// </param>
        /// <returns>
        /// The return value provided by the program that was run.
        ///
        /// -2 - The process was killed (canceled) by the user.
        /// -1 - An exception occured while running the process.
        /// 
        /// </returns>
        private int LaunchProgramWithReturnCode(string command, string cmdArgs, string startupPath)
        {
            int ret = 0;

            try
            {
                Process p = new Process();

                ProcessStartInfo ps = new ProcessStartInfo(command);

                // An empty startupPath falls back to the process's current directory.
                ps.WorkingDirectory = (startupPath == "") ? Directory.GetCurrentDirectory() : startupPath;
                ps.Arguments = cmdArgs;
                // Shell execute must be off for standard output redirection to work.
                ps.UseShellExecute = false;
                ps.RedirectStandardOutput = true;

                ps.CreateNoWindow = true;
                ps.WindowStyle = ProcessWindowStyle.Hidden;

                p.StartInfo = ps;


                // Changes the current directory of the whole process, and it is not restored
                // afterwards.
                Directory.SetCurrentDirectory(ps.WorkingDirectory);

                p.Start();

                var output = new StringBuilder();
                // The handler runs on thread-pool threads while the main thread waits, so appends
                // and the final read share a lock on the builder.
                p.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            lock (output)
                            {
                                output.AppendLine(e.Data);
                            }
                        }
                    };
                p.BeginOutputReadLine();

                bool killed = false;
                // Polls every 100 ms so a cancel is noticed while the child runs; after Kill, the
                // loop keeps waiting until the process has actually exited.
                while (!p.WaitForExit(100))
                {
                    if (_canceled)
                    {
                        p.Kill();
                        // Clearing the flag here keeps a handled cancel from killing the next
                        // launch.
                        _canceled = false;
                        killed = true;
                    }
                }

                // ExitCode is used only when the process ended on its own; a kill always reports
                // -2.
                ret = killed ? -2 : p.ExitCode;
                // Output is drained while the child runs; waiting again lets the last lines
                // arrive before they are stored.
                p.WaitForExit();
                lock (output)
                {
                    _lastOutput = output.ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Log("Exception in LaunchProgramWithReturnCode. Message: " + ex.Message, Category.Exception,
                            Priority.Medium);
                // Any failure, such as the command not starting, yields -1, and _lastOutput keeps
                // its previous value.
                ret = -1;
            }

            return ret;
        }


        private ProtectionState GetSecurityProviderHealth(WSCTest test)
        {
            // Seeded with -1 so a call that never writes the value maps to Error; 0 becomes On, 1
            // becomes Off, and anything else becomes Error.
            int result = -1;
            WscGetSecurityProviderHealth((int) test, ref result);
            switch (result)
            {
                case 0:
                    return ProtectionState.On;
                case 1:
                    return ProtectionState.Off;
                default:
                    return ProtectionState.Error;
            }
        }

        /// <summary>
        /// Deletes files, then immediate subfolders, then the GUID folder itself; Directory.Delete
        /// without recursion throws IOException on a non-empty subfolder, and that exception
        /// reaches StartVirusScan before Done is raised.
        /// </summary>
        private void Cleanup()
        {
            var curPath = new StringBuilder(VCUtilities.VCPathManager.VCProgramFilesPath);
            curPath.Append("HouseCall");
            curPath.Append("\\log\\");
            curPath.Append(_guid.ToString() + "\\");
            DeleteFiles(curPath.ToString());
            DeleteFolders(curPath.ToString());
            Directory.Delete(curPath.ToString());
        }

        private void DeleteFiles(string folder)
        {
            string[] files = Directory.GetFiles(folder);
            foreach (string f in files)
            {
                File.Delete(f);
            }
        }

        private void DeleteFolders(string folder)
        {
            string[] folders = Directory.GetDirectories(folder);
            foreach (string f in folders)
            {
                Directory.Delete(f);
            }
        }

        #endregion

        #region Data Members

        private ICommand _upsale;
        private ICommand _activate;
        private ICommand _renew;
        /// <summary>
        /// Names the log folder of the most recent scan and is read by both parsing and cleanup.
        /// </summary>
        private Guid _guid;
        private ILogger _logger;
        private ParseResults _results;
        /// <summary>
        /// Set by CancelScan, cleared by StartVirusScan and after a kill, and read by the wait
        /// loop.
        /// </summary>
        private bool _canceled;
        /// <summary>
        /// Standard output from the most recent successful launch, used only for logging.
        /// </summary>
        private string _lastOutput;
        private ILocalizationService _localize;

        #endregion
    }
}
