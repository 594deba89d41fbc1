/*
 * Runs network analysis and optimization on background tasks and reports to the
 * INetworkOptimizerCallBack fixed at construction. It is also the IToolProgress object handed to
 * the network tool. It turns the tool's begin, end and progress events into callback calls and
 * answers cancellation polls from the flag Cancel sets. Each start clears that flag. Every run
 * ends with one completion callback, even when the tool throws, because failures are logged inside
 * the task and replaced by a neutral outcome.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Logger;
using PELVOVANIntegrations.Tools;
using ioloToolsTypeLib;
namespace JalreZa.NetBoosterWcf
{
    public class NetBoosterImpl : INetworkOptimizer, IToolProgress
    {
        public INetworkOptimizerCallBack LocalCallback { get; set; }

        private ILogger _logger = ApplicationService.GetInstanceOf<ILogger>();

        public NetBoosterImpl(INetworkOptimizerCallBack callback)
        {
            LocalCallback = callback;
        }

        public void StartOptimize(NetworkConnectionTypes type, StringDictionary options)
        {
            _cancel = false;
            // The caller returns at once and hears of the end only through OnOptimizeComplete.
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    IoloSharedObjects.GetNetBooster(this).StartOptimization(ConvertToIoloNetworkConnectionType(type), null);
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the task always finishes normally.
                    _logger.Log(String.Format("Iolo Exception on NetBoosterImpl StartOptimize {0}", ex.StackTrace), Category.Exception, Priority.High);
                }
                
            });

            // Runs after success and failure alike. OnOptimizeComplete carries no result, so the
            // client cannot tell the two apart from it.
            task.ContinueWith(t => LocalCallback.OnOptimizeComplete());
        }

        public void StartAnalyze(NetworkConnectionTypes type, StringDictionary options)
        {
            _cancel = false;
            var task = Task<bool>.Factory.StartNew(() =>
            {
                try
                {
                    // The bool that SettingsOptimized returns for the converted connection type is
                    // the analysis result.
                    return IoloSharedObjects.GetNetBooster(this).SettingsOptimized(ConvertToIoloNetworkConnectionType(type));
                }
                catch (COMException ex)
                {
                    // COM failures and all other exceptions are handled the same way. They are
                    // logged and reported as false, the same value as a negative answer.
                    _logger.Log(String.Format("Iolo Exception on NetBoosterImpl StartAnalyze {0}", ex.StackTrace), Category.Exception, Priority.High);
                    return false;
                }
                catch (Exception Ex)
                {
                    _logger.Log(String.Format("Iolo Exception on NetBoosterImpl StartAnalyze {0}", Ex.StackTrace), Category.Exception, Priority.High);
                    return false;
                }

            });

            task.ContinueWith(t => LocalCallback.OnAnalyzeComplete(t.Result));
        }

        private bool _cancel;
        public void Cancel()
        {
            // The tool sees this on its next GetCancel poll; the next start resets it.
            _cancel = true;
        }

        #region IToolProgress

        public bool GetCancel(Tools toolId, Operations operation)
        {
            return _cancel;
        }

        public void OnToolBegin(Tools toolId, Operations operation)
        {
            LocalCallback.OnToolStart(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolEnd(Tools toolId, Operations operation)
        {
            LocalCallback.OnToolEnd(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolProgress(Tools toolId, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate)
        {
            // OnProgress has no slot for the tool id, so it is dropped.
            LocalCallback.OnProgress(IoloConverters.ConvertToVcOperation(operation), overallPct, overallPct, msg, indeterminate);
        }
        #endregion

        /// <summary>
        /// NetworkConnectionType dönüşümü
        /// </summary>
        /// <param name="vcType"></param>
        /// <returns></returns>
        public NetConnectionType ConvertToIoloNetworkConnectionType(NetworkConnectionTypes vcType)
        {
            // new NetConnectionType() is the enum's default zero value. A type outside the three
            // cases below returns it unchanged.
            var ionetConnectionType = new NetConnectionType();
            switch (vcType)
            {
                // Each known type maps one-to-one; for example, Wireless becomes nctWireless.
                case NetworkConnectionTypes.Ethernet:
                    ionetConnectionType = NetConnectionType.nctEthernet;
                    break;
                case NetworkConnectionTypes.Wired:
                    ionetConnectionType = NetConnectionType.nctWired;
                    break;
                case NetworkConnectionTypes.Wireless:
                    ionetConnectionType = NetConnectionType.nctWireless;
                    break;
            }
            return ionetConnectionType;
        }
    }
}
