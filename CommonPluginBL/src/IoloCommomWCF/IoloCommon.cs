/*
 * Keeps a cached license status and days remaining, and forwards license operations either to an
 * in-process IoloCommonImpl or to a WCF IoloCommonProxy. The proxy is created only outside the
 * host process, and its being null is how each method picks the in-process path. Outside the host,
 * a "/iolo:N" command-line message sets the status and stops the lazy refresh from overwriting it.
 * The IoloStatus getter refreshes once per instance on first read, and CanIoloRun and ShowUpsell
 * derive from it. Before each proxy call, PrepareProxy opens the admin service, replaces a dead
 * channel and records the outcome in UACAccepted.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ComponentModel.Composition;

using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;

using MiteVel.Utilities.VCUtilities;
using PELVOVANIntegrations.Tools;
using CommonPluginBL.IoloCommonWcf;

namespace CommonPluginBL.IoloCommomWCF
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IIoloCommon))]
    public class IoloCommon : IIoloCommon
    {
        public IoloLicenseStatus IoloStatus
        {
            get
            {
                // The flag is set inside RefreshLicenseStatus2 before the refresh runs, so even a
                // failing refresh is attempted only once.
                if (_bRefreshedLicense == false)
                {
                    RefreshLicenseStatus2();
                }
                return _ioloStatus;
            }
            set
            {
                _ioloStatus = value;
            }
        }

        public int DaysRemaining { get; private set; }

        public void ReleaseIoloObjects()
        {
            //only host process do not use IolocommonProxy
            if (_proxy == null)
            {
                var instance = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                instance.ReleaseIoloObjects();
                return;
            }

            if (PrepareProxy(ref _proxy))
            {
                _proxy.ReleaseIoloObjects();
            }
        }

        public bool UACAccepted { get; set; }

        public bool CanIoloRun
        {
            get
            {
                // True for Expired, Subscribed or Graceperiod. Uninitialized, which ShowUpsell
                // tests for, gives false.
                return IoloStatus == IoloLicenseStatus.Expired ||
                       IoloStatus == IoloLicenseStatus.Subscribed ||
                       IoloStatus == IoloLicenseStatus.Graceperiod;

            }
        }

        public bool ShowUpsell
        {
            get { return IoloStatus == IoloLicenseStatus.Uninitialized; }
        }

        bool _bRefreshedLicense;

        readonly ILogger _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();

        IoloLicenseStatus _ioloStatus;
        IoloCommonProxy _proxy;
        private readonly OperationContext _context;


        public IoloCommon()
        {
            // Only Host process does not use IoloCommonProxy
            if (AppCore.HostProcess != VCHostProcess.HostProcess)
            {
              _proxy = new IoloCommonProxy();
            }
            else
            {
         		// Get context for getting named pipe later.
                _context = OperationContext.Current;
            }

            UACAccepted = false;
            Initialize();
        }
        /// <summary>
        /// This will Make sure that IoloCommonProxy is still valid. Else it create a new one.
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns>true: Success ; false : fail</returns>
        bool PrepareProxy(ref IoloCommonProxy proxy)
        {
            // When opening the admin service fails, the proxy is left untouched and UACAccepted
            // becomes false.
            bool isTaskDone = VCCommonFunc.Instance.OpenVCAdminServic();
            if (isTaskDone == true)
            {
                // A channel that is closed, closing or faulted cannot carry calls, so it is
                // aborted and replaced; the ref parameter writes the new proxy back to _proxy.
                if (proxy.State == System.ServiceModel.CommunicationState.Closed
                 || proxy.State == System.ServiceModel.CommunicationState.Closing
                 || proxy.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    proxy.Abort();
                    proxy = new IoloCommonProxy();
                }

                IoloCommonProxy.WaitForWcf(ref proxy);
            }

            UACAccepted = isTaskDone;

            return isTaskDone;
        }

        /// <summary>
        /// Uses the offline refresh, with canConnectToInternet false. On the proxy path, a failed
        /// refresh yields Uninitialized and 0, and these values are stored as well.
        /// </summary>
        void RefreshLicenseStatus2()
        {
            _bRefreshedLicense = true;
            IoloLicenseStatus status = 0;
            int daysRemaining = 0;
            string email, key;

            RefreshLicenseStatus(out status, out daysRemaining, out email, out key, false);
            // A command-line status wins over the refreshed one.
            if(_isLicenseArgSet == false)
            {
                IoloStatus = status;
                DaysRemaining = daysRemaining;
            }
        }

        public void Initialize()
        {
            if (AppCore.HostProcess != VCHostProcess.HostProcess)
            {
                // The subscription exists only outside the host process, so "/iolo:" arguments
                // never apply in the host.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.AnyUIThread);
            }
        }

        bool _isLicenseArgSet;

        void ParseCommandLine(CommandLineParametersXME xme)
        {
            if (_isLicenseArgSet == false)
            {
                // Expects one digit right after the colon: "/iolo:3" reads param[6] = '3' and
                // stores status 3, and "/iolo:12" stores 1.
                var args = xme.CommandLineParameters.Where(parameter => parameter.StartsWith("/iolo:"));

                foreach (var param in args)
                {
                    var arg = int.Parse(param[6].ToString());
                    IoloStatus = (IoloLicenseStatus)arg;
                    // When several arguments match, the last one wins. The flag blocks only
                    // RefreshLicenseStatus2; RefreshLicenseStatus and ActivateLicense still
                    // overwrite the status on success.
                    _isLicenseArgSet = true;
                }
            }
        }

        public void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source, string UICulture)
        {
            //only host process do not use IolocommonProxy
            if (_proxy == null)
            {
                var instance = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                instance.DisplayUpsellOrLicenseMaintenancePage(reason, source, UICulture);
                return;
            }

            // The call goes ahead whether or not PrepareProxy succeeded.
            PrepareProxy(ref _proxy);

            _proxy.DisplayUpsellOrLicenseMaintenancePage(reason, source, UICulture);
        }

        /// <summary>
        /// The host path returns the implementation's results without updating the cached status.
        /// The proxy path updates the cache only on NoError. An admin-service failure or an
        /// exception returns UnLicensed with Uninitialized, 0 and empty strings.
        /// </summary>
        public IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false)
        {
            //only host process do not use IolocommonProxy
            if (_proxy == null)
            {
                var instance = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                return instance.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);
            }

            try
            {
                bool isTaskDone = false;
                isTaskDone = PrepareProxy(ref _proxy);
                if (isTaskDone == true)
                {
                    IoloLicenseErrorCodes error = _proxy.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);
                    if (error == IoloLicenseErrorCodes.NoError)
                    {
                        IoloStatus = status;
                        DaysRemaining = daysRemaining;
                    }
                    return error;
                }
                else
                {
                    status = IoloLicenseStatus.Uninitialized;
                    daysRemaining = 0;
                    email = String.Empty;
                    key = String.Empty;
                    return IoloLicenseErrorCodes.UnLicensed;
                }
            }
            catch (Exception ex)
            {
                _logger.Log(string.Format("Iolo Exception on IoloCommon.cs RefreshLicenseStatus {0}", ex.StackTrace), Category.Error, Priority.High);
                status = IoloLicenseStatus.Uninitialized;
                daysRemaining = 0;
                email = String.Empty;
                key = String.Empty;
                return IoloLicenseErrorCodes.UnLicensed;
            }
        }

        /// <summary>
        /// After a successful activation through the proxy, the status is re-read to refresh the
        /// cache, so the code returned is then the refresh result. The host path leaves the cache
        /// unchanged.
        /// </summary>
        public IoloLicenseErrorCodes ActivateLicense(string key, string email)
        {
            IoloLicenseErrorCodes iec;

            //only host process do not use IolocommonProxy
            if (_proxy == null)
            {
                var instance = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                iec = instance.ActivateLicense(key, email);
            }
            else
            {
                try
                {
                    bool isTaskDone = false;
                    isTaskDone = PrepareProxy(ref _proxy);
                    iec = _proxy.ActivateLicense(key, email);
                    if (iec == IoloLicenseErrorCodes.NoError)
                    {
                        IoloLicenseStatus tempStatus;
                        int tempDays;
                        string tempKey, tempEmail;
                        iec = _proxy.RefreshLicenseStatus(out tempStatus, out tempDays, out tempEmail, out tempKey, false);
                        if (iec == IoloLicenseErrorCodes.NoError)
                        {
                            IoloStatus = tempStatus;
                            DaysRemaining = tempDays;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(string.Format("Iolo Exception on IoloCommon.cs ActivateLicense {0}", ex.StackTrace), Category.Error, Priority.High);
                    iec = IoloLicenseErrorCodes.UnLicensed;
                }
            }

            return iec;
        }

    }
}
