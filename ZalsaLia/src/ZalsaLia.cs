/*
 * Drives a set of COM system-optimization tools through a scan pass and then a clean pass,
 * choosing which tools run from a bit mask and reporting progress and results through events.
 * RunScan and RunClean take a static lock, get tool instances from IoloSharedObjects through
 * CreateTools, run each selected tool in a fixed order and then release the shared tools. Clean
 * calls Scan first and reuses the cleanup and registry options that Scan stored in fields, then
 * builds a short XML summary of what each tool did. Progress lives in shared fields (current item,
 * tool count, drive index, per-tool percent) that the tools update through the IToolProgress
 * callbacks, since this object is passed to them as the progress sink. Cancellation is a flag that
 * is checked between steps and handed to the tools through GetCancel.
 */
namespace ZalsaLia {
   using System;
   using System.IO;
   using System.Runtime.InteropServices;
   using System.Xml;
   using ioloToolsTypeLib;
   using System.Windows.Forms;
   using MiteVelToolkit.Logger;
   using MiteVelToolkit.App.AppCore;
   using MiteVel.Utilities.KeyUtilities;
   using MiteVel.Utilities.VCUtilities;
   using System.Globalization;
   using System.Linq;
   using JalreZa;

   /// <summary>
   /// Serves as both the progress sink and the bitmap sink that is passed as `this` to every tool,
   /// so the callbacks at the end of the class run during the tools' own calls.
   /// </summary>
   public class ZalsaLia : IToolProgress, IPABitmap {
      /// <summary>
      /// Both configuration paths are relative and are appended to VCPathManager.VCProgramDataPath
      /// when the options are read.
      /// </summary>
      private const string PCConfigurationFileName = @"Config\PCCleanupSetting.config";
      private const string RegConfigurationFileName = @"Config\RegCleanerSetting.config";
      /// <summary>
      /// Name of the child element that GetPCCleanerOptions and GetRegCleanerOptions look up in
      /// their config files.
      /// </summary>
      private const string PCSettingsNodeName = "PCCleanupSetting";
      private const string RegSettingsNodeName = "RegCleanerSetting";

      private string _strTestResult = String.Empty;
      /// <summary>
      /// Static, so every instance shares one running flag; Scan, Clean, the Stop methods and the
      /// OnToolBegin/OnToolEnd callbacks all write it.
      /// </summary>
      private static bool						_isRunning;
      private PCCleanupOptions				_pcOptions = PCCleanupOptions.NONE;
      private RegCleanerOptions				_regOptions = RegCleanerOptions.NONE;
      /// <summary>
      /// Counts the tools started in the current pass; it is reset to 0 and incremented just before
      /// each tool starts, so while a tool runs it is that tool's 1-based position among the
      /// selected tools.
      /// </summary>
      private int                _currentItems;
      private Tools                 _currentTool;
      /// <summary>
      /// Percent of the current tool's work, 0 to 100, used with _currentItems to work out overall
      /// progress.
      /// </summary>
      private int                _progressPercent;
      private bool _isCancelled;
      /// <summary>
      /// 1-based index of the drive being processed by the per-drive tools; _totalDriveCount is the
      /// number of drives they loop over.
      /// </summary>
      private int _currDriveIndex;
      private int _totalDriveCount;
      /// <summary>
      /// Number of selected tools in the current pass, the denominator for every overall
      /// percentage.
      /// </summary>
      private int _toolCount;
      /// <summary>
      /// Static lock that keeps scans and cleans from overlapping and lets the Stop methods wait
      /// for a running pass to finish.
      /// </summary>
      private static readonly object _ioloSync = new object();

      // Used for logging
      private readonly ILogger _logger = ApplicationService.GetInstanceOf<ILogger>();

      // Disk bitmap
      public int GetDiskBitmapChunk() {
         // Both chunk getters return the same fixed size to the tools, and the two change
         // callbacks below discard whatever data they receive.
         return 392;
      }

      public int GetHistogramBitmapChunk() {
         return 392;
      }

      public void OnDiskBitmapChanged(byte volume, string data) {
      }

      public void OnHistogramBitmapChanged(byte volume, string data, sbyte[] bitmap) {
      }

      #region Delegates
      /// <summary>
      /// Handlers for the events below, which are raised synchronously on the thread running Scan
      /// or Clean, inside the lock.
      /// </summary>
      public delegate void IoloScanFinishEventHandle(string result);
      public delegate void IoloCleanFinishEventHandle(string result);
      public delegate void IoloProgressEventHandle(int percent);
      public delegate void IoloStatusEventHandle(string curentTool);
      public delegate void IoloToolStartEventHandle(string tool, bool isScan);
      #endregion

