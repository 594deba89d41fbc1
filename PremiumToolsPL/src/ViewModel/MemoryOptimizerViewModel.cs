/*
 * Drives a memory optimizer page. It analyses memory as soon as it is built and shows free, used
 * and total sizes in gigabytes, then on Next runs a compaction and moves on to the result stage.
 * Work is started through IMemoryOptimizer, which reports back through the
 * IMemoryOptimizerCallback methods on this instance; those handlers parse an XML result, update
 * the bound properties and clear _running. The shared IProgressData object is set up by
 * StartProgressBar before each run and hidden in OnToolEnd or CancelStage. Optimize runs
 * compaction on a background task under an exclusive state lock and blocks on _completionEvent
 * until OnCompactionComplete signals it.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows.Input;
using System.Xml.Linq;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.ProgressBar;
using MiteVelToolkit.StateManager;
using PELVOVANIntegrations.Tools;

namespace PremiumToolsPL.ViewModel
{
    [Export]
    internal class MemoryOptimizerViewModel : BaseViewModel, IMemoryOptimizerCallback
    {
        /// <summary>
        /// Bytes per gigabyte (2^30); every byte count from the optimizer is divided by it, so a
        /// free_memory of 2147483648 becomes 2.0.
        /// </summary>
        private const float GigaByte = 1.073741824E9f;
        private readonly ILocalizationService _localizationService;
        private readonly IMemoryOptimizer _memoryOptimizer;
        private readonly ILogger _logger;
        /// <summary>
        /// Starts unsignalled; OnCompactionComplete sets it and the single WaitOne in the Optimize
        /// task consumes the signal, leaving it unsignalled for the next run.
        /// </summary>
        private readonly AutoResetEvent _completionEvent = new AutoResetEvent(false);
        private readonly string _progressBrandingLocalized;
        private readonly string _progressTextAnalysing;
        private readonly string _progressTextCancelling;
        private readonly string _progressTextOptimizing;
        private readonly string _titleLocalized;
        private float _available;
        private float _availablePercent;
        /// <summary>
        /// Set by CancelStage and read by the Optimize task after its wait, to pick the cancelled
        /// or the finished status text.
        /// </summary>
        private bool _cancelled;
        private string _filterPluginDescription;
        private float _inUse;
        private string _optStatus;
        private readonly IProgressData _progress = ApplicationService.GetInstanceOf<IProgressData>();
        private float _recovered;
        private float _recoveredPercent;
        /// <summary>
        /// True while an analysis or compaction is in progress; all three commands use !_running as
        /// their CanExecute, so the buttons stay disabled until a completion handler clears it and
        /// requeries the commands.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Page index: starts at 1, a completed compaction adds one, and Back or a cancel subtracts
        /// one.
        /// </summary>
        private int _stage;
        private float _total;

        [ImportingConstructor]
        public MemoryOptimizerViewModel(ILocalizationService localizationService, ILogger logger)
        {
            _logger = logger;
            _localizationService = localizationService;
            Stage = 1;
            FilterPluginDescription = GetString("08.56_InstructionalText_C1");
            FilterPluginTitle = GetString("08.56_NavBar_A");
            _titleLocalized = localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_Heading_1");
            _progressBrandingLocalized = localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_LinkText_5");
            _progressTextOptimizing = localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2a");
            _progressTextCancelling = localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2b");
            _progressTextAnalysing = localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2c");
            // Next runs Optimize, Back moves one page back and Refresh reruns Analyze; none of
            // them can execute while _running is true.
            NextCmd = new DelegateCommand(Optimize, o => !_running);
            BackCmd = new DelegateCommand(() => Stage -= 1, o => !_running);
            RefreshCmd = new DelegateCommand(Analyze, o => !_running);
            _memoryOptimizer = ApplicationService.GetInstanceOf<IMemoryOptimizer>();
            // Registers this instance as the receiver of the optimizer's progress and completion
            // callbacks before the first Analyze call below.
            _memoryOptimizer.LocalCallback = this;
            // Analysis starts during construction, so the progress bar appears and the commands
            // stay disabled until OnAnalyzeComplete runs.
            Analyze();
        }

        public float Recovered
        {
            get { return _recovered; }
            set { Set("Recovered", ref _recovered, value); }
        }

        public float RecoveredPercent
        {
            get { return _recoveredPercent; }
            set { Set("RecoveredPercent", ref _recoveredPercent, value); }
        }

        public float Available
        {
            get { return _available; }
            set
            {
                Set("Available", ref _available, value);
                // Available, InUse and Total each recompute the percentage after storing their
                // value, so the ratio follows whichever of the three changed last.
                SetAvailablePercentage();
            }
        }

        public float AvailablePercent
        {
            get { return _availablePercent; }
            set { Set("AvailablePercent", ref _availablePercent, value); }
        }

        public float InUse
        {
            get { return _inUse; }
            set
            {
                Set("InUse", ref _inUse, value);
                SetAvailablePercentage();
            }
        }

        public float Total
        {
            get { return _total; }
            set
            {
                Set("Total", ref _total, value);
                SetAvailablePercentage();
            }
        }

        public string FilterPluginTitle { get; set; }

        public string OptStatus
        {
            get { return _optStatus; }
            set { Set("OptStatus", ref _optStatus, value); }
        }

        public string FilterPluginDescription
        {
            get { return _filterPluginDescription; }
            set { Set("FilterPluginDescription", ref _filterPluginDescription, value); }
        }

        /// <summary>
        /// Passed to the optimizer by Compact as the "deep" option, in string form.
        /// </summary>
        public bool DeepOption { get; set; }

        public int Stage
        {
            get { return _stage; }
            set { Set("Stage", ref _stage, value); }
        }

        public DelegateCommand NextCmd { get; set; }
        public DelegateCommand BackCmd { get; set; }
        public DelegateCommand RefreshCmd { get; set; }

        /// <summary>
        ///     Callback method from PELVOVAN_Care.Integrations for MemoryOptimizer's analysis progress
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="percent"></param>
        /// <param name="overallPercent"></param>
        /// <param name="message"></param>
        /// <param name="isIndeterminate"></param>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            // Only the per-operation percent is forwarded; the overall percent, message and
            // indeterminate flag are ignored.
            _progress.Progress = percent;
        }

        public void OnAnalyzeComplete(string result)
        {
            // Cleared before parsing, so _running is false even when the result does not parse and
            // the method returns early.
            _running = false;
            XElement summaryElement;
            try
            {
                summaryElement = XElement.Parse(result).Element("summary");
            }
            catch (Exception)
            {
                return;
            }
            if (summaryElement != null)
            {
                // Each attribute is optional here, and a missing one leaves the previous value in
                // place. Values are parsed as whole byte counts and then divided, so a used_memory
                // of 6442450944 gives 6.0.
                XAttribute availableAttribute = summaryElement.Attribute("free_memory");
                if (availableAttribute != null)
                {
                    Available = long.Parse(availableAttribute.Value) / GigaByte;
                }

                availableAttribute = summaryElement.Attribute("used_memory");
                if (availableAttribute != null)
                {
                    InUse = long.Parse(availableAttribute.Value) / GigaByte;
                }
            }
            // Total is recomputed from the current InUse and Available even when no summary
            // element was found; with 2.0 free and 6.0 used it becomes 8.0 and AvailablePercent
            // becomes 0.25.
            Total = InUse + Available;
            // Makes WPF re-evaluate CanExecute, so the commands enable now that _running is false.
            CommandManager.InvalidateRequerySuggested();
        }

        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {
        }

        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            // Stop progress bar when done
            _progress.IsVisible = false;
            // InOCC is set back to true after a tool run, the opposite of the value
            // StartProgressBar sets at the start.
            _progress.InOCC = true;
        }

        /// <summary>
        /// Callback method from PELVOVAN_Care.Integrations for MemoryOptimizer's compaction complete
        /// </summary>
        /// <param name="result"></param>
        public void OnCompactionComplete(string result)
        {
            // Signalled before parsing, so the waiting Optimize task resumes whatever the result
            // holds.
            _completionEvent.Set();
            _running = false;
            XElement summaryElement;
            try
            {
                summaryElement = XElement.Parse(result).Element("summary");
            }
            catch (Exception)
            {
                return;
            }
            // Unlike analysis, all four attributes are read without null checks, so a missing one
            // throws out of this handler. recovered_pct is a percentage and is stored as a
            // fraction, so "25" becomes 0.25.
            if (summaryElement != null)
            {
                Available = float.Parse(summaryElement.Attribute("free_memory").Value) / GigaByte;
                InUse = float.Parse(summaryElement.Attribute("used_memory").Value) / GigaByte;
                Recovered = float.Parse(summaryElement.Attribute("recovered_memory").Value) / GigaByte;
                RecoveredPercent = float.Parse(summaryElement.Attribute("recovered_pct").Value)/100;

            }
            _running = false;
            // Advances to the result page; this is skipped when the result XML does not parse,
            // because the catch returns first.
            Stage += 1;
            CommandManager.InvalidateRequerySuggested();
        }

        private void SetAvailablePercentage()
        {
            // Skipped when either value is zero, which also avoids dividing by a zero total. The
            // two multiplications by GigaByte cancel out, so the result is just Available / Total.
            if (_available != 0 && _total != 0)
            {
                _availablePercent = _available * GigaByte / (_total * GigaByte);
                // The backing field is written directly, so the change notification is raised by
                // hand.
                OnPropertyChanged("AvailablePercent");
            }
        }
        private string GetString(string id)
        {
            return _localizationService.GetLocalizedResource("PremiumTools", id).ToString();
        }

        /// <summary>
        /// Request analyze to PELVOVAN_Care.Integrations
        /// </summary>
        public void Analyze()
        {
            // Shows the progress bar with the analysing text and no cancel button; null is passed
            // as the analysis options.
            _running = true;
            StartProgressBar(true);
            _memoryOptimizer.StartAnalyze(null);
        }

        private void Optimize()
        {
            //run compaction asynchronously
            _cancelled = false;
            // Runs on a thread-pool task because WaitOne below blocks until compaction finishes.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    // Compaction starts only if the exclusive lock is granted; otherwise the
                    // refusal is logged at Debug level and nothing runs.
                    if (AppCore.StateManager.RequestLock(this, LockType.Exclusive))
                    {
                        try
                        {
                            Compact();
                            // Blocks this background task until OnCompactionComplete sets the
                            // event; the status text chosen afterwards depends on whether
                            // CancelStage set _cancelled.
                            _completionEvent.WaitOne();
                            OptStatus = GetString(_cancelled ? "08.57_Section_1b" : "08.57_Section_1");
                        }
                        catch (Exception)
                        {
                            _logger.Log("Catch an exception while performing memory optimize.", Category.Exception, Priority.Medium);
                        }
                        finally
                        {
                            // Sits in finally so the lock is let go after success or an exception,
                            // and it is released only if it is still held.
                            if (AppCore.StateManager.IsLocked(LockType.Exclusive))
                                AppCore.StateManager.ReleaseLock(LockType.Exclusive);

                        }
                    }
                    else
                    {
                        _logger.Log("Unable to acquire exclusive lock for memory optimization", Category.Debug, Priority.Medium);
                    }
                }
                catch (Exception)
                {
                    _logger.Log("Catch an exception while requesting exclusive lock.", Category.Exception, Priority.Medium);
                }
            }
                );
        }
        /// <summary>
        /// Calling PELVOVAN_Care integrations for Compaction
        /// </summary>
        public void Compact()
        {
            _running = true;
            // Shows the optimizing text; this call passes cancelEnabled as false, so the cancel
            // button is disabled for compactions started here.
            StartProgressBar(false, false);
            // DeepOption.ToString gives "True" or "False" as the value of the "deep" key.
            var options = new StringDictionary { { "deep", DeepOption.ToString() } };
            _memoryOptimizer.StartCompaction(options);
        }

        /// <summary>
        /// start the processing bar
        /// </summary>
        /// <param name="isAnalyze"></param>
        /// <param name="cancelEnabled"></param>
        private void StartProgressBar(bool isAnalyze, bool cancelEnabled = true)
        {
            //Initialize state of progressbar blank
            _progress.IsIndeterminateProgress = false;
            _progress.Title = _titleLocalized;
            _progress.IsIndeterminateProgress = true;
            _progress.InOCC = false;
            _progress.ToolBranding = _progressBrandingLocalized;
            _progress.IsVisible = true;
            //Initialize text of progressbar
            if (isAnalyze)
            {
                _progress.Description = _progressTextAnalysing;
                _progress.EnableCancelButton = false;
            }
            else
            {
                _progress.Description = _progressTextOptimizing;
                _progress.EnableCancelButton = cancelEnabled; 
                // Removing the handler before adding it keeps a single CancelStage subscription,
                // however many compactions start.
                _progress.CancelRequested -= CancelStage;
                _progress.CancelRequested += CancelStage;  
            }
            
            _progress.IsVisible = true;
        }


        private void CancelStage(object sender, EventArgs args)
        {
            // Marks the run as cancelled for Optimize's status text, asks the optimizer to cancel,
            // hides the bar and steps the page back by one.
            _progress.Description = _progressTextCancelling;
            _cancelled = true;
            _progress.InOCC = true;
            _memoryOptimizer.Cancel();
            _progress.IsVisible = false;
            _stage--;
            // Unsubscribes itself, so the next compaction's StartProgressBar adds it exactly once
            // again.
            _progress.CancelRequested -= CancelStage;
        }
    }
}
