/*
 * Bridges a COM-based program optimization engine to a WCF duplex client. One shared instance
 * starts analysis or optimization of a drive on a background task, and the engine calls back into
 * the same object for progress, tool start and end, cancel polling and histogram bitmaps. Those
 * engine callbacks are relayed to whichever IProgramOptimizerCallBack was last handed to
 * GetInstance. The _isAnalyzing, _isOptimizing, _currentDrive and _cancel fields are shared
 * between the starting call, the worker task, its continuation and the engine callbacks. Engine
 * failures are logged, become an empty result string, and are shown to the user as a localized
 * toast.
 */
using System;
using System.Globalization;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using ioloToolsTypeLib;
using PELVOVANIntegrations.Tools;
using MiteVelToolkit.Logger;
using MiteVelToolkit.APIs;

namespace JalreZa.ProgramAcceleratorWcf
{
    public class ProgramAcceleratorImpl : IProgramOptimizer, IToolProgress, IPABitmap
    {
        private static ProgramAcceleratorImpl _instance;
        private static readonly object LockObject = new object();

        /// <summary>
        /// Set by Cancel and reset at each start; the engine reads it through GetCancel to decide
        /// whether to stop.
        /// </summary>
        private bool _cancel;
        private bool _isAnalyzing = false;
        private bool _isOptimizing = false;
        /// <summary>
        /// Null until the first run, the drive letter as a string while a run is active, and empty
        /// after a run completes.
        /// </summary>
        private string _currentDrive = null;

        private readonly MiteVelToolkit.Localization.ILocalizationService _localization =
            MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.Localization.ILocalizationService>();
        readonly ILogger _logger = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();

        private ProgramAcceleratorImpl()
        {
            _logger.Log("ProgramAcceleratorImpl ctor", Category.Info, Priority.Medium);
        }

        /// <summary>
        /// Replaces LocalCallback on every call, so all later progress and completion events go to
        /// the most recent caller's callback, including events from a run that an earlier caller
        /// started.
        /// </summary>
        public static ProgramAcceleratorImpl GetInstance(IProgramOptimizerCallBack callback)
        {
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new ProgramAcceleratorImpl();
                }
                _instance.LocalCallback = callback;