      #region Events
      public event IoloScanFinishEventHandle IoloScanFinishEvent;
      public event IoloCleanFinishEventHandle IoloCleanFinishEvent;
      public event IoloProgressEventHandle IoloProgressEvent;
      public event IoloStatusEventHandle IoloStatusEvent;
      public event IoloToolStartEventHandle IoloToolStartEvent;
      #endregion

      #region Rescue Items
      /// <summary>
      /// Builds the XML by plain string concatenation: a &lt;teldato&gt; root with one &lt;list&gt;
      /// per snapshot holding its invariant-culture timestamp and ID; an empty or null enumerator
      /// gives just "&lt;teldato&gt;&lt;/teldato&gt;".
      /// </summary>
      public string GetRescueList() {
         ToolManagerClass toolManager;
         UndoManagerClass undoManager;

         // A fresh tool manager and undo manager are created and the undo store initialised on
         // every call.
         CreateUndoTool(out toolManager, out undoManager);
         string strAllItem = "<teldato>";
         IEnumSnapshot objEnumSnapshot;
         undoManager.EnumSnapshots(0, out objEnumSnapshot);

         IUndoSnapshot objSnapshot = null;
         if (null != objEnumSnapshot) {
            // Next fills objSnapshot through the ref parameter and returns false once the
            // enumeration is exhausted.
            while (objEnumSnapshot.Next(ref objSnapshot)) {
               strAllItem += "<list>";
               strAllItem += "<date>" + objSnapshot.Timestamp.ToString(CultureInfo.InvariantCulture) +
                             "</date>";
               strAllItem += "<ID>" + objSnapshot.ID + "</ID>";
               strAllItem += "</list>";
            }
         }

         strAllItem += "</teldato>";
         return strAllItem;
      }

      /// <summary>
      /// Restores the first snapshot whose ID equals id, passing this object as the progress sink;
      /// if no ID matches, nothing happens.
      /// </summary>
      public void RescueItem(int id) {
         ToolManagerClass toolManager;
         UndoManagerClass undoManager;

         CreateUndoTool(out toolManager, out undoManager);
         IEnumSnapshot objEnumSnapshot;
         undoManager.EnumSnapshots(0, out objEnumSnapshot);

         IUndoSnapshot objSnapshot = null;
         if (null != objEnumSnapshot) {
            while (objEnumSnapshot.Next(ref objSnapshot)) {
               if (id == objSnapshot.ID) {
                  toolManager.RestoreSnapshot(objSnapshot, this, true);
                  break;
               }
            }
         }
      }
      #endregion

      #region Actions
      /// <summary>
      /// Runs the analysis for each selected tool and returns the tool instances through the out
      /// parameters so Clean can reuse them. It returns true when it completes or is cancelled, and
      /// false only when an exception reaches the outer catch.
      /// </summary>
      private bool Scan(ZalsaLiaTypes mask, out ToolManagerClass toolManager,
         out UndoManagerClass undoManager, out IDiskDefrag diskDefragTool,
         out IPCCleanup pcCleanupTool, out IRegCompactor regCompactorTool,
         out IRegCleaner regCleanerTool, out IProgramAccelerator progAccelTool, out IMemCompact memCompactTool, out INetBooster netBoosterTool) {
         toolManager = null;
         undoManager = null;
         diskDefragTool = null;
         pcCleanupTool = null;
         regCompactorTool = null;
         regCleanerTool = null;
         progAccelTool = null;
         memCompactTool = null;
         netBoosterTool = null;

         // Cancel Check
         if (_isCancelled)
            return true;

         // CreateTools logs and swallows its own exceptions and stops early on cancel, so some of
         // these tools can come back null.
         CreateTools(out toolManager, out undoManager, out pcCleanupTool, out regCleanerTool, out diskDefragTool,
            out regCompactorTool, out progAccelTool, out memCompactTool, out netBoosterTool);

         // Check SSD flag
         SSDDetect detector = new SSDDetect();
         bool bSSD = false;
         // Only disk index 0 is checked; if detection succeeds and reports an SSD, defrag is
         // removed from the mask before the tool count is taken, so it also drops out of the
         // progress denominator.
         if (detector.IS_SSD(0, ref bSSD)) {
            if (bSSD) {
               mask &= ~ZalsaLiaTypes.HDDDEFRAG;
            }
         }

         _strTestResult = null;

         _isRunning = true;
         _currentItems = 0;
         // For example, a mask with three tool flags gives 3, so each tool covers about 33.3
         // points of the overall percentage.
         _toolCount = GetSelectedToolCount(mask);

         bool result;
         try {
            // Get all drives
            var lstDrive = DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed && drive.IsReady).ToList();
            _totalDriveCount = lstDrive.Count();
    
            // Analysis fake result.
            if (!_isCancelled && IsToolSelected(Tools.NETBOOSTER, mask)) {
               _currentTool = Tools.NETBOOSTER;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), true);

