/*
 * Runs a three-stage wizard that analyzes and then optimizes the machine's fixed drives, showing
 * per-drive results and a shared progress bar. The view model registers itself as the optimizer's
 * LocalCallback. Work runs on a background task that holds the SharedMediaFunctions lock and
 * starts one drive at a time. After each start it blocks on _completionEvent until
 * OnAnalyzeComplete or OnOptimizeComplete sets it. Those callbacks parse the result XML into the
 * matching ProgramOptimationInfo entry. The background loop, the callbacks and the cancel handlers
 * share _currDrive, _cancelled and _completionEvent, so a cancel stops the loop once the waiting
 * drive's completion releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;
using PremiumToolsPL.Model;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.ProgressBar;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.App;
using MiteVel.Utilities;
using System.Xml;
using System.Windows;
using System.Xml.Linq;
using PELVOVANIntegrations.Tools;
using System.Windows.Media.Imaging;

namespace PremiumToolsPL.ViewModel
{
	/// <summary>
	/// ProgramOptimizerViewModel
	/// </summary>  
	[Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class ProgramOptimizerViewModel : BaseViewModel, IProgramOptimizerCallBack
    {
	    #region Private Fileds

        /// <summary>
        /// 1073741824 is 1024 * 1024 * 1024; byte counts from DriveInfo and the result XML are
        /// divided by it, so every size stored on a drive entry is in the same unit.
        /// </summary>
        private const int Gigabytes = 1073741824;
        /// <summary>
        /// The localization service
        /// </summary>
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Resolved in the constructor rather than imported; its callbacks come back to this
        /// instance because LocalCallback is set to this.
        /// </summary>
        private readonly IProgramOptimizer _programOptimizer;
        /// <summary>
        /// flag to show is cancelled or not.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// is cancelled flag to wait analyze callback
        /// </summary>
        private readonly AutoResetEvent _completionEvent = new AutoResetEvent(false);
        /// <summary>
        /// Shared progress bar, also driven by the optimizer callbacks; the two Init methods
        /// reconfigure it before each drive starts.
        /// </summary>
        private readonly IProgressData _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>() ;
        /// <summary>
        /// Current Drive
        /// </summary>
        private ProgramOptimationInfo _currDrive;

        private string _filterPluginDescription;
        /// <summary>
        /// Backing list for LocalDriveInfo; built once in the constructor, and every lookup by
        /// drive letter in the callbacks searches it.
        /// </summary>
        private List<ProgramOptimationInfo> _localDriveInfo;
        private ILogger _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
        /// <summary>
        /// Snapshot taken only in the constructor; the Stage setter reads it so that returning to
        /// stage 3 during a running optimization does not start a second one.
        /// </summary>
        private bool _isOptimizing;
        private bool _isAnalyzing;
        private string _optStatus;
        private int _stage;
        /// <summary>
        /// Defaults to true, so junk deletion is requested unless the user clears it; sent to the
        /// optimizer as the "DeleteJunkFiles" parameter.
        /// </summary>
        private bool _deleteJunk = true;
        
        /// <summary>
        /// Filled by MEF import after construction, so it is not available inside the constructor.
        /// </summary>
        [Import]
        private IIoloCommon _talneniaCommon;
        [Import]
        private ILaunchBrowser _launchBrowser;

        /// <summary>
        /// Held in a field so the dialog's button click handlers can close it with their own
        /// result.
        /// </summary>
        private TaskDialog _taskDialog;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// MEF builds one shared instance; the constructor restores the wizard state if the
        /// optimizer is already running when the view is created.
        /// </summary>
        [ImportingConstructor]
        public ProgramOptimizerViewModel(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
            // Set before LocalDriveInfo and _programOptimizer exist; this is fine because stage 1
            // only changes the description text.
            Stage = 1;
            FilterPluginTitle = GetString("08.53_NavBar_A"); 

            // Refresh is disabled while any drive is being analyzed or optimized.
            RefreshCmd = new DelegateCommand(
                () => AnalyzeAllDrives(),
                _ => LocalDriveInfo.Count(di=> di.BeingActedOn) == 0);

            // Next is enabled only when no drive is busy, no other function holds the
            // SharedMediaFunctions lock and at least one drive is selected; moving from 2 to 3
            // starts optimization through the Stage setter.
            NextCmd = new DelegateCommand(
              () => Stage+=1,
              _ => LocalDriveInfo.Count(di => di.BeingActedOn) == 0 &&    //Need to disable the next button till done with analyze   
                  !AppCore.StateManager.IsLocked(LockType.SharedMediaFunctions) && 
                  LocalDriveInfo.Count(di => di.IsSelected)>0);

            // Back has no lower bound of its own; it is only blocked while a drive is busy.
            BackCmd = new DelegateCommand(
              () => Stage -= 1,
              _ => LocalDriveInfo.Count(di => di.BeingActedOn) == 0);

            _programOptimizer = AppCore.ApplicationService.GetInstanceOf<IProgramOptimizer>();
            // From here on progress, completion and image callbacks arrive at this instance,
            // possibly on a non-UI thread.
            _programOptimizer.LocalCallback = this;

            LocalDriveInfo = GetLocalDrives();

            // Both flags must be read before Stage is set below, because the stage 3 setter checks
            // _isOptimizing to avoid starting a new run.
            _isOptimizing = _programOptimizer.IsOptimizing();
            _isAnalyzing = _programOptimizer.IsAnalyzing();
            if(_isOptimizing)
            {
                string drive = _programOptimizer.GetCurrentDrive();
                // drive[0] is the drive letter the optimizer reports; it is matched against each
                // entry's Drive character to restore which drive is in progress.
                _currDrive = LocalDriveInfo.First(d => d.Drive == drive[0]);
                _currDrive.BeingActedOn = true;
                _currDrive.IsSelected = true;
                InitOptimizeProgressBar();
                _progress.IsVisible = true;
                // Because _isOptimizing is true, this jumps straight to stage 3 and only updates
                // the description.
                Stage = 3;
                OptStatus = GetString("05.58_ProcessName_2a");
            }
            else
            {
                Stage = 1;
                if (_isAnalyzing)
                {
                    // An analysis already in progress keeps stage 1 and only brings the analysis
                    // progress bar back.
                    InitAnalysisProgressBar();
                    _progress.IsVisible = true;
                }
            }
        }

        #endregion

        #region Public Fields

        #region Commands

        /// <summary>
        /// command for refresh ui data
        /// </summary>
        public DelegateCommand RefreshCmd { get; set; }

        /// <summary>
        /// command for Next command
        /// </summary>
        public DelegateCommand NextCmd { get; set; }

        /// <summary>
        /// command for Back command
        /// </summary>
        public DelegateCommand BackCmd { get; set; }

        #endregion
        
        #endregion

        #region Public Properties

        public string FilterPluginTitle { get; set; }

        /// <summary>
        /// flag to show wether it's running
        /// </summary>
        public bool IsRunning
        {
            // Derived on each read, so it reflects the BeingActedOn flags set by the loops and
            // cleared by the callbacks and cancel handlers.
            get { return LocalDriveInfo.Any(d => d.BeingActedOn); }
        }

        public string OptStatus
        {
            get { return _optStatus; }
            set { Set("OptStatus", ref _optStatus, value); }
        }

        /// <summary>
        /// Filter Plugin Description
        /// </summary>
        public string FilterPluginDescription
        {
            get { return _filterPluginDescription; }
            set { Set("FilterPluginDescription", ref _filterPluginDescription, value); }
        }

        /// <summary>
        /// Read by the optimize loop only after all selected drives finish without a cancel, and
        /// then the machine is shut down.
        /// </summary>
        public bool Shutdown { get; set; }

        /// <summary>
        /// Sent as the "deep" optimize parameter and also chooses which description the optimize
        /// progress bar shows.
        /// </summary>
        public bool DeepOption { get; set; }

        /// <summary>
        /// Plain setter with no change notification, unlike OptStatus.
        /// </summary>
        public bool DeleteJunk
        {
            get { return _deleteJunk; }
            set { _deleteJunk = value; }
        }

        /// <summary>
        /// the stage for visible panel
        /// </summary>
        public int Stage
        {
            get { return _stage; }
            set
            {
                // Side effects run before the new value is stored, so in case 3
                // OptimizeSelectedDrives starts while Stage still reports the old value; values
                // outside 1 to 3 are stored without changing the description.
                switch (value)
                {
                    case 1:
                        FilterPluginDescription = GetString("08.53_InstructionalText_C1");
                        break;
                    case 2:
                        FilterPluginDescription = GetString("08.54_InstructionalText_C1");
                        break;
                    case 3:
                        if (!_isOptimizing)
                            OptimizeSelectedDrives();
                        FilterPluginDescription = GetString("08.55_InstructionalText_C1");
                        break;
                }
                Set("Stage", ref _stage, value);
            }
        }

        /// <summary>
        /// local provider list 
        /// </summary>
        public List<ProgramOptimationInfo> LocalDriveInfo
        {
            get { return _localDriveInfo; }
            set { Set("LocalDriveInfo", ref _localDriveInfo, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clamps the tool's percent to at most 100 and mirrors it on the current drive as a
        /// fraction, for example 73 becomes 0.73.
        /// </summary>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            _progress.Progress = Math.Min(100, percent);
            _currDrive.PercentComplete = _progress.Progress / 100f;
        }

        public void OnAnalyzeComplete(string result)
        {
            // Read before the event is set, since the released worker moves _currDrive on.
            var currDrive = _currDrive;
            // Releases the background loop waiting in AnalyzeAllDrives; the parsing below then
            // works on the captured drive or the one found by letter, not on _currDrive.
            _completionEvent.Set();
            XElement el;
            try
            {
                // Only the summary element is used; if the result cannot be parsed, the drive
                // captured above is marked idle and the commands are refreshed so Refresh and Next
                // can enable again.
                el = XElement.Parse(result).Element("summary");
            }
            catch (Exception)
            {
                if (currDrive != null)
                    currDrive.BeingActedOn = false;
                OnRefreshCommandsRequested();
                return;
            }
            // Single requires exactly one entry whose Drive equals the first character of
            // volume_letter.
            var drive = LocalDriveInfo.Where(d => d.Drive == el.Attribute("volume_letter").Value[0]).Single();
            drive.BeingActedOn = false;
            drive.MisalignedFiles = int.Parse(el.Attribute("misaligned_files_count").Value);    
            // Byte counts are divided by Gigabytes to match the unit of TotalSize from
            // GetLocalDrives.
            drive.MisalignedFilesSize = float.Parse(el.Attribute("misaligned_files_size").Value) / Gigabytes; 
            // Percent attributes become fractions, for example entropy_pct "12.5" gives 0.125.
            drive.Entropy = (float.Parse(el.Attribute("entropy_pct").Value)/100);   
            drive.Fragmentation = float.Parse(el.Attribute("fragmentation_pct").Value)/100;
            drive.FreeSpace = float.Parse(el.Attribute("volume_free_space").Value) / Gigabytes;  
            // Both values are in the same unit, so 50 free of 200 total gives 0.25.
            drive.PercentFree = drive.FreeSpace / drive.TotalSize;
            drive.FragmentedFileCount = int.Parse(el.Attribute("fragmented_files_count").Value);    
            drive.FragmentedFileSize = double.Parse(el.Attribute("fragmented_files_size").Value) / Gigabytes;
            // Clearing BeingActedOn changes the CanExecute results of all three commands, so they
            // are asked to re-evaluate.
            OnRefreshCommandsRequested();
        }



        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {

        }

        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            // Hides the shared progress bar when the tool finishes and sets InOCC back to true, as
            // the cancel handlers do.
            _progress.IsVisible = false;
            _progress.InOCC = true;
        }

        /// <summary>
        /// Shows the information dialog about the failed optimization and reports whether it closed
        /// with any result other than Ok.
        /// </summary>
        private bool IsPopupContactTalneniaDialog()
        {
            bool isOpenInBrowser = false;
            TaskDialogResult dialogResults = TaskDialogResult.None;
            // The dialog is built and shown inside the delegate so that it runs on the UI thread.
            Action a = delegate
            {
                #region task Dialog

                _taskDialog = new TaskDialog();
                var btnOpenInBrowser =
                    new TaskDialogButton("btnOpenInBrowser", _localizationService.GetLocalizedResource<string>("", "09.02_URLbar_B1"));
                btnOpenInBrowser.Click += btnOpenInBrowser_click;
                _taskDialog.Controls.Add(btnOpenInBrowser);

                var btnOk =
                    new TaskDialogButton("btnOk", _localizationService.GetLocalizedResource<string>("", "01.6.02_Button_3"));
                btnOk.Click += btnOk_click;
                _taskDialog.Controls.Add(btnOk);

                // The main window is the owner so the dialog stays above the application.
                _taskDialog.OwnerWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                _taskDialog.InstructionText = string.Empty;
                _taskDialog.Caption = _localizationService.GetLocalizedResource<string>("", "02.00_Logo_A");
                _taskDialog.Icon = TaskDialogStandardIcon.Information;
                _taskDialog.Text = _localizationService.GetLocalizedResource<string>("", "01.5.11_OptimizationFailed_10");
                _taskDialog.StartupLocation = TaskDialogStartupLocation.CenterScreen;

                //show popup
                dialogResults = _taskDialog.Show();
                #endregion
            };
            // Invoke is synchronous, so dialogResults holds the dialog's result once this returns.
            AppCore.UIDispatcher.Invoke(a, System.Windows.Threading.DispatcherPriority.Normal);

            // The browser button closes with Yes, and closing the dialog in another way gives a
            // result that is not Ok, so only the Ok button yields false.
            if (dialogResults != TaskDialogResult.Ok)
            {
                isOpenInBrowser = true;
            }
            return isOpenInBrowser;
        }


        /// <summary>
        /// Closes the dialog first, then opens the license page only if IsConnectionAllowed permits
        /// a connection.
        /// </summary>
        private void btnOpenInBrowser_click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
                _taskDialog.Close(TaskDialogResult.Yes);

            //App core is loaded?
            if (_launchBrowser == null)
            {
                // Falls back to the application service when the MEF import has not supplied a
                // launcher.
                _launchBrowser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
            }

            if (_launchBrowser.IsConnectionAllowed(true, true))
            {
                _talneniaCommon.DisplayUpsellOrLicenseMaintenancePage(_talneniaCommon.IoloStatus, IoloLicenseSource.OCC);
            }
        }

        private void btnOk_click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
                _taskDialog.Close(TaskDialogResult.Ok);
        }

        /// <summary>
        /// Handles optimize completion: the result is read from a file the optimizer leaves in the
        /// program data folder, and its absence is treated as a failed run.
        /// </summary>
        public void OnOptimizeComplete(string result)
        {
            var doc = new XmlDocument();
            try
            {
                const string optimizeEndFileName = "OptimizeResult.xml";
                string filePath = MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + optimizeEndFileName;
                // When the file exists, its contents replace the result argument and the file is
                // deleted; the event is set first so the optimize loop can move on to the next
                // drive.
                if ((System.IO.File.Exists(filePath)))
                {
                    _completionEvent.Set();
                    doc.Load(filePath);
                    result = doc.InnerXml;
                    System.IO.File.Delete(filePath);
                }
                else
                {
                    // With no result file the run is cancelled, which sets _cancelled so the loop
                    // stops after this drive, and the license status is refreshed before the loop
                    // is released.
                    CancelOptimize(null, null);

                    IoloLicenseStatus licenseStatus = default(IoloLicenseStatus);
                    int trialExpirationDate = 0;
                    string productPartName = string.Empty;
                    string genericName = string.Empty;
                    _talneniaCommon.RefreshLicenseStatus(out licenseStatus, out trialExpirationDate, out productPartName, out genericName, true);
                    // The dialog is shown only when the refreshed status is LicensedTrialExpired;
                    // Invoke blocks this callback until the user closes the dialog.
                    if (licenseStatus == IoloLicenseStatus.LicensedTrialExpired)
                    {
                        IsPopupContactTalneniaDialog();
                    }
                   
                    // Set after the dialog, so the waiting loop resumes only after the user has
                    // answered it.
                    _completionEvent.Set();
                }
            }
            catch (Exception)
            {
            }
            // In the no-file path result is still the argument passed in, so a non-empty argument
            // is parsed below.
            if (!string.IsNullOrEmpty(result))
            {
                var el = XElement.Parse(result).Element("summary");

                var drive = LocalDriveInfo.Where(d => d.Drive == el.Attribute("volume_letter").Value[0]).Single();
                drive.BeingActedOn = false;
                drive.FilesDefragmented = int.Parse(el.Attribute("files_defragmented").Value);  
                drive.FilesMoved = int.Parse(el.Attribute("files_moved").Value); 
                drive.FileFragmentsEliminated = int.Parse(el.Attribute("file_fragments_eliminated").Value);  
                // Recomputed from the stored FreeSpace and TotalSize; the optimize summary used
                // here has no free-space attribute.
                drive.PercentFree = (float)drive.FreeSpace / (float)drive.TotalSize;

                List<FragmentedFileInfo> fragmentedFileList = null;               
                XElement fragmented_files = XElement.Parse(result).Element("fragmented_files");  

                if (fragmented_files != null)
                {
                    if (fragmented_files.HasElements == true)
                    {
                        fragmentedFileList = new List<FragmentedFileInfo>();
                        foreach (XElement elem in fragmented_files.Elements())
                        {                           
                            FragmentedFileInfo frag = new FragmentedFileInfo();
                            // The size attribute divided by 100 is the value shown in the KB, MB
                            // or GB branch; for example 204800 gives 2048, which is not below
                            // 1024, so it is shown as 2048 / 1024 = "2.00 MB".
                            var sizeKB = double.Parse(elem.Attribute("size").Value) / 100;
                            if(sizeKB < 1024)
                            {
                                frag.Size = string.Format("{0:f2}", sizeKB) + " KB";
                            }
                            else if(sizeKB < (1024 * 1024))
                            {
                                frag.Size = string.Format("{0:f2}", (sizeKB / 1024)) + " MB";
                            }
                            else if (sizeKB >= (1024 * 1024))
                            {
                                frag.Size = string.Format("{0:f2}", (sizeKB / 1024 / 1024)) + " GB";
                            }
                            frag.Fragments = int.Parse(elem.Attribute("fragments").Value);
                            frag.FragmentPercentage = elem.Attribute("frag_pct").Value + "%";
                            // Only the child elements named folder, file_name and file_type are
                            // copied; any other child is ignored.
                            if (elem.Elements().Count() > 0)
                            {
                                foreach (XElement fragmentedfileElem in elem.Elements().ToArray())
                                {
                                    if (fragmentedfileElem.Name.ToString().Equals("folder"))
                                    {
                                        frag.Folder = fragmentedfileElem.Value;
                                    }
                                    else if (fragmentedfileElem.Name.ToString().Equals("file_name"))
                                    {
                                        frag.Filename = fragmentedfileElem.Value;
                                    }
                                    else if (fragmentedfileElem.Name.ToString().Equals("file_type"))
                                    {
                                        frag.Type = fragmentedfileElem.Value;
                                    }
                                }
                            }                                                          
                            fragmentedFileList.Add(frag);                            
                        }
                    }
                }
                // When fragmented_files is missing or empty, the drive keeps whatever
                // FragmentedFilesInfo list it already had.
                if (fragmentedFileList != null)
                    drive.FragmentedFilesInfo = fragmentedFileList;                  
            }

            else
            {
                // An empty result is only logged; the drive keeps BeingActedOn until a cancel
                // clears it.
                _logger.Log("Talnenia returned empty response xml on optimize complete", Category.Info, Priority.Medium);
            }
            OnRefreshCommandsRequested();
        }


        /// <summary>
        /// Decodes the bitmap bytes the optimizer sends for a drive and stores the image on the
        /// entry whose Drive matches the volume byte.
        /// </summary>
        public void OnImageChanged(byte volume, byte[] bitmap)
        {

            var drive = LocalDriveInfo.Where(d => d.Drive == volume).Single();
            var imageSource = new BitmapImage();
            using (var bm = new System.IO.MemoryStream(bitmap, false))
            {
                imageSource.BeginInit();
                imageSource.StreamSource = bm;
                imageSource.EndInit();
                // A frozen BitmapImage can be used on the UI thread even though this callback may
                // run on another thread.
                imageSource.Freeze();
                drive.EntropyImage = imageSource;
            }
        }

        public void OnImageComplete(byte volume, string data)
        {
        }

	    #endregion

        #region Private Methods

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>string</returns>
        private string GetString(string id)
        {
            // Every string here comes from the "PremiumTools" resource set; ToString turns the
            // returned object into text.
            return ((object)_localizationService.GetLocalizedResource("PremiumTools", id)).ToString();
        }
        
        /// <summary>
        /// Gets the local drives.
        /// </summary>
        /// <returns></returns>
        private List<ProgramOptimationInfo> GetLocalDrives()
        {
            // Any failure while listing the drives returns this list empty, so the wizard shows no
            // drives.
            List<ProgramOptimationInfo> driveInfo = new List<ProgramOptimationInfo>();
            ProgramOptimationInfo p = null;
            string[] drives;
            try
            {
                drives = Directory.GetLogicalDrives();
            }
            catch (UnauthorizedAccessException ue)
            {
                _logger.Log(ue.Message, Category.Warn, Priority.Low); 
                return driveInfo;
            } 
            catch (IOException ioe)
            {
                _logger.Log(ioe.Message, Category.Warn, Priority.Low); 
                return driveInfo;
            } 
            catch (Exception e)
            { 
                _logger.Log(e.Message, Category.Warn, Priority.Low); 
                return driveInfo;
            }

            foreach (string s in drives)
            {
                DriveInfo c = new DriveInfo(s);
                // Only fixed drives that report ready are listed, so removable, network and
                // unready drives are left out.
                if (c.DriveType == DriveType.Fixed && c.IsReady == true)
                {
                    try
                    {
                        // The entry is added only after all of its sizes are read, so a drive
                        // whose size query throws is logged and skipped rather than added
                        // half-filled.
                        p = new ProgramOptimationInfo();
                        p.Drive = c.Name[0];
                        p.FreeSpace = c.AvailableFreeSpace / (float)Gigabytes;
                        p.TotalSize = c.TotalSize / (float)Gigabytes;
                        // Computed from raw bytes, for example 100 GB free of 400 GB gives 0.25.
                        p.PercentFree = (float)c.AvailableFreeSpace / (float)c.TotalSize;
                        driveInfo.Add(p);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        _logger.Log(uae.Message, Category.Warn, Priority.Low); 
                    }
                    catch (IOException ioe)
                    {
                        _logger.Log(ioe.Message, Category.Warn, Priority.Low);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex.Message, Category.Warn, Priority.Low); 
                    }
                }
            }
            return driveInfo;
        }

        /// <summary>
        /// Starts analysis of one drive without waiting; the result arrives through
        /// OnAnalyzeComplete.
        /// </summary>
        public void AnalyzeDrive(char drive)
        {
            InitAnalysisProgressBar();
            _programOptimizer.StartAnalyze(drive, null);
        }

        private void InitAnalysisProgressBar()
        {
            var progressBarCaption = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_Heading_1");
            var progressBarActionArea = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_ProcessName_2a");

            _progress.EnableCancelButton = true;
            _progress.Title = progressBarCaption;
            _progress.IsIndeterminateProgress = true;
            _progress.ToolBranding = ((ICommonTool)_programOptimizer).ToolBranding;
            _progress.IsVisible = true;
            _progress.Description = progressBarActionArea;
            _progress.InOCC = false;
            // Cancel on the shared progress bar is routed to CancelAnalyze.
            _progress.CancelRequested += CancelAnalyze;
        }

        /// <summary>
        /// Only runs on stage 1; every drive is reset and marked busy on the calling thread, so the
        /// commands disable at once before the background task starts.
        /// </summary>
        public void AnalyzeAllDrives()
        {
            if (Stage != 1)
                return;
            LocalDriveInfo.ForEach(p => p.IsCancelled = false);
            _cancelled = false;
            foreach (var ldi in LocalDriveInfo)
            {
                ldi.BeingActedOn = true;
                ldi.PercentComplete = 0f;
                ldi.EntropyImage = null;
                ldi.Entropy = ldi.Fragmentation = 0f;
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // If another function holds the SharedMediaFunctions lock, nothing is analyzed
                    // and the drives stay marked busy.
                    if (AppCore.StateManager.RequestLock(this, LockType.SharedMediaFunctions))
                    {
                        try
                        {
                            try
                            {
                                foreach (var entry in LocalDriveInfo)
                                {
                                    // _currDrive is set before the analysis starts, so the
                                    // progress callbacks update the right entry.
                                    _currDrive = entry;
                                    AnalyzeDrive(entry.Drive);
                                    // Blocks until OnAnalyzeComplete or OnOptimizeComplete sets
                                    // the event; _cancelled is checked only after that, so a
                                    // cancel takes effect once the current drive's completion
                                    // arrives.
                                    _completionEvent.WaitOne();
                                    if (_cancelled)
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                                _logger.Log("Catch an exception while performing program optimize.",
                                    Category.Warn, Priority.Medium);
                            }
                        }
                        finally
                        {
                            //Making sure, app can't get permanently locked
                            //Non-graceful shutdown leaves it accidentally locked
                            if (AppCore.StateManager.IsLocked(LockType.SharedMediaFunctions))
                                AppCore.StateManager.ReleaseLock(LockType.SharedMediaFunctions);
                        }

                    }
                    else
                        _logger.Log("Unable to acquire exclusive lock during drive analysis.", Category.Info, Priority.Medium); 
                }
                catch (Exception)
                {
                    _logger.Log("Catch an exception while requesting exclusive lock.", Category.Warn, Priority.Medium);
                }
            }
                );
        }

        /// <summary>
        /// Optimizes each selected drive in turn on a background task, using the same lock and wait
        /// pattern as AnalyzeAllDrives.
        /// </summary>
        private void OptimizeSelectedDrives()
        {          
            _cancelled = false;
            OptStatus = GetString("05.58_ProcessName_2a");
            // Unlike analysis, the previous Entropy and Fragmentation values are kept; only
            // progress and the image are reset.
            foreach (var ldi in LocalDriveInfo.Where(di => di.IsSelected))
            {
                ldi.BeingActedOn = true;
                ldi.PercentComplete = 0f;
                ldi.EntropyImage = null;
            }
            Task.Factory.StartNew(() =>
            {
                bool locked = false;
                try
                {
                    locked = AppCore.StateManager.RequestLock(this, LockType.SharedMediaFunctions);
                    if (locked)
                    {
                        // The selection is read again on the background thread, so the drives
                        // optimized are those selected when the loop reaches them.
                        foreach (var entry in LocalDriveInfo.Where(di => di.IsSelected))
                        {
                            _currDrive = entry;
                            OptimizeDrive(entry.Drive);
                            _completionEvent.WaitOne();
                            if (_cancelled)
                            {
                                OptStatus = GetString("08.55_Section_1");
                                break;
                            }
                        }
                        if (_cancelled == false)
                        {
                            OptStatus = GetString("08.55_Section_1a");
                            // After a run with no cancel, this releases the objects held by
                            // _talneniaCommon and then calls ShutdownOrRestart.
                            if (Shutdown)
                            {
                                _talneniaCommon.ReleaseIoloObjects();
                                SysUtils.ShutdownOrRestart(false);
                            }
                        }

                    }
                    else
                        _logger.Log("Unable to acquire exclusive lock to optimize drive.", Category.Info, Priority.Medium);
                }
                finally
                {
                    //Making sure, app can't get permanently locked
                    //Non-graceful shutdown leaves it accidentally locked
                    if (locked && AppCore.StateManager.IsLocked(LockType.SharedMediaFunctions))
                        AppCore.StateManager.ReleaseLock(LockType.SharedMediaFunctions);
                }
            }
                    );
        }

        /// <summary>
        /// Used both by the progress bar's cancel button and by OnOptimizeComplete when no result
        /// file exists; _cancelled is set before Cancel so the loop stops once the current wait
        /// ends.
        /// </summary>
        private void CancelOptimize(object sender, EventArgs e)
        {
            _progress.Description = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2b");
            _progress.InOCC = true;
            _cancelled = true;
            _progress.IsVisible = false;
            _programOptimizer.Cancel();
            LocalDriveInfo.ForEach(p => p.BeingActedOn = false);                           
        }

        /// <summary>
        /// Same as CancelOptimize, but also marks every drive IsCancelled; AnalyzeAllDrives clears
        /// that flag on its next run.
        /// </summary>
        private void CancelAnalyze(object sender, EventArgs e)
        {
            _progress.Description = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2b");
            _cancelled = true;
            _progress.IsVisible = false;
            _progress.InOCC = true;
            _programOptimizer.Cancel();           
            LocalDriveInfo.ForEach(p => p.BeingActedOn = false);
            LocalDriveInfo.ForEach(p => p.IsCancelled = true);
        }

        /// <summary>
        /// Starts optimization of one drive without waiting; result and images arrive through
        /// OnOptimizeComplete and OnImageChanged.
        /// </summary>
        public void OptimizeDrive(char drive)
        {
            InitOptimizeProgressBar();
            // The options are sent as strings, so the flags become "True" or "False".
            var parms = new StringDictionary
           {
               {"deep", DeepOption.ToString()},
               {"DeleteJunkFiles", DeleteJunk.ToString()}
           };
            _programOptimizer.StartOptimize(drive, parms);
        }

        private void InitOptimizeProgressBar()
        {
            var progressBarCaption = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_Heading_1");
            // The description shown depends on DeepOption.
            string progressBarActionArea = DeepOption ? _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_ProcessName_2b") : _localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2a");

            _progress.EnableCancelButton = true;
            _progress.Title = progressBarCaption;
            _progress.IsIndeterminateProgress = true;
            _progress.ToolBranding = ((ICommonTool)_programOptimizer).ToolBranding;
            _progress.IsVisible = true;
            _progress.InOCC = false;
            _progress.Description = progressBarActionArea;
            // Cancel on the shared progress bar is routed to CancelOptimize.
            _progress.CancelRequested += CancelOptimize;
        }
        
        #endregion
    }
}
