/*
 * Client side of the same contract over a named-pipe duplex WCF channel. Every IProgramOptimizer
 * call is forwarded through Channel, and any exception is logged and replaced by a default value
 * (false or an empty string) instead of reaching the caller. The callback InstanceContext passed
 * to the constructor receives the service's events. WaitForVCAdminEvent is the retrying way to
 * open the proxy, rebuilding it after each failed attempt.
 */
using System;
using System.ServiceModel;
using System.Linq;
using PELVOVANIntegrations.Tools;
using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.Logger;
using System.ServiceModel.Channels;
using System.Collections.Specialized;

namespace JalreZa.ProgramAcceleratorWcf
{
    public class ProgramAcceleratorProxy : DuplexClientBase<IProgramOptimizer>, IProgramOptimizer
    {
        /// <summary>
        /// Message size, array length, string length and buffer pool are all capped at
        /// Constants.MAX_WCF_DATA_SIZE, and send and receive timeouts are infinite, so long runs
        /// and large image payloads neither time out nor hit the default quotas.
        /// </summary>
        public ProgramAcceleratorProxy(InstanceContext callbackInstance)
            : base(callbackInstance, new NetNamedPipeBinding { ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas
        { MaxArrayLength = Constants.MAX_WCF_DATA_SIZE, MaxStringContentLength = Constants.MAX_WCF_DATA_SIZE }, ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue,
        MaxBufferPoolSize   = Constants.MAX_WCF_DATA_SIZE, MaxReceivedMessageSize = Constants.MAX_WCF_DATA_SIZE }, AbstractWcfHost<ProgramAccelerator, IProgramOptimizer>.EndpointAddress())
        {
            // A duplex contract description includes its callback operations, so this reaches the
            // OnImage callbacks and raises their object-graph limit to 1,000,000 items for large
            // byte arrays.
            foreach (var op in Endpoint.Contract.Operations.Where(op => op.Name.StartsWith("OnImage")))
            {
                var dataContractSerializerOperationBehavior = op.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>()
                   as System.ServiceModel.Description.DataContractSerializerOperationBehavior;
                dataContractSerializerOperationBehavior.MaxItemsInObjectGraph = 1000000;
            }
        }

        #region Interfaces
        public Boolean IsOptimizing()
        {
            var optimizing = false;
            try
            {
                // A broken channel yields false, so callers cannot tell a failure from an idle
                // service.
                optimizing = Channel.IsOptimizing();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
            return optimizing;
        }

        public String GetCurrentDrive()
        {
            var drive = string.Empty;
            try
            {
                // Returns empty on failure, which matches the service's value after a completed
                // run.
                drive = Channel.GetCurrentDrive();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
            return drive;
        }

        public IProgramOptimizerCallBack LocalCallback { get; set; }

        public void StartAnalyze(char drive, StringDictionary options)
        {
            try
            {
                Channel.StartAnalyze(drive, options);
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
        }

        public void StartOptimize(char drive, StringDictionary options)
        {
            try
            {
                Channel.StartOptimize(drive, options);
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
        }

        public void Cancel()
        {
            try
            {
                Channel.Cancel();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
        }

        public Boolean IsAnalyzing()
        {
            var analyzing = false;
            try
            {
                analyzing = Channel.IsAnalyzing();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }

            return analyzing;
        }
        #endregion

        /// <summary>
        /// Wait for VCAdmin to be waked up..
        /// </summary>
        public static bool WaitForVCAdminEvent(InstanceContext context, ref ProgramAcceleratorProxy instance)
        {
            var ret = false;

            int attempts, maxAttempts;
            // Makes up to 100 attempts about one second apart, roughly 100 seconds at worst. A
            // faulted WCF client cannot be reopened, so each failure aborts it and builds a fresh
            // proxy with the same callback context; ref hands the working instance back to the
            // caller.
            for (attempts = 0, maxAttempts = 100; attempts < maxAttempts; attempts++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new ProgramAcceleratorProxy(context);
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            // A break leaves attempts below 100, so equality means every attempt failed.
            if (attempts != maxAttempts)
                ret = true;

            return ret;
        }

        private void ExceptionLog(string message)
        {
            // Resolved on each call; if no logger is registered, the message is dropped.
            var logger = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();
            if (logger != null)
                logger.Log("ProgramAcceleratorProxy: " + message, Category.Exception, Priority.Medium);
        }
    }

}