               // DoEvents lets the message loop process pending window messages before the
               // blocking tool call.
               Application.DoEvents();
               // Counts as optimized if any of the three connection types reports optimized;
               // evaluation stops at the first true.
               bool bOk = netBoosterTool.SettingsOptimized(NetConnectionType.ADSL) ||
                          netBoosterTool.SettingsOptimized(NetConnectionType.DIALUP) ||
                          netBoosterTool.SettingsOptimized(NetConnectionType.MODEM);

               // The report is built by hand in the same analysis_report/summary shape the tools
               // return; the bool is formatted as "True" or "False".
               _strTestResult =
                  "<?xml version=\"1.0\"?>\n" +
                  "<analysis_report>\n" +
                  string.Format("<summary tool_id=\"7\" InternetPerformanceHasBeenOptimized=\"{0}\" />\n", bOk) +
                  "</analysis_report>\n";

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // A failure in the program accelerator is logged here and the scan carries on with the
            // remaining tools instead of failing as a whole.
            try {
               // Analyze Program Accelerator
               if (!_isCancelled && IsToolSelected(Tools.PROGRAMACCELERATOR, mask)) {
                  _currentTool = Tools.PROGRAMACCELERATOR;
                  _currentItems++;

                  if (null != IoloToolStartEvent)
                     IoloToolStartEvent(_currentTool.ToString(), true);

                  Application.DoEvents();
                  _currDriveIndex = 0;
                  foreach (var drive in lstDrive) {
                     if (_isCancelled)
                        return true;

                     _currDriveIndex++;
                     // The drive letter is the first character of the drive name converted to its
                     // byte code, e.g. "C:\" gives 'C', which is 67; each drive overwrites
                     // _strTestResult, so after the loop only the last drive's report remains.
                     _strTestResult = progAccelTool.StartAnalysis(Convert.ToByte(drive.Name[0]), this) + "\n";
                     if (null != IoloStatusEvent)
                        IoloStatusEvent(_strTestResult);
                  }
               }
            } catch (Exception ex) {
               _logger.Log("Program accelerator failed in ZalsaLia " + ex.Message, Category.Exception, Priority.High);
            }

            // Analyze memory compactor
            if (!_isCancelled && IsToolSelected(Tools.MEMCOMPACTOR, mask)) {
               _currentTool = Tools.MEMCOMPACTOR;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), true);

