/*
 * Runs memory analysis and compaction on background tasks and reports progress and results through
 * LocalCallback. One instance serves the whole process. GetInstance creates it under a lock and
 * rebinds LocalCallback on every call, so events go to whichever MemoryMechanic called last. As
 * the IToolProgress object handed to the memory compactor, it turns tool events into
 * IMemoryOptimizerCallback calls. It answers cancellation polls from the flag Cancel sets.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Logger;
using PELVOVANIntegrations.Tools;
using ioloToolsTypeLib;

namespace JalreZa.MemoryMechanicWcf
{
	public class MemoryMechanicImpl : IMemoryOptimizer, IToolProgress
    {

        #region IMemoryOptimizer

		private static readonly object LockObject = new object();
		private static MemoryMechanicImpl _instance;
		private readonly ILogger _logger = ApplicationService.GetInstanceOf<ILogger>();
		public IMemoryOptimizerCallback LocalCallback { get; set; }

    	private MemoryMechanicImpl()
		{
		}

		/// <summary>
		/// Creation and the callback swap both happen under LockObject, so concurrent first calls
		/// still end up with a single instance.
		/// </summary>
		public static MemoryMechanicImpl GetInstance(IMemoryOptimizerCallback callback)
		{
			lock (LockObject)
			{
				if (_instance == null)
				{
					_instance = new MemoryMechanicImpl();
				}
				_instance.LocalCallback = callback;
				return _instance;
			}
		}

		public void StartAnalyze(StringDictionary options)
		{
			_cancel = false;
			// StartNew returns at once and the analysis runs on a thread-pool task. The caller
			// learns the outcome only through OnAnalyzeComplete.
			var task = Task<string>.Factory.StartNew(() =>
            {
                try
                {
                    return IoloSharedObjects.GetMemoryCompactor(this).StartAnalysis();
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged. The failure becomes an empty result, so the
                    // continuation still reports completion.
                    _logger.Log(String.Format("Iolo Exception on MemoryMechanicImpl StartAnalyze {0}", ex.StackTrace), Category.Exception, Priority.High);
                    return String.Empty;
                }
				
			});

			// The try/catch inside the task keeps t.Result from throwing, so this continuation
			// runs after success and failure alike; an empty string marks a failed run.
			task.ContinueWith(t => LocalCallback.OnAnalyzeComplete(t.Result));
		}

		public void StartCompaction(StringDictionary options)
		{
			_cancel = false;
			var task = Task<string>.Factory.StartNew(() =>
			{
				try
				{
				   // bool.Parse accepts "true" or "false" in any letter case. A missing "deep" key
				   // reads as null from the StringDictionary, and bool.Parse(null) throws. The
				   // catch turns that into an empty result, as it does for a null options
				   // dictionary.
				   return IoloSharedObjects.GetMemoryCompactor(this).StartCompact(bool.Parse(options["deep"]));
				}
				catch (Exception ex)
				{
					_logger.Log(String.Format("Iolo Exception on MemoryMechanicImpl StartCompaction {0}", ex.StackTrace), Category.Exception, Priority.High);
					return String.Empty;
				}

			});

			task.ContinueWith(t => LocalCallback.OnCompactionComplete(t.Result));
		}

    	/// <summary>
    	/// Set by Cancel and cleared when a new analysis or compaction starts on the shared
    	/// instance.
    	/// </summary>
    	private bool _cancel;
        public void Cancel()
        {
            // The compactor sees this on its next GetCancel poll.
            _cancel = true;
        }
		#endregion
        #region IToolProgress

    	public bool GetCancel(Tools toolId, Operations operation)
        {
            return _cancel;
        }

        public void OnToolBegin(Tools toolId, Operations operation)
        {
            // Tool and operation ids from the type library are mapped to the ToolTypes and
            // ToolOperations values the callback contract uses.
            LocalCallback.OnToolStart(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolEnd(Tools toolId, Operations operation)
        {
            LocalCallback.OnToolEnd(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolProgress(Tools toolId, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate)
        {
			// OnProgress has no tool argument, so only the operation is converted and the tool id
			// is not passed on.
			LocalCallback.OnProgress(IoloConverters.ConvertToVcOperation(operation), overallPct, overallPct, msg, indeterminate);
        }
        #endregion
    }
}
