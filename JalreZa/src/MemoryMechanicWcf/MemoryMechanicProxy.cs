/*
 * Client side of the duplex named-pipe connection to the memory optimizer service. Calls go
 * straight to the WCF channel, and callbacks reach the object inside the InstanceContext passed to
 * the constructor.
 */
using System;
using System.Collections.Specialized;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.MemoryMechanicWcf
{
	public class MemoryMechanicProxy : DuplexClientBase<IMemoryOptimizer>, IMemoryOptimizer
	{
		public IMemoryOptimizerCallback LocalCallback { get; set; }

		/// <summary>
		/// Send and receive timeouts of TimeSpan.MaxValue keep long runs and quiet gaps between
		/// callbacks from timing out the channel. The address is the one MemoryMechanicHost
		/// exposes.
		/// </summary>
		public MemoryMechanicProxy(InstanceContext callbackInstance)
			: base(
				callbackInstance, new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
				new EndpointAddress(MemoryMechanicHost.EndpointAddress().Uri))
		{
		}

		public void StartAnalyze(StringDictionary options)
		{
			Channel.StartAnalyze(options);
		}

		public void StartCompaction(StringDictionary options)
		{
			Channel.StartCompaction(options);
		}

		public void Cancel()
		{
			Channel.Cancel();
		}
	}
}