               Application.DoEvents();
               _strTestResult = memCompactTool.StartAnalysis() + "\n";

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // Analyze disk defragger
            if (!_isCancelled && IsToolSelected(Tools.HDDDEFRAG, mask)) {
               _currentTool = Tools.HDDDEFRAG;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), true);
               // A cancel that arrives while the start event is being handled returns before any
               // drive is analysed.
               if (_isCancelled)
                  return true;

               Application.DoEvents();
               _currDriveIndex = 0;
               foreach (var drive in lstDrive) {
                  if (_isCancelled)
                     return true;
                  _currDriveIndex++;
                  _strTestResult = diskDefragTool.StartAnalysis(Convert.ToByte(drive.Name[0])) + "\n";

                  if (!_isCancelled && null != IoloStatusEvent)
                     IoloStatusEvent(_strTestResult);
               }

            }

            // Analyze PC cleaner
            if (!_isCancelled && IsToolSelected(Tools.HDDCLEANER, mask)) {
               _currentTool = Tools.HDDCLEANER;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), true);

               // Options are read from the config file here and kept in _pcOptions so that Clean
               // later runs the cleanup with the same set.
               _pcOptions = GetPCCleanerOptions();

               Application.DoEvents();
               // When the options resolve to NONE, no analysis runs and an empty result is
               // reported.
               if (_pcOptions != PCCleanupOptions.NONE)
                  _strTestResult = pcCleanupTool.StartAnalysis(_pcOptions, false/* Slow scan */) + "\n";
               else
                  _strTestResult = string.Empty;

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // Analyze Register compactor
            if (!_isCancelled && IsToolSelected(Tools.REGISTRYDEFRAG, mask)) {
               _currentTool = Tools.REGISTRYDEFRAG;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), true);

               Application.DoEvents();
               _strTestResult = regCompactorTool.StartAnalysis() + "\n";

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // Analyze Registry Cleaner
            if (!_isCancelled && IsToolSelected(Tools.REGISTRYCLEANER, mask)) {
               _currentTool = Tools.REGISTRYCLEANER;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), true);

               // Analyze registry cleaner options ----------------------------------
               _regOptions = GetRegCleanerOptions();

               Application.DoEvents();
               if (_regOptions != RegCleanerOptions.NONE) {
                  _strTestResult = regCleanerTool.StartAnalysis(_regOptions) + "\n";
               }

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // The final 100% is reported only when the pass was not cancelled.
            if (!_isCancelled) {
               _progressPercent = 100;
               if (null != IoloProgressEvent)
                  IoloProgressEvent(_progressPercent);
            }
            result = true;
         } catch {
            // Any exception from the tool calls ends the scan with false; _isRunning is cleared on
            // both paths.
            result = false;
         }
         _isRunning = false;
         return result;
      }

      public bool RunScan(ZalsaLiaTypes mask) {
         // Holds the static lock for the whole scan, so a concurrent RunClean or a Stop method on
         // another thread waits until it returns.
         lock (_ioloSync) {
            var result = Scan(mask, out _, out _, out _, out _, out _, out _, out _, out _, out _);
            // On cancel neither the finish event nor the release happens here; the Stop methods
            // release the tools instead.
            if (!_isCancelled && null != IoloScanFinishEvent)
            {
               IoloScanFinishEvent(this._strTestResult);
               IoloSharedObjects.ReleaseTools();
            }
            return result;
         }
      }

      private void Clean(ZalsaLiaTypes mask, out ToolManagerClass toolManager,
         out UndoManagerClass undoManager, out IDiskDefrag diskDefragTool,
         out IPCCleanup pcCleanupTool, out IRegCompactor regCompactorTool,
         out IRegCleaner regCleanerTool, out IProgramAccelerator progAccelTool, out IMemCompact memCompactTool, out INetBooster netBoosterTool) {
         // Call Scan()
         if (!Scan(mask, out toolManager, out undoManager, out diskDefragTool,
            out pcCleanupTool, out regCompactorTool, out regCleanerTool, out progAccelTool, out memCompactTool, out netBoosterTool)) {
            if (null != IoloScanFinishEvent)
               IoloScanFinishEvent("error");
            return;
         }

         // Listeners receive the scan's last result before cleaning starts, so a clean raises both
         // the scan-finish and clean-finish events.
         if (null != IoloScanFinishEvent)
            IoloScanFinishEvent(this._strTestResult);

         if (_isCancelled)
            return;

         // Check SSD flag
         SSDDetect detector = new SSDDetect();
         bool bSSD = false;
         // On an SSD the clean pass drops the program accelerator as well as defrag, while the
         // scan pass dropped only defrag.
         if (detector.IS_SSD(0, ref bSSD)) {
            if (bSSD) {
               mask &= ~ZalsaLiaTypes.HDDDEFRAG;
               mask &= ~ZalsaLiaTypes.PROGRAMACCELERATOR;
            }
         }

         // In audit mode the mask is cleared, so no tool runs; with no cancel the pass still
         // reports 100% and finishes with "<Iolo></Iolo>".
         if (VCUtilities.AuditMode.InAudit())
             mask = ZalsaLiaTypes.NONE;

         _strTestResult = null;

         _isRunning = true;
         _currentItems = 0;
         _toolCount = GetSelectedToolCount(mask);

         try {
            // A snapshot is created before any tool runs and is later passed to the registry
            // cleaner's RepairAll; GetRescueList and RescueItem enumerate these snapshots.
            IUndoSnapshot objSnapshot = undoManager.NewSnapshot("New snapshot !!!");

            // Clean output format in XML
            string xmlResult = "<Iolo>";
            var xml = new XmlDocument();

            // Analyze disk defragger
            if (!_isCancelled && IsToolSelected(Tools.HDDDEFRAG, mask)) {
               _currentTool = Tools.HDDDEFRAG;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), false);
               // All drives are enumerated and filtered inside the loop to the same fixed, ready
               // set that Scan used.
               DriveInfo[] drives = DriveInfo.GetDrives();

               xmlResult += " <DiskDefrag>";
               _currDriveIndex = 0;

               long totalDiskSize = 0;
               long defesize = 0;
               foreach (var drive in drives) {
                  if (_isCancelled)
                     return;

                  if (drive.DriveType == DriveType.Fixed && drive.IsReady) {
                     totalDiskSize = totalDiskSize + drive.TotalSize;
                     _currDriveIndex++;
                     _strTestResult = diskDefragTool.StartDefrag(Convert.ToByte(drive.Name[0])) + "\n";
                     // Each defrag report is parsed and the size_of_files_defragmented attribute
                     // of its first summary element is added to the running total.
                     xml.LoadXml(_strTestResult);
                     var taglist = xml.GetElementsByTagName("summary");
                     var ndAtts = taglist[0].Attributes;

                     if (ndAtts != null) defesize = defesize + Convert.ToInt64(ndAtts["size_of_files_defragmented"].Value);

                     if (!_isCancelled && null != IoloStatusEvent)
                        IoloStatusEvent(_strTestResult);
                  }
               }
               double per = 0;
               //ecar00012884
               if (totalDiskSize != 0)
               {
                  // Percentage of total fixed-disk size that was defragmented, e.g. 50 GB
                  // defragmented across drives totalling 500 GB gives 10; the guard keeps it 0
                  // when no drive was counted.
                  per = (((defesize) * 100.00) / (totalDiskSize));
               }
               // Invariant culture keeps a dot as the decimal separator, whatever the user's
               // locale.
               xmlResult += (per).ToString(CultureInfo.InvariantCulture);
               xmlResult += "</DiskDefrag>";

               DateTime now = DateTime.Now;
               // Local time stored as year/month/day hour:minute:second, with every field after
               // the year padded to two digits.
               var lastDiskDefrag = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", now.Year, now.Month, now.Day,
                  now.Hour, now.Minute, now.Second);
               VCCommonFunc.SetRegistryValue("LastDiskDefrag", lastDiskDefrag);
            }

            // Clean PC cleaner
            if (!_isCancelled && IsToolSelected(Tools.HDDCLEANER, mask)) {
               _currentTool = Tools.HDDCLEANER;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), false);

               // Uses the options that Scan's PC cleaner step stored; with NONE no cleanup runs
               // and no PCCleanup element is added.
               if (_pcOptions != PCCleanupOptions.NONE) {
                  _strTestResult = pcCleanupTool.StartCleanup(_pcOptions, false/* Slow scan */, null) + "\n";
                  xml.LoadXml(_strTestResult);
                  var taglist = xml.GetElementsByTagName("summary");
                  xmlResult += " <PCCleanup>";
                  var ndAtts = taglist[0].Attributes;
                  // files_removed is copied straight from the report's first summary element into
                  // the summary.
                  if (ndAtts != null) xmlResult += ndAtts["files_removed"].Value;
                  xmlResult += "</PCCleanup>";
               }

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // Clean Register compactor
            if (!_isCancelled && IsToolSelected(Tools.REGISTRYDEFRAG, mask)) {
               _currentTool = Tools.REGISTRYDEFRAG;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), false);

               // The registry compactor is only given its boot flag here, and the summary for this
               // tool is always 0.
               regCompactorTool.DefragBootFlag = true;

               xmlResult += "<RegistryDefrag>0</RegistryDefrag>";

               DateTime now = DateTime.Now;
               var lastRegDefrag = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", now.Year, now.Month, now.Day,
                  now.Hour, now.Minute, now.Second);
               VCCommonFunc.SetRegistryValue("LastRegistryDefrag", lastRegDefrag);

               // This step has no tool report, so the status event is raised with null.
               if (null != IoloStatusEvent)
                  IoloStatusEvent(null);
            }

            // Clean registry cleaner
            if (!_isCancelled && IsToolSelected(Tools.REGISTRYCLEANER, mask)) {
               _currentTool = Tools.REGISTRYCLEANER;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), false);

               // Uses the options from Scan; RepairAll receives the snapshot created at the start
               // of this pass.
               if (_regOptions != RegCleanerOptions.NONE) {
                  _strTestResult = regCleanerTool.RepairAll(objSnapshot) + "\n";
                  xml.LoadXml(_strTestResult);
                  var taglist = xml.GetElementsByTagName("summary");
                  xmlResult += " <RegistryCleaner>";
                  var ndAtts = taglist[0].Attributes;
                  if (ndAtts != null) xmlResult += ndAtts["problems_repaired"].Value;
                  xmlResult += "</RegistryCleaner>";
               }

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // Clean fake result.
            if (!_isCancelled && IsToolSelected(Tools.NETBOOSTER, mask)) {
               _currentTool = Tools.NETBOOSTER;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), false);

               // Only the dial-up setting is checked and optimized here, and the report always
               // says True whatever StartOptimization did.
               bool bOk = netBoosterTool.SettingsOptimized(NetConnectionType.DIALUP);
               if (!bOk) {
                  netBoosterTool.StartOptimization(NetConnectionType.DIALUP, null);
               }

               _strTestResult =
                  "<?xml version=\"1.0\"?>\n" +
                  "<analysis_report>\n" +
                  string.Format("<summary tool_id=\"7\" InternetPerformanceHasBeenOptimized=\"{0}\" />\n", "True") +
                  "</analysis_report>\n";

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // Clean memory compactor
            if (!_isCancelled && IsToolSelected(Tools.MEMCOMPACTOR, mask)) {
               _currentTool = Tools.MEMCOMPACTOR;
               _currentItems++;

               if (null != IoloToolStartEvent)
                  IoloToolStartEvent(_currentTool.ToString(), false);

               // Passes true for the WhileWaiting argument, as the inline label shows.
               _strTestResult = memCompactTool.StartCompact(true/*WhileWaiting*/);

               if (null != IoloStatusEvent)
                  IoloStatusEvent(_strTestResult);
            }

            // When cancelled, no progress, running-flag reset or finish event happens here; the
            // Stop methods already cleared _isRunning.
            if (!_isCancelled) {
               _progressPercent = 100;
               if (null != IoloProgressEvent)
                  IoloProgressEvent(_progressPercent);

               _isRunning = false;

               xmlResult += "</Iolo>";
               if (null != IoloCleanFinishEvent)
                  IoloCleanFinishEvent(xmlResult);
            }
         } catch {
            // Any exception in the cleaning steps is reported to listeners as "cleanerror" instead
            // of propagating.
            _isRunning = false;
            if (null != IoloCleanFinishEvent)
               IoloCleanFinishEvent("cleanerror");
         }
      }

      public void RunClean(ZalsaLiaTypes mask) {
         lock (_ioloSync) {
            Clean(mask, out _, out _, out _, out _, out _, out _, out _, out _, out _);
            // Unlike RunScan, the shared tools are released after every clean, cancelled or not.
            IoloSharedObjects.ReleaseTools();
         }
      }

      /// <summary>
      /// Sets the cancel flag, then the empty lock block waits until a RunScan or RunClean on
      /// another thread has left the lock before the shared tools are released.
      /// </summary>
      public void StopCleaning() {
         _isCancelled = true;
         _isRunning = false;

         lock (_ioloSync) {
         }
         IoloSharedObjects.ReleaseTools();
      }
      /// <summary>
      /// Has the same effect as StopCleaning: it sets the same shared flags, waits on the same lock
      /// and releases the same tools.
      /// </summary>
      public void StopScanning() {
         _isCancelled = true;
         _isRunning = false;

         lock (_ioloSync) {
         }
         IoloSharedObjects.ReleaseTools();
      }

      /// <summary>
      /// Scanning and cleaning share one running flag, so both checks return the same answer.
      /// </summary>
      public bool IsDoneScanning() {
         return !_isRunning;
      }
      public bool IsDoneCleaning() {
         return !_isRunning;
      }

      /// <summary>
      /// Overall percent is the finished tools plus the fraction of the current one, e.g. 4 tools,
      /// third running at 50% gives (2 + 0.5) × 25 = 62 after truncation to int.
      /// </summary>
      public int GetScanPercent() {
         int percent = 0;
         if (0 != _toolCount) {
            double eachStep = 100.0 / _toolCount;
            percent = (int)(((_currentItems - 1) + (_progressPercent / 100.0)) * eachStep);
         }

         return percent;
      }
      /// <summary>
      /// Uses the same formula and the same fields as GetScanPercent.
      /// </summary>
      public int GetCleanPercent() {
         int percent = 0;
         if (0 != _toolCount) {
            double eachStep = 100.0 / _toolCount;
            percent = (int)(((_currentItems - 1) + (_progressPercent / 100.0)) * eachStep);
         }

         return percent;
      }

      public string GetCurTaskItem() {
         return _currentTool.ToString();
      }

      /// <summary>
      /// Holds the last report produced by whichever tool ran most recently, not a combined result.
      /// </summary>
      public string GetResult() {
         return _strTestResult;
      }
      #endregion

      #region Utility methods

      /// <summary>
      /// Sets up the undo store with the embedded engine DLL under the program-files path and a
      /// data folder under the common application data folder, which is created if it does not
      /// exist.
      /// </summary>
      private void CreateUndoTool(out ToolManagerClass toolManager, out UndoManagerClass undoManager) {
         toolManager = new ToolManagerClass();

         undoManager = new UndoManagerClass();

         string filePath = VCPathManager.VCProgramFilesPath + @"iolo\fbembed.dll";

         var directoryPathName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         var iololDirectory = directoryPathName + @"\Sony Corporation\PELVOVAN Care\Iolo";
         if (!Directory.Exists(iololDirectory)) {
            Directory.CreateDirectory(iololDirectory);
         }

         undoManager.Init(filePath, iololDirectory);
      }

      /// <summary>
      /// Gets the shared tool instances from IoloSharedObjects with this object as their callback
      /// sink, checking for cancel between each one; toolManager is always left null here. Any
      /// exception is logged and the outputs not yet assigned stay null.
      /// </summary>
      private void CreateTools(out ToolManagerClass toolManager,
         out UndoManagerClass undoManager, out IPCCleanup pcCleanupTool,
         out IRegCleaner regCleanerTool, out IDiskDefrag diskDefragTool,
         out IRegCompactor regCompactorTool, out IProgramAccelerator progAccelTool, out IMemCompact memCompactTool, out INetBooster netBoosterTool) {
         toolManager = null;
         undoManager = null;
         pcCleanupTool = null;
         regCleanerTool = null;
         diskDefragTool = null;
         regCompactorTool = null;
         progAccelTool = null;
         memCompactTool = null;
         netBoosterTool = null;
         try {
            if (_isCancelled)
               return;

            // Create PC cleaner
            pcCleanupTool = IoloSharedObjects.GetPCCleanupTool(this);
            if (_isCancelled)
               return;

            // Create registry cleaner
            regCleanerTool = IoloSharedObjects.GetRegCleaner(this);
            if (_isCancelled)
               return;

            // Create disk defragger
            diskDefragTool = IoloSharedObjects.GetDiskDefragTool(this);
            if (_isCancelled)
               return;

            // Create register compactor
            regCompactorTool = IoloSharedObjects.GetRegCompactorTool(this);
            if (_isCancelled)
               return;

            // Create memory compactor
            memCompactTool = IoloSharedObjects.GetMemoryCompactor(this);
            if (_isCancelled)
               return;

            // Create program accelerator
            progAccelTool = IoloSharedObjects.GetProgramAccelerator(this);
            if (_isCancelled)
               return;

            // Create NetBooster
            netBoosterTool = IoloSharedObjects.GetNetBooster(this);

            // Create an UndoManager
            undoManager = new UndoManagerClass();

            // The undo manager is set up with the same DLL and data folder that CreateUndoTool
            // uses.
            var filePath = VCPathManager.VCProgramFilesPath + @"iolo\fbembed.dll";

            var directoryPathName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var iololDirectory = directoryPathName + @"\Sony Corporation\PELVOVAN Care\Iolo";
            if (!Directory.Exists(iololDirectory))
               Directory.CreateDirectory(iololDirectory);

            undoManager.Init(filePath, iololDirectory);
         } catch (Exception ex) {
            _logger.Log("Error creating IoloTools in ZalsaLia " + ex.Message, Category.Exception, Priority.High);
         }
      }


      /// <summary>
      /// Maps a Tools value to its ZalsaLiaTypes flag and reports true only when every bit of that
      /// flag is set in the mask; any other Tools value returns false.
      /// </summary>
      private bool IsToolSelected(Tools toolID, ZalsaLiaTypes mask) {
         bool toolSelected = false;

         switch (toolID) {
            case Tools.HDDDEFRAG:
               if (((int)mask & (int)ZalsaLiaTypes.HDDDEFRAG) == (int)ZalsaLiaTypes.HDDDEFRAG)
                  toolSelected = true;
               break;

            case Tools.HDDCLEANER:
               if (((int)mask & (int)ZalsaLiaTypes.HDDCLEANER) == (int)ZalsaLiaTypes.HDDCLEANER)
                  toolSelected = true;
               break;

            case Tools.REGISTRYDEFRAG:
               if (((int)mask & (int)ZalsaLiaTypes.REGISTRYDEFRAG) == (int)ZalsaLiaTypes.REGISTRYDEFRAG)
                  toolSelected = true;
               break;

            case Tools.REGISTRYCLEANER:
               if (((int)mask & (int)ZalsaLiaTypes.REGISTRYCLEANER) == (int)ZalsaLiaTypes.REGISTRYCLEANER)
                  toolSelected = true;
               break;

            case Tools.MEMCOMPACTOR:
               if (((int)mask & (int)ZalsaLiaTypes.MEMCOMPACTOR) == (int)ZalsaLiaTypes.MEMCOMPACTOR)
                  toolSelected = true;
               break;
            case Tools.PROGRAMACCELERATOR:
               if (((int)mask & (int)ZalsaLiaTypes.PROGRAMACCELERATOR) == (int)ZalsaLiaTypes.PROGRAMACCELERATOR)
                  toolSelected = true;
               break;
            case Tools.NETBOOSTER:
               if (((int)mask & (int)ZalsaLiaTypes.NETBOOSTER) == (int)ZalsaLiaTypes.NETBOOSTER)
                  toolSelected = true;
               break;
         }

         return toolSelected;
      }

      /// <summary>
      /// Adds one for each of the seven tool flags present in the mask, so the result ranges from 0
      /// to 7.
      /// </summary>
      private int GetSelectedToolCount(ZalsaLiaTypes mask) {
         int toolCount = 0;
         if (((ZalsaLiaTypes)mask).HasFlag(ZalsaLiaTypes.HDDCLEANER))
            toolCount++;
         if (((ZalsaLiaTypes)mask).HasFlag(ZalsaLiaTypes.HDDDEFRAG))
            toolCount++;
         if (((ZalsaLiaTypes)mask).HasFlag(ZalsaLiaTypes.MEMCOMPACTOR))
            toolCount++;
         if (((ZalsaLiaTypes)mask).HasFlag(ZalsaLiaTypes.NETBOOSTER))
            toolCount++;
         if (((ZalsaLiaTypes)mask).HasFlag(ZalsaLiaTypes.PROGRAMACCELERATOR))
            toolCount++;
         if (((ZalsaLiaTypes)mask).HasFlag(ZalsaLiaTypes.REGISTRYCLEANER))
            toolCount++;
         if (((ZalsaLiaTypes)mask).HasFlag(ZalsaLiaTypes.REGISTRYDEFRAG))
            toolCount++;

         return toolCount;
      }

      private PCCleanupOptions GetPCCleanerOptions() {
         // Default set used when the config file is missing, cannot be loaded, lacks the node or
         // fails to parse.
         var pcCleanupOptions = PCCleanupOptions.FILES | PCCleanupOptions.TEMPFILES
            | PCCleanupOptions.TEMPINTERNETFILES | PCCleanupOptions.LOGFILES
            | PCCleanupOptions.WINDOWSTEMPFILES | PCCleanupOptions.WINDOWSOLDFILES
            | PCCleanupOptions.CACHEMEDIA | PCCleanupOptions.APPCRASH
            | PCCleanupOptions.RECYCLEBIN;

         try {
            var xmlReader = new XMLWrapper();

            string configPath = VCPathManager.VCProgramDataPath + PCConfigurationFileName;

            if (File.Exists(configPath) && xmlReader.LoadXmlFile(configPath)) {
               XMLWrapper currentNode = xmlReader.FindChild(PCSettingsNodeName);

               if (null != currentNode) {
                  // The value attribute of the node's first child, parsed as an integer, replaces
                  // the default entirely; a parse failure throws before the assignment, so the
                  // default is kept and the error logged.
                  if (true == currentNode.FirstChild2()) {
                     string value = currentNode.GetAttrValue("value");
                     var convertedValue = Convert.ToInt32(value);
                     pcCleanupOptions = (PCCleanupOptions)convertedValue;
                  }
               }
            }
         } catch (Exception ex) {
            _logger.Log("Error loading config file in ZalsaLia " + ex.Message, Category.Exception, Priority.High);
         }
         return pcCleanupOptions;
      }

      private RegCleanerOptions GetRegCleanerOptions() {
         // Fixed numeric default, replaced the same way as in GetPCCleanerOptions when the
         // registry config file supplies a value.
         var regCleanerOptions = (RegCleanerOptions)3071;

         try {
            var xmlReader = new XMLWrapper();

            string configPath = VCPathManager.VCProgramDataPath + RegConfigurationFileName;

            if (File.Exists(configPath) && xmlReader.LoadXmlFile(configPath)) {
               XMLWrapper currentNode = xmlReader.FindChild(RegSettingsNodeName);

               if (null != currentNode) {
                  if (true == currentNode.FirstChild2()) {
                     string value = currentNode.GetAttrValue("value");
                     var convertedValue = Convert.ToInt32(value);
                     regCleanerOptions = (RegCleanerOptions)convertedValue;
                  }
               }
            }
         } catch (Exception ex) {
            _logger.Log("Error reading reg clean options " + ex.Message, Category.Exception, Priority.High);
         }
         return regCleanerOptions;
      }
      #endregion

      #region IToolProgress member
      public void OnToolBegin(Tools toolID, Operations operation) {
         // Tools call this when they start work, which marks a pass as running even if they are
         // driven from elsewhere.
         _isRunning = true;
      }

      public void OnToolEnd(Tools toolID, Operations operation) {
         // The running flag is cleared only when the tool that ends is the last selected one, i.e.
         // the started count has reached the total.
         if (_currentItems == _toolCount) {
            _isRunning = false;
         }
      }

      public void OnToolProgress(Tools toolID, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate) {
         // Progress is ignored after cancel, so the overall percentage stops at its last reported
         // value.
         if (_isCancelled)
            return;

         if (_currentTool == Tools.HDDDEFRAG ||
            _currentTool == Tools.PROGRAMACCELERATOR) {
            // The tools report overall percentages of disk defrag and program accelerator incorrectly,
            // so they are computed here per drive
            double drivePercent = 100.0 / _totalDriveCount;
            // Per-drive scaling, e.g. 2 drives with the second at 40% gives (1 + 0.4) × 50 = 70
            // for this tool.
            _progressPercent = (int)(((_currDriveIndex - 1) + (overallPct / 100.0)) * drivePercent);
         } else {
            _progressPercent = overallPct;
         }

         double eachStep = 100.0 / _toolCount;
         // That tool percent is folded into the overall figure, e.g. tool 2 of 3 at 70% gives (1 +
         // 0.7) × 33.3 = 56.
         int iPercent = (int)(((_currentItems - 1) + (_progressPercent / 100.0)) * eachStep);
         if (null != IoloProgressEvent)
            IoloProgressEvent(iPercent);
      }

      public bool GetCancel(Tools toolID, Operations operation) {
         // Tools poll this to learn that StopScanning or StopCleaning has been called.
         return _isCancelled;
      }
      #endregion
   }
}
