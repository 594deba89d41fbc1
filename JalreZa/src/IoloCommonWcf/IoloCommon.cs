/*
 * Keeps this process's view of the tool library's license state and routes license calls one of
 * two ways. Inside the VCAdmin host process, calls go straight to an in-process IoloCommonImpl. In
 * any other process, they go through a named-pipe IoloCommonProxy to the copy hosted in VCAdmin.
 * The constructor picks the route: a non-null _proxy means each routed call first passes through
 * PrepareProxy, which opens the admin service and rebuilds the channel. IoloStatus is loaded
 * lazily on first read and cached. A parsed /iolo: argument stops the lazy load from overwriting
 * it, but ShowLicenseWarnings and successful proxy refreshes still replace it.
 */
using System;
using System.ServiceModel;
using ioloToolsTypeLib;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVel.Utilities.VCUtilities;
using PELVOVANIntegrations.Tools;
using MiteVelToolkit.Localization;
using System.ComponentModel.Composition;
using MiteVelToolkit.APIs;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.WcfHelper;
using System.Linq;

namespace JalreZa.IoloCommonWcf
{
    /// <summary>
    /// Exported as one shared IIoloCommon part, so importers in the same container see one cached
    /// status; code that builds its own instance with new gets a separate cache.
    /// </summary>
    [Export(typeof(IIoloCommon))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IoloCommon : IIoloCommon
    {
        /// <summary>
        /// Set on the first lazy load, so reading IoloStatus asks the tool library at most once per
        /// instance; later updates come only from explicit refresh, warning or activation calls.
        /// </summary>
        private bool _bRefreshedLicense;
        private IoloLicenseStatus _ioloStatus;
        private IoloCommonProxy _proxy;
        private readonly OperationContext _context;
        private INotification _notification;
        /// <summary>
        /// True once a /iolo: command-line argument has set the status; from then on the lazy load
        /// and later command-line messages leave IoloStatus alone.
        /// </summary>
        private bool _isLicenseArgSet;

        [Import]
        private ILocalizationService _localization;

        public IoloLicenseStatus IoloStatus
        {
            get
            {
                // The first read triggers the load; every later read returns the cached field,
                // even if that load failed and stored Unknown.
                if (_bRefreshedLicense == false)
                    RefreshLicenseStatus2();
                return _ioloStatus;
            }
            private set { _ioloStatus = value; }
        }

        /// <summary>
        /// Filled by the lazy load and by successful refreshes or activations; stays 0 until then.
        /// </summary>
        public int DaysRemaining { get; private set; }

        public void ReleaseIoloObjects()
        {
            // A null proxy means this instance runs inside VCAdmin and owns the COM objects, so it
            // releases them directly.
            if (_proxy == null)
            {
                new IoloCommonImpl().ReleaseIoloObjects();
            }
            else
            {
                // If the admin service cannot be opened, nothing is released on the remote side.
                if (PrepareProxy(ref _proxy))
                    _proxy.ReleaseIoloObjects();
            }
        }

        public bool UACAccepted { get; set; }

        /// <summary>
        /// Reading this can trigger the lazy license load; only the Registered, Trial and
        /// GracePeriod statuses allow tools to run.
        /// </summary>
        public bool CanIoloRun
        {
            get { return IoloStatus == IoloLicenseStatus.Registered || IoloStatus == IoloLicenseStatus.Trial || IoloStatus == IoloLicenseStatus.GracePeriod; }
        }

        public bool ShowUpsell
        {
            // Offers the upsell only when the status is Unknown, which is also what a failed
            // lookup stores.
            get { return IoloStatus == IoloLicenseStatus.Unknown; }
        }

        private ILogger _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();

        /// <summary>
        /// Outside VCAdmin a proxy is created but not opened here; opening happens in PrepareProxy
        /// on the first routed call.
        /// </summary>
        public IoloCommon()
        {
            if (AppCore.HostProcess != VCHostProcess.VCAdmin)
            {
                _proxy = new IoloCommonProxy();
            }
            else
            {
                _context = OperationContext.Current;
            }
            UACAccepted = false;
            // Subscribes to command-line messages, but only outside VCAdmin, so the /iolo:
            // override never applies to the hosted instance.
            this.Initialize();
        }

        /// <summary>
        /// Asks the common functions to start the admin service. On success, a closed, closing or
        /// faulted proxy is aborted and replaced, then WaitForWcf swaps in a new proxy and opens it
        /// with retries. UACAccepted records whether the service could be opened, so a declined
        /// elevation leaves it false.
        /// </summary>
        private bool PrepareProxy(ref IoloCommonProxy proxy)
        {
            bool result = VCCommonFunc.Instance.OpenVCAdminServic();
            if (result)
            {
                if (proxy.State == CommunicationState.Closed || proxy.State == CommunicationState.Closing || proxy.State == CommunicationState.Faulted)
                {
                    proxy.Abort();
                    proxy = new IoloCommonProxy();
                }

                IoloCommonProxy.WaitForWcf(ref proxy);
            }

            UACAccepted = result;
            return result;
        }


        private void RefreshLicenseStatus2()
        {
            // Set before the lookup, so a failed lookup is not retried on each read.
            _bRefreshedLicense = true;

            IoloLicenseStatus status;
            int daysRemaining;
            string email;
            string key;


            RefreshLicenseStatus(out status, out daysRemaining, out email, out key);
            
            // A status forced by the command line wins over the library's answer; only the lazy
            // path honours this.
            if (false == _isLicenseArgSet)
            {
                IoloStatus = status;
                DaysRemaining = daysRemaining;
            }
        }

        /// <summary>
        /// Subscribe to CommandLineParametersXME
        /// </summary>
        public void Initialize()
        {
            if (AppCore.HostProcess != VCHostProcess.VCAdmin)
            {
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.MainThread);
            }
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            if (false == _isLicenseArgSet)
            {
                foreach (string arg in xme.CommandLineParameters.Where((parameter) => parameter.StartsWith("/iolo:")))
                {
                    // The prefix "/iolo:" is six characters, so index 6 is the first character
                    // after it. For "/iolo:2" the value 2 is cast to IoloLicenseStatus. Only that
                    // one character is read, so "/iolo:12" gives 1.
                    int licenseStatus = int.Parse(arg[6].ToString());

                    IoloStatus = (IoloLicenseStatus)licenseStatus;
                    // Every matching argument in one message is applied, so the last one wins;
                    // later messages are ignored once the flag is set.
                    _isLicenseArgSet = true;
                }
            }
        }

        public void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source)
        {
            if (_proxy == null)
            {
                new IoloCommonImpl().DisplayUpsellOrLicenseMaintenancePage(reason, source);
            }
            else
            {
                // Starts or reconnects to the admin service before the remote call.
                PrepareProxy(ref _proxy);

                _proxy.DisplayUpsellOrLicenseMaintenancePage(reason, source);
            }
        }

