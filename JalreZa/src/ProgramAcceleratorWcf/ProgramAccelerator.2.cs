/*
 * Provides both ends of the program optimizer. On the service side, the constructor captures the
 * incoming operation context, watches its channel for closing and faults, and gets a
 * ProgramAcceleratorImpl with this object as callback. Operations then go to that impl, and its
 * events are sent back only while CanCommunicate holds. On the client side, every operation goes
 * through VCAdminProgramAcceleratorProxy, which prepares localization and the admin service and
 * rebuilds the proxy when needed. When that property yields null, queries return false or an empty
 * string and commands do nothing. Callbacks that reach the client are relayed to LocalCallback.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.IO;
using System.ServiceModel;
using System.Xml;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.WcfLocalization;
using PELVOVANIntegrations.Tools;

namespace JalreZa.ProgramAcceleratorWcf
{
    /// <summary>
    /// Reentrant lets a callback reach this client while it is inside an outgoing call on the same
    /// proxy.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    [Export(typeof(IProgramOptimizer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProgramAccelerator : IoloBase, IProgramOptimizer, IProgramOptimizerCallBack
    {
        #region Private Variables
        /// <summary>
        /// Service side only. This is the operation context that created this instance, and its
        /// callback channel carries every event back to the client.
        /// </summary>
        private readonly OperationContext _context;
        /// <summary>
        /// Service side only; assigned once in the constructor.
        /// </summary>
        private readonly ProgramAcceleratorImpl _impl;
        /// <summary>
        /// Raised by LostChannel when the client channel starts closing, closes or faults. Nothing
        /// shown clears it, so once set, no further callbacks are sent.
        /// </summary>
        private bool _isClientDown;
        /// <summary>
        /// Client side: set in the constructor and replaced inside VCAdminProgramAcceleratorProxy.
        /// A non-null value is also the flag that selects the client path.
        /// </summary>
        private ProgramAcceleratorProxy _proxy;
        #endregion
        /// <summary>
        /// AllowDefault lets composition leave this null when there is no export; the property
        /// below then looks the service up through ApplicationService.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationVCAdminServiceContract _localizationVCAdminService;
        [Import(typeof(ILocalizationSupport))]
        private ILocalizationSupport _LocalizationSupport;
        /// <summary>
        /// Runs its full preparation on every read, not only the first, and returns null whenever
        /// any step throws or the admin service does not signal readiness.
        /// </summary>
        private ProgramAcceleratorProxy VCAdminProgramAcceleratorProxy
        {
            get
            {
                try
                {
                    if (_localizationVCAdminService == null)
                        _localizationVCAdminService = ApplicationService.GetInstanceOf<ILocalizationVCAdminServiceContract>();
                    // Pushes the current culture name from _LocalizationSupport to the
                    // localization admin service on each access.
                    _localizationVCAdminService.SetUICultureInfo(_LocalizationSupport.GetCurrentCultureName());
                    // The proxy is created or checked only when OpenVCAdminServic returns true.
                    // When it returns false, the existing _proxy is returned as it is.
                    if (VCCommonFunc.Instance.OpenVCAdminServic())
                    {
                        if (_proxy == null)
                        {
                            // Callbacks for this proxy are dispatched to this object.
                            // WaitForVCAdminEvent receives the field by ref, so it can replace the
                            // proxy before it is returned.
                            _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
                            // If the admin service does not signal readiness, the proxy is aborted
                            // and left closed, so the next access tries again.
                            if (!ProgramAcceleratorProxy.WaitForVCAdminEvent(new InstanceContext(this), ref _proxy))
                            {
                                _proxy.Abort();
                                return null;
                            }
                        }
                        else
                        {
                            // A proxy in the Created or Opened state is returned as it is. A
                            // closed, closing or faulted one is aborted and rebuilt the same way
                            // as a first connection.
                            if (_proxy.State == CommunicationState.Closed || _proxy.State == CommunicationState.Closing ||
                                _proxy.State == CommunicationState.Faulted)
                            {
                                _proxy.Abort();
                                _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
                                if (!ProgramAcceleratorProxy.WaitForVCAdminEvent(new InstanceContext(this), ref _proxy))
                                {
                                    _proxy.Abort();
                                    return null;
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Any failure aborts the proxy and returns null, which callers treat as "no result".
                    if (_proxy != null)
                        _proxy.Abort();
                    return null;
                }
                return _proxy;
            }

        }

        private readonly ILogger _logger = ApplicationService.GetInstanceOf<ILogger>();
        /// <summary>
        /// Program Optimize constructor'ı
        /// </summary>
        public ProgramAccelerator()
        {
            if (AppCore.HostProcess != VCHostProcess.iolo)
            {
                _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
            }
            else
            {
                _context = OperationContext.Current;
                // All three channel events lead to LostChannel, so the disconnect is noticed as
                // soon as the client channel starts shutting down.
                _context.Channel.Closing += LostChannel;
                _context.Channel.Closed += LostChannel;
                _context.Channel.Faulted += LostChannel;
                //iolo programAccelerator objesi
                _impl = ProgramAcceleratorImpl.GetInstance(this);
            }
        }

        /// <summary>
        /// iolo ProgramOptimize bağlantısı kontrolu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LostChannel(object sender, EventArgs e)
        {
            _isClientDown = true;
        }

        /// <summary>
        /// ITool ToolName implementasyonu
        /// </summary>
        public override string ToolName { get { return "ProgramAccelerator"; } }

        /// <summary>
        /// Tool Description implementasyonu
        /// </summary>
        public override string ToolDescription { get { return "Program Optimization"; } }

        /// <summary>
        /// ProgramOptimize optimizasyon metodu
        /// </summary>
        /// <returns></returns>
        public bool IsOptimizing()
        {
            // Service side: the impl answers directly.
            if (_proxy == null)
            {
                return _impl.IsOptimizing();
            }
            var result = false;
            // The property is read twice, once for the test and once for the call, so its culture
            // push and connection check run twice per query. The result stays false when no proxy
            // is available.
            if (VCAdminProgramAcceleratorProxy != null)
            {
                result = VCAdminProgramAcceleratorProxy.IsOptimizing();
            }
            return result;
        }

        /// <summary>
        /// Program Optimizer için current drive
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDrive()
        {
            if (_proxy == null)
            {
                return _impl.GetCurrentDrive();
            }
            var result = string.Empty;
            // Stays empty when no admin-service proxy is available.
            if (VCAdminProgramAcceleratorProxy != null)
            {
                result = VCAdminProgramAcceleratorProxy.GetCurrentDrive();
            }
            return result;
        }

        /// <summary>
        /// Interface'te definedir
        /// </summary>
        public IProgramOptimizerCallBack LocalCallback { get; set; }

        /// <summary>
        /// Analize başlar
        /// </summary>
        /// <param name="drive"></param>
        /// <param name="options"></param>
        public void StartAnalyze(char drive, StringDictionary options)
        {
            if (_proxy == null)
            {
                _impl.StartAnalyze(drive, options);
            }
            else
            {
                // The command is skipped silently when no proxy is available; the caller gets no
                // error.
                if (VCAdminProgramAcceleratorProxy != null)
                    VCAdminProgramAcceleratorProxy.StartAnalyze(drive, options);
            }
        }

        /// <summary>
        /// Optimize eder
        /// </summary>
        /// <param name="drive"></param>
        /// <param name="options"></param>
        public void StartOptimize(char drive, StringDictionary options)
        {
            if (_proxy == null)
            {
                _impl.StartOptimize(drive, options);
            }
            else
            {
                if (VCAdminProgramAcceleratorProxy != null)
                    VCAdminProgramAcceleratorProxy.StartOptimize(drive, options);
            }
        }

        /// <summary>
        /// Optimize etme gerçekleşirken iptal edilebilir
        /// </summary>
        public void Cancel()
        {
            if (_proxy == null)
            {
                // Service side: cancellation goes straight to the impl.
                _impl.Cancel();
            }
            else
            {
                if (VCAdminProgramAcceleratorProxy != null)
                    VCAdminProgramAcceleratorProxy.Cancel();
            }
        }

        /// <summary>
        /// Analizin başlatılıp başlatılmadığını döner
        /// </summary>
        /// <returns></returns>
        public bool IsAnalyzing()
        {
            if (_proxy == null)
            {
                return _impl.IsAnalyzing();
            }
            var result = false;
            if (VCAdminProgramAcceleratorProxy != null)
            {
                result = VCAdminProgramAcceleratorProxy.IsAnalyzing();
            }
            return result;
        }

        /// <summary>
        /// Progress bayı update eder ICallback'ten geliyor
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="percent"></param>
        /// <param name="overallPercent"></param>
        /// <param name="message"></param>
        /// <param name="isIndeterminate"></param>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message,
          bool isIndeterminate)
        {
            // The client side relays the event to LocalCallback. The service side sends it only
            // while CanCommunicate holds and otherwise drops it.
            if (_proxy != null)
            {
                LocalCallback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
            else if (CanCommunicate())
            {
                var callback = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                callback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
        }

        /// <summary>
        /// Optimization tamamlanır
        /// <para>Optimization bittiğinde</para>
        /// <para>Impl'de csharp ve cpp lib kullanılarak result set edilir</para>
        /// </summary>
        /// <param name="result"></param>
        public void OnOptimizeComplete(string result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnOptimizeComplete(result);
            }
            else if (CanCommunicate())
            {
                try
                {
                    // A non-empty result is parsed as XML, saved as OptimizeResult.xml under
                    // VCPathManager.VCProgramDataPath, and replaced by an empty string. For
                    // example, a well-formed document is saved and "" is sent. Text that LoadXml
                    // cannot parse throws before result is cleared, so no file is written and the
                    // original string is sent.
                    if (!string.IsNullOrEmpty(result))
                    {
                        string filepath = Path.Combine(VCPathManager.VCProgramDataPath, "OptimizeResult.xml").ToString();
                        XmlDocument doc = new XmlDocument();
                        // A null XmlResolver keeps the parser from fetching external DTDs or
                        // entities while it loads the result.
                        doc.XmlResolver = null;
                        doc.LoadXml(result);
                        // Save overwrites a file left at the same path by an earlier optimization.
                        doc.Save(filepath);
                        result = string.Empty;
                    }
                }
                catch (Exception Ex)
                {
                }
                // Reached whether or not the save succeeded, so completion is reported while the
                // channel is usable.
                var callback = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                callback.OnOptimizeComplete(result);
            }
        }

        /// <summary>
        /// Analiz bitince
        /// </summary>
        /// <param name="result"></param>
        public void OnAnalyzeComplete(string result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnAnalyzeComplete(result);
            }
            else if (CanCommunicate())
            {
                var callback = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                callback.OnAnalyzeComplete(result);
            }
        }

        /// <summary>
        /// İşlem başlarken bildirilir
        /// </summary>
        /// <param name="tool"></param>
        /// <param name="operation"></param>
        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolStart(tool, operation);
            }
            else if (CanCommunicate())
            {
                var callback = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                callback.OnToolStart(tool, operation);
            }
        }

        /// <summary>
        /// İşlem bitince
        /// </summary>
        /// <param name="tool"></param>
        /// <param name="operation"></param>
        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolEnd(tool, operation);
            }
            else if (CanCommunicate())
            {
                var callback = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                callback.OnToolEnd(tool, operation);
            }
        }

        /// <summary>
        /// Görsel denemesi
        /// </summary>
        /// <param name="volume"></param>
        /// <param name="bitmap"></param>
        public void OnImageChanged(byte volume, byte[] bitmap)
        {
            // The host raises MaxItemsInObjectGraph for operations whose names start with OnImage,
            // which covers this one and OnImageComplete.
            if (_proxy != null)
            {
                LocalCallback.OnImageChanged(volume, bitmap);
            }
            else if (CanCommunicate())
            {
                var callback = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                callback.OnImageChanged(volume, bitmap);
            }
        }

        /// <summary>
        /// Reports the final image data for a volume, relayed by the same rules as OnImageChanged.
        /// </summary>
        public void OnImageComplete(byte volume, string data)
        {
            if (_proxy != null)
            {
                LocalCallback.OnImageComplete(volume, data);
            }
            else if (CanCommunicate())
            {
                var callback = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                callback.OnImageComplete(volume, data);
            }
        }

        /// <summary>
        /// Yapılan işlemin devam etmesi kontrolu
        /// </summary>
        /// <param name="_proxy"></param>
        private void PrepareProxy(ref ProgramAcceleratorProxy _proxy)
        {
            if (_proxy.State == CommunicationState.Closed
                || _proxy.State == CommunicationState.Closing
                || _proxy.State == CommunicationState.Faulted)
            {
                _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
            }
        }


        /// <summary>
        /// Checked before every service-side callback. Sending on a closed or faulted channel
        /// throws, so events are dropped instead, as they are once LostChannel has fired.
        /// </summary>
        private bool CanCommunicate()
        {
            return ((_context.Channel.State != CommunicationState.Faulted
                   && _context.Channel.State != CommunicationState.Closed
                   && _context.Channel.State != CommunicationState.Closing)
                   && !_isClientDown);
        }

    }
}
