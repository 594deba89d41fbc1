/*
 * Provides both the client and the service end of the memory optimizer, and the constructor picks
 * one per instance. Outside the VCHostProcess.iolo host, operations go through a
 * MemoryMechanicProxy. The service's callbacks then land back on this object and are relayed to
 * LocalCallback. Inside that host, operations go to the process-wide MemoryMechanicImpl with this
 * object as its callback. The impl's events return over the callback channel of the WCF operation
 * that created this instance. Each method picks its path only by testing whether _proxy is null.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.ServiceModel;
using MiteVelToolkit.App.AppCore;
using PELVOVANIntegrations.Tools;

namespace JalreZa.MemoryMechanicWcf
{
	/// <summary>
	/// ConcurrencyMode.Multiple lets client-side callbacks arrive on several threads at once, so
	/// whatever LocalCallback points to must tolerate concurrent calls. MEF hands out one shared
	/// instance for the IMemoryOptimizer export.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IMemoryOptimizer))]
	public class MemoryMechanic : IoloBase, IMemoryOptimizer, IMemoryOptimizerCallback
	{
		#region Private Member Variables
		/// <summary>
		/// Set only on the client side. Besides being the channel to the service, a non-null value
		/// is the mode flag every operation and callback method reads. PrepareProxy may swap it for
		/// a fresh proxy.
		/// </summary>
		private MemoryMechanicProxy _proxy;
		/// <summary>
		/// Captured only on the service side, from the call that led to this instance. Callbacks
		/// raised later from worker tasks are sent on its callback channel.
		/// </summary>
		private readonly OperationContext _context;
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public MemoryMechanic()
		{
			if (AppCore.HostProcess != VCHostProcess.iolo)
			{
				// Wrapping this object in the InstanceContext makes the service's callbacks arrive
				// at this instance's IMemoryOptimizerCallback methods.
				_proxy = new MemoryMechanicProxy(new InstanceContext(this));
			}
			else
			{
				_context = OperationContext.Current;
			}
		}

		#region IMemoryOptimizer

		/// <summary>
		/// The consumer's sink for client-side callbacks. The callback methods call it without a
		/// null check, so it has to be set before a started operation reports back.
		/// </summary>
		public IMemoryOptimizerCallback LocalCallback { get; set; }


		public void StartAnalyze(StringDictionary options)
		{
			if (_proxy == null)
			{
				// Service side: GetInstance rebinds the shared impl's callback to this instance
				// before the work starts.
				var impl = MemoryMechanicImpl.GetInstance(this);
				impl.StartAnalyze(null);
			}
			else
			{
				// A closed, closing or faulted proxy is replaced first; one still Created or
				// Opened is reused.
				PrepareProxy(ref _proxy);
				_proxy.StartAnalyze(null);
			}
		}

		public void StartCompaction(StringDictionary options)
		{
			if (_proxy == null)
			{
				var impl = MemoryMechanicImpl.GetInstance(this);
				// Options pass through unchanged; the impl reads their "deep" entry.
				impl.StartCompaction(options);
			}
			else
			{
				PrepareProxy(ref _proxy);
				_proxy.StartCompaction(options);
			}
		}

		public void Cancel()
		{
			if (_proxy == null)
			{
				// Cancel only sets a flag on the shared impl, which the running tool reads through
				// GetCancel; nothing here waits for the work to stop.
				MemoryMechanicImpl.GetInstance(this).Cancel();
			}
			else
			{
				PrepareProxy(ref _proxy);
				_proxy.Cancel();
			}
		}

		/// <summary>
		/// Proxy kontrol metodu
		/// </summary>
		/// <param name="_proxy"></param>
		private void PrepareProxy(ref MemoryMechanicProxy _proxy)
		{
			// Only these three states count as unusable. The parameter shadows the field, and
			// callers pass the field by ref, so the field itself is replaced.
			if (_proxy.State == CommunicationState.Closed
			    || _proxy.State == CommunicationState.Closing
			    || _proxy.State == CommunicationState.Faulted)
			{
				_proxy = new MemoryMechanicProxy(new InstanceContext(this));
			}
		}

		/// <summary>
		/// Progress Callback
		/// </summary>
		/// <param name="operation"></param>
		/// <param name="percent"></param>
		/// <param name="overallPercent"></param>
		/// <param name="message"></param>
		/// <param name="isIndeterminate"></param>
		public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message,
			bool isIndeterminate)
		{
			if (_proxy != null)
			{
				// Client side: the service's event is handed to the local consumer unchanged.
				LocalCallback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
			}
			else
			{
				// Service side: the event goes back to the client whose call created this
				// instance.
				var callback = _context.GetCallbackChannel<IMemoryOptimizerCallback>();
				callback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
			}
		}

		/// <summary>
		/// Analiz sonucu 
		/// </summary>
		/// <param name="result"></param>
		public void OnAnalyzeComplete(string result)
		{
			if (_proxy != null)
			{
				LocalCallback.OnAnalyzeComplete(result);
			}
			else
			{
				var callback = _context.GetCallbackChannel<IMemoryOptimizerCallback>();
				callback.OnAnalyzeComplete(result);
			}
		}

		/// <summary>
		/// Compact sonucu
		/// </summary>
		/// <param name="result"></param>
		public void OnCompactionComplete(string result)
		{
			if (_proxy != null)
			{
				LocalCallback.OnCompactionComplete(result);
			}
			else
			{
				var callback = _context.GetCallbackChannel<IMemoryOptimizerCallback>();
				callback.OnCompactionComplete(result);
			}
		}

		/// <summary>
		/// İşlem başlangıcı
		/// </summary>
		/// <param name="tool"></param>
		/// <param name="operation"></param>
		public void OnToolStart(ToolTypes tool, ToolOperations operation)
		{
			if (_proxy != null)
			{
				LocalCallback.OnToolStart(tool, operation);
			}
			else
			{
				var callback = _context.GetCallbackChannel<IMemoryOptimizerCallback>();
				callback.OnToolStart(tool, operation);
			}
		}
		/// <summary>
		/// İşlem bittiğinde
		/// </summary>
		/// <param name="tool"></param>
		/// <param name="operation"></param>
		public void OnToolEnd(ToolTypes tool, ToolOperations operation) 
		{
			if (_proxy != null)
			{
				LocalCallback.OnToolEnd(tool, operation);
			}
			else
			{
				var callback = _context.GetCallbackChannel<IMemoryOptimizerCallback>();
				callback.OnToolEnd(tool, operation);
			}
		}
		#endregion

		#region ITool
		/// <summary>
		/// Aracın ismi
		/// </summary>
		public string ToolName { get { return "MemoryMechanic"; } }

		/// <summary>
		///Araçın açıklaması
		/// </summary>
		public string ToolDescription { get { return "Memory compactor"; } }

		public string ToolBranding { get { return "Powered by iolo"; } }

		/// <summary>
		/// Araç lisanslımı değil mi?
		/// </summary>
		public bool IsLicensed { get { return true; } }
		#endregion

	}
}