        public void ShowLicenseWarnings()
        {
            int daysRemaining;
            string key;
            string email;
            IoloLicenseStatus status;

            // The first lookup runs without internet access.
            IoloLicenseErrorCodes errResult = RefreshLicenseStatus(out status, out daysRemaining, out email, out key);

            // If too far in the past, try the internet. Dates that are too far in the future are sorted out by Iolo itself
            if (errResult == IoloLicenseErrorCodes.LicENoSuchHardware)
                return;
            

            // A clock that seems too far in the past gets one more lookup that may use the
            // internet to get the date.
            if (status == IoloLicenseStatus.DateTooInPast)
            {
                RefreshLicenseStatus(out status, out daysRemaining, out email, out key, true);
            }

            // Overwrites the cached status even when a command-line value was set.
            IoloStatus = status;

            // The notification service is resolved lazily; if it stays null, the status is still
            // updated but no toast is shown.
            if (_notification == null)
            {
                _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();
            }

            if (_notification != null)
            {
                string toastMsg = null;
                // Only one toast is chosen, in this order: a future date, a past date, 1 to 9 days
                // left, then expired. With daysRemaining 3 and a normal date, the days-left text
                // is formatted with 3. With 0 days, or with 10 or more days, only an Expired
                // status shows a toast.
                if (IoloStatus == IoloLicenseStatus.DateInTheFuture)
                {
                    toastMsg = this._localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "01.5.10_LicenseStatus_9f");
                }
                else if (IoloStatus == IoloLicenseStatus.DateTooInPast)
                {
                    toastMsg = this._localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "01.5.10_LicenseStatus_9e");
                }
                else if (daysRemaining < 10 && daysRemaining > 0)
                {
                    toastMsg = this._localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "01.5.10_LicenseStatus_9a");
                    toastMsg = string.Format(toastMsg, daysRemaining);
                }
                else if (IoloStatus == IoloLicenseStatus.Expired)
                {
                    toastMsg = this._localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "01.5.10_LicenseStatus_9b");
                }

                if (toastMsg != null)
                {
                    // show
                    _notification.NotifyUserAsync(false, toastMsg, "", NotificationType.General, ToastDuration._8Seconds, "");
                }
            }
        }



        /// <summary>
        /// The optional flag lets the tool library use the internet for this lookup.
        /// </summary>
        public IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false)
        {
            IoloLicenseErrorCodes result;
            
            // Runs in-process inside VCAdmin. The cached status is not touched on this path;
            // callers such as ShowLicenseWarnings store the result themselves.
            if (_proxy == null)
            {
                result = new IoloCommonImpl().RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);
            }
            else
            {
                try
                {
                    if (PrepareProxy(ref _proxy))
                    {

                        result = _proxy.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);

                        // The cache is updated only when the remote lookup succeeds, and this
                        // ignores any command-line override.
                        if (result == IoloLicenseErrorCodes.LicSuccess)
                        {
                            IoloStatus = status;
                            DaysRemaining = daysRemaining;
                        }
                    }
                    else
                    {
                        // The admin service could not be opened, so the same fallback values as
                        // the exception path are returned.
                        status = IoloLicenseStatus.Unknown;
                        daysRemaining = 0;
                        email = String.Empty;
                        key = String.Empty;
                        result = IoloLicenseErrorCodes.LicENoSuchHardware;
                    }
                }
                catch (Exception ex)
                {
                    // Any channel or remote failure is logged with its stack trace and reported as
                    // LicENoSuchHardware with empty outputs.
                    _logger.Log(String.Format("Iolo Exception on IoloCommon.cs RefreshLicenseStatus {0}", ex.StackTrace), Category.Exception, Priority.High);

                    status = IoloLicenseStatus.Unknown;
                    daysRemaining = 0;
                    email = String.Empty;
                    key = String.Empty;
                    result = IoloLicenseErrorCodes.LicENoSuchHardware;
                }
            }

            return result;
        }

        public IoloLicenseErrorCodes ActivateLicense(string key, string email)
        {
            IoloLicenseErrorCodes errorCode;
            // The in-process path only activates. The proxy path also re-reads the license after a
            // successful activation, and that lookup's code becomes the return value. So a
            // successful activation followed by a failed lookup returns the lookup's error.
            if (_proxy == null)
            {
                errorCode = new IoloCommonImpl().ActivateLicense(key, email);
            }
            else
            {
                try
                {
                    PrepareProxy(ref _proxy);
                    errorCode = _proxy.ActivateLicense(key, email);

                    if (errorCode == IoloLicenseErrorCodes.LicSuccess)
                    {
                        IoloLicenseStatus status;
                        int daysRemaining;
                        string iEmail, iKey;

                        errorCode = _proxy.RefreshLicenseStatus(out status, out daysRemaining, out iEmail, out iKey, false);
                        if (errorCode == IoloLicenseErrorCodes.LicSuccess)
                        {
                            IoloStatus = status;
                            DaysRemaining = daysRemaining;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(String.Format("Iolo Exception on IoloCommon.cs ActivateLicense {0}", ex.StackTrace), Category.Exception, Priority.High);
                    errorCode = IoloLicenseErrorCodes.LicENoSuchHardware;
                }
            }
            return errorCode;
        }
    }
}
