/*
 * Finds and installs patches through SelfHealClient in a mode taken from the first '+'-separated
 * part of the command line: silence, manual or clickOCC; any other non-empty value shuts the
 * application down. Silent mode reads the auto-install settings through AccFunctions and starts
 * the update from the constructor, exiting when there is nothing to do. The other modes show a
 * waiting box in SourceInitialized, fetch patches and check disk space on a BackgroundWorker after
 * ContentRendered, then run the manual flow with its prompts and a progress dialog. Progress is
 * published through VCCommonFunc.SetRegistryValue. The completion handler writes installed patches
 * to the report file and sets the installed count used as exit code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using SelfHeal;

using System.Runtime.InteropServices;
using System.ComponentModel;

using System.Xml.Xsl;
using System.IO;

using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;

using System.ComponentModel.Composition;
using MiteVelToolkit.Metrics;

namespace SelfHealUpdate
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {

        /// <summary>
        /// Silent mode is the default, so an empty first command-line part keeps it.
        /// </summary>
        private bool _silence = true;

        /// <summary>
        /// In clickOCC mode the worker skips the size and disk-space check, and DoSeulfHealInManual
        /// receives true, so no space warning or confirmation box is shown.
        /// </summary>
        private bool _clickOCC = false;
        /// <summary>
        /// Set for an unrecognised mode so the constructor does not start a silent update after
        /// shutdown was requested.
        /// </summary>
        private bool _shutdownRequested = false;
        /// <summary>
        /// Cleared only when free space on the system drive is below five times the total patch
        /// size.
        /// </summary>
        private bool _isSpaceEnough = true;
        /// <summary>
        /// Set only by updater_UpdatePatchesCompleted when at least one patch was installed; it
        /// selects the installed count as exit code.
        /// </summary>
        private bool _updateSucceed = false;
        /// <summary>
        /// Holds the number of patches found, then is replaced by the number installed once the
        /// update completes.
        /// </summary>
        private int _numUpdate =0;
        /// <summary>
        /// Percent and file name from the latest progress event, published to the registry by the
        /// polling thread in DoSeulfHealInManual.
        /// </summary>
        private int _percent = 0;
        private string _itemText = string.Empty;

        /// <summary>
        /// Sum in bytes of the sizes reported for every patch URL.
        /// </summary>
        private long _patchesTotalSize=0;

        SelfHeal.Patch[] _patchArray = null;
        /// <summary>
        /// Created in Window_SourceInitialized for the non-silent modes. The manual flow closes it
        /// before showing each new box, so that handler must have run first.
        /// </summary>
        private PELVOVANBox _vbox;

        private BackgroundWorker _LoadActionsBackgroundWorker = new BackgroundWorker();

        private const string REGISTRYVALUE_VERSION = "Version";
        /// <summary>
        /// Registry value names through which progress text and percent are published.
        /// </summary>
        private const string REGISTRYVALUE_PROGRESSBAR_TEXT = "PBText";
        private const string REGISTRYVALUE_PROGRESSBAR_PERCENT = "PBPercent";

        private VCCommonFunc _vccom = null;
        private AccFunctions _accFunc = new AccFunctions();


        /// <summary>
        /// Sets the explicit AppUserModelID that the shell uses to group this process's windows on
        /// the taskbar.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern IntPtr
            SetCurrentProcessExplicitAppUserModelID(
            [MarshalAs(UnmanagedType.LPWStr)]
             string AppID);

        /// <summary>
        /// Reports, in bytes, the free space available to the calling user on the given volume.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
        out ulong lpFreeBytesAvailable,
        out ulong lpTotalNumberOfBytes,
        out ulong lpTotalNumberOfFreeBytes);

        public Window1()
        {
            SetCurrentProcessExplicitAppUserModelID("Sony.MiteVel");
            _vccom = VCCommonFunc.Instance;

            //
            // only one instance is permitted
            //

            try
            {
                // The count includes this process, so more than one means another process with the
                // same name is running. A failure to list processes is treated the same way.
                int count = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
                if (count > 1)
                {
                    // Shutdown does not stop this constructor, so it returns here.
                    exit_application();
                    return;
                }
            }
            catch
            {
                exit_application();
                return;
            }

            InitializeComponent();

            // Runs after InitializeComponent and only sets mode flags or requests shutdown.
            GetCommandLine();

            // Silent mode starts the update from the constructor before the window is shown;
            // updater_UpdatePatchesCompleted exits later.
            if (_silence && !_shutdownRequested)
            {
                //
                // silence, check and update silently
                //
                DoSelfInSilence();
                // Zero covers auto-install turned off, no patches found and an exception before
                // the count was set. No completion handler will exit in those cases, so exit here.
                if (_numUpdate == 0)
                {
                    exit_application();
                }
            }
           
            
        }

        /// <summary>
        /// Runs only in manual and clickOCC modes and blocks on a modal box; any result other than
        /// -1 ends the application.
        /// </summary>
        void Window_SourceInitialized(object sender, EventArgs e)
        {
            //
            // wait for in/out sync to finish
            //
            if (!_silence)
            {
                string content = _vccom.ReadResourceValue("PELVOVANTextResource", "WaitingForInitialization");
                _vbox = new PELVOVANBox(content, (int)PELVOVANBox.PELVOVANButton.VB_OK);
                _vbox.ShowDialog();
                    //
                    // time to exit
                    //
                if (_vbox.GetResult() != -1)
                {
                    exit_application();
                }
            }
        }


        /// <summary>
        /// Publishes the starting percent and an empty item text before the background check
        /// begins.
        /// </summary>
        void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!_silence)
            {

                //
                // manual check
                //
                VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT, _percent.ToString());
                VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_TEXT, _itemText);

                _LoadActionsBackgroundWorker.DoWork += new DoWorkEventHandler(_LoadActionsBackgroundWorker_DoWork);
                _LoadActionsBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_LoadActionsBackgroundWorker_RunWorkerCompleted);
                _LoadActionsBackgroundWorker.RunWorkerAsync();


            }

        }

        /// <summary>
        /// Runs on a worker thread. An exception here, such as from a null patch array, is captured
        /// by BackgroundWorker, and RunWorkerCompleted still runs with whatever counts were already
        /// set.
        /// </summary>
        void _LoadActionsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SelfHealClient client = new SelfHealClient();
            client.SetLanguage(_vccom.LanguagePath, _vccom.CultureFolder);
            _patchArray = client.GetPatchesByPriority(Priority.NonCritical);
            _numUpdate = _patchArray.Length;

            // clickOCC mode skips the download-size and disk-space check, leaving _isSpaceEnough
            // true.
            if (_numUpdate > 0 && !_clickOCC)
            {
                AsyncWeb aWeb = new AsyncWeb();

                foreach (Patch p in _patchArray)
                {
                    _patchesTotalSize += aWeb.GetTotalSize(new Uri(p.UrlPath));
                }
                try
                {
                    ulong FreeBytesAvailable;
                    ulong TotalNumberOfBytes;
                    ulong TotalNumberOfFreeBytes;

                    FreeBytesAvailable = 0;
                    TotalNumberOfBytes = 0;
                    TotalNumberOfFreeBytes = 0;

                    System.Collections.IDictionary environmentVariables = Environment.GetEnvironmentVariables();

                    // Root of the system drive; for example "C:" becomes "C:\".
                    string systemDrive = environmentVariables["SystemDrive"].ToString() + "\\";
                    GetDiskFreeSpaceEx(systemDrive, out FreeBytesAvailable,
                        out TotalNumberOfBytes, out TotalNumberOfFreeBytes);

                    // Five times the total download must be free: patches totalling 40 MB need at
                    // least 200 MB.
                    if (FreeBytesAvailable < (ulong)(_patchesTotalSize * 5))
                    {
                        _isSpaceEnough = false;
                    }
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Raised on the UI thread after DoWork. The manual flow blocks here on its dialogs; only
        /// then is the exit code chosen, which is the installed count on success and 0 otherwise.
        /// </summary>
        void _LoadActionsBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DoSeulfHealInManual(_clickOCC);
            if (_updateSucceed)
            {
                exit_application(_numUpdate);
            }
            else
            {
                exit_application();
            }
        }
        /// <summary>
        /// Stores the code that App.App_Exit copies into the exit event, then asks the application
        /// to shut down. The caller keeps running after this returns, and any exception from
        /// Shutdown is swallowed.
        /// </summary>
        private void exit_application(int exitCode=0)
        {
            try
            {
                App.eixtCode = exitCode;
                System.Windows.Application.Current.Shutdown();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the first argument after the executable, or the executable path when there is none,
        /// and splits it on '+'. The first part picks the mode by case-sensitive match:
        /// "manual+en-US" selects manual, while App reads "en-US" from the same argument as the
        /// region folder.
        /// </summary>
        private void GetCommandLine()
        {
            string[] myArgs = Environment.GetCommandLineArgs();
            string strCmdLine = string.Empty;
            if (myArgs.Length == 1)
                strCmdLine = myArgs[0];
            else if (myArgs.Length > 1)
                strCmdLine = myArgs[1];

            string[] splitArgs = strCmdLine.Split('+');
            if (!string.IsNullOrEmpty(splitArgs[0]))
            {
                if (splitArgs[0] == "manual")
                {
                    _silence = false;
                    return;
                }
                if (splitArgs[0] == "clickOCC")
                {
                    _silence = false;
                    _clickOCC = true;
                    return;
                }
                if (splitArgs[0] == "silence")
                {
                    _silence = true;
                    return;
                }

                // Any other non-empty first part requests shutdown. The flag makes the constructor
                // skip the silent update, because the constructor keeps running after Shutdown.
                _shutdownRequested = true;
                exit_application();
            }
        }

        /// <summary>
        /// The true and false defaults apply when the settings file or an element is missing.
        /// Auto-install off leaves _numUpdate at 0, and critical-only narrows the search to
        /// Critical patches. An exception, including one from a malformed settings file, is logged;
        /// if it came before the count was set, the constructor exits.
        /// </summary>
        private void DoSelfInSilence()
        {

            Priority priority = Priority.NonCritical;
            //
            // In silence, start autoupdate by reading user setting early
            //
            SelfHealClient updater = new SelfHealClient();
            updater.SetLanguage(_vccom.LanguagePath, _vccom.CultureFolder);
            updater.UpdatePatchesCompleted += new SelfHealClient.AsyncCompletedEventHandler(updater_UpdatePatchesCompleted);
            try
            {

                //
                // read manual configuration file
                //

                bool enableAutoUpdate = true;
                bool criticalUpdatesOnly = false;

                _accFunc.IsAutoInstallUpdate(ref enableAutoUpdate, ref criticalUpdatesOnly);

                if (enableAutoUpdate)
                {
                    if (criticalUpdatesOnly)
                    {
                        priority = Priority.Critical;
                    }
                    Patch[] patchArray = updater.GetPatchesByPriority(priority);
                    _numUpdate = patchArray.Length;
                    if (patchArray.Length > 0)
                    {
                        // updater_UpdatePatchesCompleted, hooked above, handles the completion of
                        // this silent run.
                        updater.UpdatePatchesAsync(patchArray);
                    }
                }

            }
            catch (Exception ex)
            {
                MetricsController.LogException(ex, "SelfHeal", "TimerSelfHealException");
            }

        }

        /// <summary>
        /// The silence parameter receives _clickOCC, so true here means clickOCC mode with no space
        /// warning or confirmation. With patches and enough space the user confirms, then
        /// installation runs on a background thread while the progress dialog blocks the UI thread.
        /// </summary>
        private void DoSeulfHealInManual(bool silence)
        {

            _updateSucceed = false;

            //
            // new updater object
            //
            SelfHealClient updater = new SelfHealClient();
            updater.SetLanguage(_vccom.LanguagePath, _vccom.CultureFolder);
            updater.UpdateProgressChanged += new SelfHealClient.UpdateProgressChangedEventHandler(updater_UpdateProgressChanged);
            updater.UpdatePatchesCompleted += new SelfHealClient.AsyncCompletedEventHandler(updater_UpdatePatchesCompleted);

            VAIOPB pb = new VAIOPB();

            VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_TEXT, _vccom.ReadResourceValue("PELVOVANResource", "Checking") + " " + _vccom.ReadResourceValue("PELVOVANResource", "SelfHealName"));


            // _patchArray stays null when DoWork failed before fetching; _numUpdate then keeps its
            // earlier value.
            if (_patchArray != null)
            {
                _numUpdate = _patchArray.Length;
            }
            
            if (_numUpdate > 0 && !silence)
            {
                // Too little space shows a message with the needed size and returns without
                // installing.
                if (!_isSpaceEnough)
                {
                    CultureInfo culture = null;
                    if (!string.IsNullOrEmpty(_vccom.CultureFolder))
                    {
                        try
                        {
                            culture = CultureInfo.CreateSpecificCulture(_vccom.CultureFolder);
                        }
                        catch { }
                    }

                    string temp = _vccom.ReadResourceValue("PELVOVANResource", "HDDSpaceNotEnoughCompleteTask");
                    // Five times the total in megabytes, rounded to two places, plus 0.01. For
                    // example, 10,485,760 bytes gives 52,428,800, which is 50.00 MB and is shown
                    // as 50.01MB.
                    decimal patchTotalSize = Math.Round((decimal)(5 * _patchesTotalSize) / (1024 * 1024), 2) + (decimal).01;
                    // The culture stays null when the culture folder is empty or not a known
                    // culture name; the number is then formatted with the current culture.
                    string content = String.Format(temp, (patchTotalSize.ToString(culture) + "MB"));

                    if (Visibility == System.Windows.Visibility.Visible)
                        Visibility = System.Windows.Visibility.Collapsed;

                    // Closes the waiting box from SourceInitialized before replacing it with the
                    // next one.
                    _vbox.Close();
                    _vbox = new PELVOVANBox(content, (int)PELVOVANBox.PELVOVANButton.VB_OK);
                    _vbox.ShowDialog();
                    return;

                }
                else
                {                   
                    if (Visibility == System.Windows.Visibility.Visible)
                        Visibility = System.Windows.Visibility.Collapsed;

                    _vbox.Close();

                    _vbox = new PELVOVANBox(_numUpdate + " " + _vccom.ReadResourceValue("PELVOVANResource", "PatchAvailable"),
                        _vccom.ReadResourceValue("PELVOVANResource", "SelfHealPatches1") + " " + _numUpdate + " " + _vccom.ReadResourceValue("PELVOVANResource", "SelfHealPatches2"));
                    _vbox.ShowDialog();
                    // A result of 0 ends the manual flow without installing; other results go on
                    // to the update.
                    if (_vbox.GetResult() == 0)
                    {
                        return;
                    }
                }
                
            }
            else if (_numUpdate > 0)
            {
                if (silence)
                {
                    //To avoid system tray icon lasted when clicking no after the user is asked whether to install the critical update
                    if (Visibility == System.Windows.Visibility.Visible)
                        Visibility = System.Windows.Visibility.Collapsed;

                    _vbox.Close();
                }
            }
            MetricsController.LogItem("SelfHeal", "ItemsFound", _numUpdate.ToString());
            if (_numUpdate > 0)
            {
                // Runs off the UI thread. It starts the update, then every 2 seconds publishes
                // progress until the status leaves StatusUpdating or the progress dialog's cancel
                // trigger is set, which cancels the update. It then publishes 100, waits a second
                // and closes the dialog through the Dispatcher, because the dialog belongs to the
                // UI thread.
                ThreadStart update = delegate()
                {
                    updater.UpdatePatchesAsync(_patchArray);
                    while (updater.CurrentStatus == StatusTag.StatusUpdating)
                    {
                        VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_TEXT, _vccom.ReadResourceValue("PELVOVANResource", "DLSelfHealPatches") + " (" + _itemText + ")");
                        VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT, _percent.ToString());

                        if (pb.CancelTrigger)
                        {
                            updater.CancelAsync();
                            break;
                        }

                        Thread.Sleep(2*1000);
                    }
                    VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT, "100");

                    Thread.Sleep(1 * 1000);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Procedure(pb.Close));
                };
                Thread thread = new Thread(update);
                // A background thread does not keep the process alive once the application shuts
                // down.
                thread.IsBackground = true;
                thread.Start();

                if (Visibility == System.Windows.Visibility.Visible)
                    Visibility = System.Windows.Visibility.Collapsed;

                // Blocks until the polling thread closes the dialog; its nested message loop still
                // runs the queued pb.Close.
                pb.ShowDialog();
            }
            else if (!silence)
            {
                if (_numUpdate == -2)
                {
                    //Checkupdate failed

                    if (Visibility == System.Windows.Visibility.Visible)
                        Visibility = System.Windows.Visibility.Collapsed;

                    VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT, "100");
                    _vbox.Close();
                    _vbox = new PELVOVANBox(_vccom.ReadResourceValue("PELVOVANResource", "UnableCheckUpdatesTryLater"), (int)PELVOVANBox.PELVOVANButton.VB_OK);
                    _vbox.ShowDialog();
                }
                else
                {
                    if (Visibility == System.Windows.Visibility.Visible)
                        Visibility = System.Windows.Visibility.Collapsed;

                    VCCommonFunc.SetRegistryValue(REGISTRYVALUE_PROGRESSBAR_PERCENT, "100");
                    _vbox.Close();
                    // Nothing was found outside clickOCC mode, so the user is told there are no
                    // patches.
                    _vbox = new PELVOVANBox(_vccom.ReadResourceValue("PELVOVANResource", "NoSelfHealPatches"), (int)PELVOVANBox.PELVOVANButton.VB_OK);
                    _vbox.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Handles completion for both silent and manual runs. In silent mode, a status other than
        /// StatusFinished requests shutdown, but the method continues and still records any
        /// installed patches.
        /// </summary>
        private void updater_UpdatePatchesCompleted(object sender, AsyncUpdatedEventArgs e)
        {
            Patch[] installedPatchArray = null;
            int successNum = e.SuccessNum;
            installedPatchArray = e.InstalledPatchesList;

            if (!e.UpdateStatus.Equals(StatusTag.StatusFinished))
            {
                if (_silence)
                {
                    exit_application();
                }
            }
            if (installedPatchArray != null)
            {
                List<SoftwareData> patchList = new List<SoftwareData>();

                // Each installed patch is logged to metrics and becomes one history entry dated
                // now.
                foreach (Patch p in installedPatchArray)
                {
                    MetricsController.LogItem("SelfHeal", "InstalledPatch", p.FileName);
                    SoftwareDataGroup group = SoftwareDataGroup.Other;
                    // In the history, Critical patches are grouped as Critical and all others as
                    // Other, the groups the history reads back.
                    if (p.PatchPriority.Equals("Critical"))
                    {
                        group = SoftwareDataGroup.Critical;
                    }
                    patchList.Add(new SoftwareData()
                    {
                        Category = HistoryCategory.None,
                        Group = group,
                        InstalledMethod = SoftwareDataMethod.SelfHeal,
                        Name = p.Title,
                        Description = p.Title,
                        LinkText = "Learn More",
                        Installed = DateTime.Now,
                        Status = string.Empty,
                        ErrorCode = string.Empty
                    });
                }
                try
                {
                    // The installed count replaces the found count, so exit codes report installed
                    // patches.
                    if (installedPatchArray.Length > 0)
                    {
                        _updateSucceed = true;
                        _numUpdate = installedPatchArray.Length;

                        SelfHealClient client = new SelfHealClient();
                        client.SetLanguage(_vccom.LanguagePath, _vccom.CultureFolder);
                        // The report folder is created if it is missing. An existing report is
                        // appended to; otherwise a new one is written. Failures here are swallowed
                        // after _updateSucceed is already set.
                        if (!Directory.Exists(VCPathManager.SelfHealFolderPath))
                        {
                            Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
                        }
                        if (File.Exists(VCPathManager.AllSelfhealReportFilePath))
                        {
                            client.AppendResultToXml(patchList, VCPathManager.AllSelfhealReportFilePath);
                        }
                        else
                        {
                            client.CreateXMLToSaveResult(patchList, VCPathManager.AllSelfhealReportFilePath);
                        }
                        if (this._silence)
                        {
                            exit_application();
                        }
                    }
                    else if (this._silence)
                    {
                        exit_application();
                    }
                }
                catch { }
            }
            else if (this._silence)
            {
                exit_application();
            }
        }

        private void updater_UpdateProgressChanged(object sender, UpdatedProgressChangedEventArgs e)
        {
            // The percentage is truncated to an int. The item text keeps its last value when the
            // event has no patch.
            _percent = (int)e.ProgressPercentage;
            if (e.UpatePatch != null)
            {
                _itemText = e.UpatePatch.FileName;
            }
        }

        /// <summary>
        /// Lets pb.Close be queued on the Dispatcher from the polling thread.
        /// </summary>
        protected delegate void Procedure();

        public enum AutoInstallOption
        {
            None,
            CriticalOption,
            NormalOption
        }

        /// <summary>
        /// HWND_TOP with SWP_NOSIZE and SWP_NOMOVE only changes the z-order, bringing this window
        /// to the top without moving or resizing it.
        /// </summary>
        public void logingroupchat()
        {
            WindowInteropHelper _wndHelper = new WindowInteropHelper(this);
            int windowHandle = _wndHelper.Handle.ToInt32();

            IntPtr HWND_TOP = new IntPtr(0);
            uint SWP_NOSIZE = 0x0001;
            uint SWP_NOMOVE = 0x0002;
            AccFunctions.SetWindowPos(_wndHelper.Handle, HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            exit_application();
        }

        /// <summary>
        /// The property is null on first use, so renderWithSoftware does the video card check, and
        /// its result is stored back for later windows. Any exception is ignored and rendering
        /// stays as it was.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AccFunctions _accMethod = new AccFunctions();
                System.Windows.Application.Current.Properties["renderSWOption"] = _accMethod.renderWithSoftware(this, System.Windows.Application.Current.Properties["renderSWOption"]);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Environment.Exit ends the process at once, with the installed count after a successful
        /// update or 0 otherwise.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_updateSucceed)
            {
                System.Environment.Exit(_numUpdate);
            }
            else
            {
                System.Environment.Exit(0);
            }
        }
    }
}
