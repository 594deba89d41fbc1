/*
 * Provides both ends of the network optimizer, split in the constructor. Outside the
 * VCHostProcess.iolo host, a NetBoosterProxy carries the calls and its callbacks are relayed to
 * LocalCallback. Inside that host, a NetBoosterImpl does the work and its events return over the
 * callback channel of the captured operation context. Here the impl belongs to this instance
 * rather than to the process. Each method tests _proxy != null to pick its path.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.ServiceModel;
using MiteVelToolkit.App.AppCore;
using PELVOVANIntegrations.Tools;

namespace JalreZa.NetBoosterWcf
{
    /// <summary>
    /// ConcurrencyMode.Single delivers client-side callbacks one at a time, so this proxy's
    /// callbacks never enter LocalCallback concurrently.
    /// </summary>
    [Export(typeof(INetworkOptimizer))]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NetBooster:IoloBase, INetworkOptimizer, INetworkOptimizerCallBack
    {
        #region Private Variables
        /// <summary>
        /// Set only on the client side; a non-null value selects the proxy path in every method.
        /// </summary>
        private NetBoosterProxy _proxy;
        private readonly OperationContext _context;
        /// <summary>
        /// Created by the first service-side StartAnalyze or StartOptimize and reused afterwards.
        /// It is volatile so that a later call on another thread sees the assignment.
        /// </summary>
        private volatile NetBoosterImpl _impl;
        #endregion
        public NetBooster()
        {
            if (AppCore.HostProcess != VCHostProcess.iolo)
            {
                _proxy = new NetBoosterProxy(new InstanceContext(this));
            }
            else
            {
                _context = OperationContext.Current;
            }
        }
        /// <summary>
        /// Swaps out a proxy that is closed, closing or faulted. The ref parameter shadows the
        /// field, so callers that pass the field replace it.
        /// </summary>
        private void PrepareProxy(ref NetBoosterProxy _proxy)
        {
            if (_proxy.State == CommunicationState.Closed
                || _proxy.State == CommunicationState.Closing
                || _proxy.State == CommunicationState.Faulted)
            {
                _proxy = new NetBoosterProxy(new InstanceContext(this));
            }
        }

        #region INetworkOptimizerCallBack
        public INetworkOptimizerCallBack LocalCallback { get; set; }

        /// <summary>
        /// The client side relays the event to the local consumer, and the service side sends it
        /// back over the captured context's callback channel.
        /// </summary>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            if (_proxy != null)
            {
                LocalCallback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
            else
            {
                var callback = _context.GetCallbackChannel<INetworkOptimizerCallBack>();
                callback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
        }

        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolStart(tool, operation);
            }
            else
            {
                var callback = _context.GetCallbackChannel<INetworkOptimizerCallBack>();
                callback.OnToolStart(tool, operation);
            }
        }

        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolEnd(tool, operation);
            }
            else
            {
                var callback = _context.GetCallbackChannel<INetworkOptimizerCallBack>();
                callback.OnToolEnd(tool, operation);
            }
        }

        public void OnOptimizeComplete()
        {
            if (_proxy != null)
            {
                LocalCallback.OnOptimizeComplete();
            }
            else
            {
                var callback = _context.GetCallbackChannel<INetworkOptimizerCallBack>();
                callback.OnOptimizeComplete();
            }
        }

        /// <summary>
        /// The bool comes from NetBoosterImpl.StartAnalyze. It is the tool's SettingsOptimized
        /// answer, or false after any failure.
        /// </summary>
        public void OnAnalyzeComplete(bool result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnAnalyzeComplete(result);
            }
            else
            {
                var callback = _context.GetCallbackChannel<INetworkOptimizerCallBack>();
                callback.OnAnalyzeComplete(result);
            }
        }
        #endregion

        #region INetworkOptimizer

        public void StartAnalyze(NetworkConnectionTypes type, StringDictionary options)
        {
            if (_proxy != null)
            {
                // A dead proxy is recreated before the call is forwarded.
                PrepareProxy(ref _proxy);
                _proxy.StartAnalyze(type, options);
            }
            else
            {
                // One impl serves every call, so Cancel reaches the one running the work; the
                // network tool keeps the progress sink it was first created with.
                var impl = _impl ?? (_impl = new NetBoosterImpl(this));
                impl.StartAnalyze(type, options);
            }
        }

        public void StartOptimize(NetworkConnectionTypes type, StringDictionary options)
        {
            if (_proxy != null)
            {
                PrepareProxy(ref _proxy);
                _proxy.StartOptimize(type, options);
            }
            else
            {
                // This is the same lazily created impl that StartAnalyze uses, so a single Cancel
                // reaches either operation.
                var impl = _impl ?? (_impl = new NetBoosterImpl(this));
                impl.StartOptimize(type, options);
            }
        }

        public void Cancel()
        {
            if (_proxy != null)
            {
                PrepareProxy(ref _proxy);
                _proxy.Cancel();
            }
            else
            {
                // Cancel the instance running the work, so the flag reaches an operation already
                // in progress.
                var impl = _impl ?? new NetBoosterImpl(this);
                impl.Cancel();
            }
        }
        #endregion
        /// <summary>
        /// Fixed identification strings for this tool.
        /// </summary>
        public string ToolName { get { return "NetBooster"; } }

        public string ToolDescription { get { return "Internet Optimization"; } }
    }
}
