/*
 * Defines the VCAdmin-side WCF host for IoloCommon and the client proxy that other processes use
 * to reach it over a named pipe. IoloCommonProxy forwards the four operations to the channel. Its
 * status members throw because the calling IoloCommon keeps that state itself. WaitForWcf is the
 * open-with-retry step that IoloCommon.PrepareProxy relies on.
 */
using System;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.IoloCommonWcf
{
    public class IoloCommonHost : AbstractWcfHost<IoloCommon, IIoloCommon>
    {
    }

    // Create a proxy with given client endpoint configuration
    public class IoloCommonProxy : ClientBase<IIoloCommon>, IIoloCommon
    {
        /// <summary>
        /// Send and receive timeouts are unbounded, so a call waits as long as the host takes; the
        /// address comes from the host type, so both sides agree.
        /// </summary>
        public IoloCommonProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                   IoloCommonHost.EndpointAddress())
        {
        }

        /// <summary>
        /// Always replaces the caller's proxy with a new one first, then tries to open it up to 50
        /// times. After each failure it aborts, builds a new proxy and sleeps one second, so it can
        /// block for about 50 seconds.
        /// </summary>
        public static bool WaitForWcf(ref IoloCommonProxy instance)
        {
            bool result = false;
            int waitCount = 0;
            instance = new IoloCommonProxy();

            // attempt to connect to wcf server, this will block until server starts or
            // the max retries are reached.
            for (waitCount = 0; waitCount < 50; waitCount++)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new IoloCommonProxy();
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
            }

            // A break on attempt k leaves waitCount at k, below 50, which means success; 50
            // failures leave it at exactly 50.
            if(waitCount != 50)
            {
                result = true;
            }

            return result;
        }

        public IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false)
        {
            return Channel.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);
        }

        public IoloLicenseErrorCodes ActivateLicense(string key, string email)
        {
            return Channel.ActivateLicense(key, email);
        }

        public void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source)
        {
            Channel.DisplayUpsellOrLicenseMaintenancePage(reason, source);
        }

        public void ReleaseIoloObjects()
        {
            Channel.ReleaseIoloObjects();
        }

        /// <summary>
        /// Status members are answered by the calling IoloCommon from its cache, never over the
        /// channel.
        /// </summary>
        public bool CanIoloRun
        {
            get { throw new NotSupportedException(); }
        }

        public bool UACAccepted
        {
            get { throw new NotSupportedException(); }
        }

        public void ShowLicenseWarnings()
        {
            throw new NotSupportedException();
        }

        public bool ShowUpsell
        {
            get { throw new NotSupportedException(); }
        }

        public IoloLicenseStatus IoloStatus
        {
            get { throw new NotSupportedException(); }
        }
    }
}