                return _instance;
            }
        }

        #region IPABitmap interface
        public int GetDiskBitmapChunk()
        {
            return 392;
        }
        public int GetHistogramBitmapChunk()
        {
            return 0;
        }
        public void OnDiskBitmapChanged(byte volume, string data)
        {
        }
        public void OnHistogramBitmapChanged(byte volume, string data, sbyte[] bitmap)
        {
            // sbyte[] to byte[]
            var imgBytes = new byte[bitmap.Length];
            // BlockCopy copies raw bytes, so each value keeps its bit pattern: -1 becomes 255 and
            // -128 becomes 128.
            Buffer.BlockCopy(bitmap, 0, imgBytes, 0, bitmap.Length);
            LocalCallback.OnImageChanged(volume, imgBytes);
        }
        #endregion

        #region Interfaces

        public Boolean IsOptimizing()
        {
            return _isOptimizing;
        }

        public String GetCurrentDrive()
        {
            return _currentDrive;
        }

        public IProgramOptimizerCallBack LocalCallback { get; set; }

        public void StartAnalyze(char drive, StringDictionary options)
        {
            // A new analysis is refused while either kind of run is active; the call only logs and
            // returns, and the callback hears nothing.
            if (_isAnalyzing || _isOptimizing)
            {
                _logger.Log("Analyze or Optimize already running", Category.Info, Priority.Medium);
                return;
            }

            try
            {
                _cancel = false;
                _isAnalyzing = true;
                // For drive 'C' this stores "C".
                _currentDrive = drive.ToString(CultureInfo.InvariantCulture);

                // The engine call runs on a thread-pool task so StartAnalyze returns at once; the
                // result is reported only through the continuation below.
                Task<String> analyzeTask = Task<String>.Factory.StartNew(
                    () =>
                    {
                        return AnalyzeAsync(drive);
                    });

                // Running state is cleared before the callback is invoked, so a client reacting to
                // OnAnalyzeComplete can start another run right away. t.Result does not rethrow
                // engine failures, because AnalyzeAsync catches them and returns an empty string.
                analyzeTask.ContinueWith((Task<String> t) =>
                    {
                        _currentDrive = string.Empty;
                        _isAnalyzing = false;
                        try
                        {
                            LocalCallback.OnAnalyzeComplete(t.Result);
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(string.Format("Exception on Analyze callback {0}", ex.StackTrace), Category.Exception, Priority.High);
                        }
                    }
                );
            }
            catch (COMException coex)
            {
                // Reached only if scheduling the task or its continuation throws; clearing the
                // flag keeps later starts from being blocked.
                _isAnalyzing = false;
                _logger.Log(string.Format("Iolo Exception on Analyze {0}", coex.StackTrace), Category.Exception, Priority.High);
                NotifyUserOfError();
            }
            catch (Exception ex)
            {
                _isAnalyzing = false;
                _logger.Log(string.Format("Iolo Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
                NotifyUserOfError();
            }
        }


        private String AnalyzeAsync(char drive)
        {
            String analyzeResult = "";
            try
            {
                // Passing this object as the progress sink routes the engine's IToolProgress calls
                // back here while StartAnalysis runs. (byte)drive sends the character code, so 'C'
                // becomes 67.
                analyzeResult = IoloSharedObjects.GetProgramAccelerator(this).StartAnalysis((byte)drive, this);
            }
            catch (COMException coex)
            {
                _logger.Log(string.Format("Iolo Exception on Analyze {0}", coex.StackTrace), Category.Exception, Priority.High);
                NotifyUserOfError();
            }
            catch (Exception ex)
            {
                _logger.Log(string.Format("Iolo Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
                NotifyUserOfError();
            }

            return analyzeResult;
        }



        public void StartOptimize(char drive, StringDictionary options)
        {
            // Only a running optimization blocks this call; the analysis flag is not checked here.
            if (_isOptimizing)
            {
                _logger.Log("Optimize already running", Category.Info, Priority.Medium);
                return;
            }

            _isOptimizing = true;
            _cancel = false;
            _currentDrive = drive.ToString(CultureInfo.InvariantCulture);

            Task<String> optimizeTask = Task<String>.Factory.StartNew(
                () =>
                {
                    return OptimizeAsync(drive, options);
                });

            // Follows the same pattern as the analysis continuation: clear state first, then
            // report the result, logging any callback failure at debug level.
            optimizeTask.ContinueWith((Task<String> t) =>
                       {
                           _currentDrive = string.Empty;
                           _isOptimizing = false;
                           try
                           {
                               LocalCallback.OnOptimizeComplete(t.Result);
                           }
                           catch (Exception)
                           {
                               _logger.Log("Callback Exception ", Category.Debug, Priority.Medium);
                           }
                       }
                    );
        }


        private String OptimizeAsync(char drive, StringDictionary options)
        {
            String optimizeResult = "";
            try
            {
                // Both keys must be present and hold text that Boolean.Parse accepts, such as
                // "true" or "False". A missing key or any other text throws into the catches
                // below, which yields an empty result and a toast. StringDictionary lookups ignore
                // key case.
                optimizeResult = IoloSharedObjects.GetProgramAccelerator(this).StartOptimization((byte)drive,
                    Boolean.Parse(options["deep"]), Boolean.Parse(options["DeleteJunkFiles"]), this, true);
            }
            catch (COMException coex)
            {
                _logger.Log(string.Format("Iolo Exception on Analyze {0}", coex.StackTrace), Category.Exception, Priority.High);
                NotifyUserOfError();
            }
            catch (Exception ex)
            {
                _logger.Log(string.Format("Iolo Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
                NotifyUserOfError();
            }

            return optimizeResult;
        }

        /// <summary>
        /// Only raises the flag. The run stops when the engine next polls GetCancel, and the
        /// running flags clear in the task's continuation.
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }

        public Boolean IsAnalyzing()
        {
            return _isAnalyzing;
        }

        /// <summary>
        /// Returns the same flag for every tool and operation.
        /// </summary>
        public bool GetCancel(Tools toolId, Operations operation)
        {
            return _cancel;
        }

        /// <summary>
        /// The engine's tool and operation enums are converted with IoloConverters before
        /// forwarding. A failing client callback is logged and swallowed, so it cannot break the
        /// engine's run.
        /// </summary>
        public void OnToolBegin(Tools toolId, Operations operation)
        {
            try
            {
                LocalCallback.OnToolStart(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
            }
            catch (Exception)
            {
                _logger.Log("Callback Exception ", Category.Debug, Priority.Medium);
            }
        }

        public void OnToolEnd(Tools toolId, Operations operation)
        {
            try
            {
                LocalCallback.OnToolEnd(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
            }
            catch (Exception)
            {
                _logger.Log("Callback Exception ", Category.Debug, Priority.Medium);
            }
        }

        public void OnToolProgress(Tools toolId, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate)
        {
            try
            {
                LocalCallback.OnProgress(IoloConverters.ConvertToVcOperation(operation), overallPct, overallPct, msg, indeterminate);
            }
            catch (Exception)
            {
                _logger.Log("Callback Exception " + overallPct, Category.Debug, Priority.Medium);
            }
        }
        #endregion

        /// <summary>
        /// Resolves the notification service on each call and shows a long toast with the localized
        /// failure text; the returned task is not awaited.
        /// </summary>
        private void NotifyUserOfError()
        {
            INotification notification = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INotification>();
            var resMsg = _localization.GetLocalizedResource<String>("", "01.5.11_OptimizationFailed_10");
            notification.NotifyUserAsync(false, resMsg, "", NotificationType.Normal, ToastDuration.Long, "");
        }
    }
}
