/*
 * Exposes the network diagnostics operations as a WCF service. Each method forwards to the
 * INetworkDiagnosticsAPI implementation, adding no logic of its own. The implementation is looked
 * up from the application service locator on every call, so no state is kept between calls.
 * Whichever implementation is registered when a request arrives handles it. Return values and out
 * parameters pass back to the client unchanged. The only addition is in the asynchronous router
 * query, which can fill in the client's callback channel.
 */
using NetworkDiagnosticsAPI;
using NetworkDiagnosticsAPI.Entities;
using NetworkDiagnosticsAPI.CrossProcessCommunication;
using MiteVelToolkit.App.AppCore;
using System.ServiceModel;

namespace NetworkDiagnosticsBL.Wcf
{
    public class NetworkDiagnostics : INetworkDiagnosticsServiceContract
    {
        #region INetworkDiagnosticsServiceContract メンバー

        public bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo)
        {
            // The lookup is repeated in every method rather than stored in a field, so this class
            // holds nothing across requests.
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            // The out array is whatever the API produced; this layer neither checks it nor copies
            // it.
            return nwDiag.GetNetworkCategoryInfo(out networkCategoryInfo);
        }

        public bool GetRouterInfoSync(out RouterInfo[] routerInfo)
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            // This blocks until the API returns its router list, unlike GetRouterInfoAsync.
            return nwDiag.GetRouterInfoSync(out routerInfo);
        }

        /// <summary>
        /// Returns first results now, with the callback getting later results, for example router
        /// manufacturers found by UPnP. A client in another process gets them on its callback
        /// channel.
        /// </summary>
        public bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo)
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            // With a null callback, the channel comes from OperationContext.Current. That context
            // exists only while a WCF operation is running, so a local caller outside WCF must
            // pass a callback of its own.
            return nwDiag.GetRouterInfoAsync(callBack ?? OperationContext.Current.GetCallbackChannel<IGetRouterInfoCallBack>(), out routerInfo);
        }

        public bool IsIPAddressValid()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.IsIPAddressValid();
        }

        /// <summary>
        /// Release and renew are separate operations here; this layer does not chain them.
        /// </summary>
        public bool ReleaseIP()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.ReleaseIP();
        }

        public bool RenewIP()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.RenewIP();
        }

        /// <summary>
        /// Starting services is left entirely to the API, and its result is returned as is.
        /// </summary>
        public bool StartDHCPService()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.StartDHCPService();
        }

        public bool StartDNSService()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.StartDNSService();
        }

        /// <summary>
        /// Each Enable and Disable method maps one to one onto the API method of the same name.
        /// </summary>
        public bool EnableLAN()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.EnableLAN();
        }

        public bool DisableLAN()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.DisableLAN();
        }

        public bool EnableWLAN()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.EnableWLAN();
        }

        public bool DisableWLAN()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.DisableWLAN();
        }

        public bool EnableWWAN()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.EnableWWAN();
        }

        public bool DisableWWAN()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.DisableWWAN();
        }

        /// <summary>
        /// Setting up and tearing down notifications are separate calls, so any pairing is up to
        /// the caller.
        /// </summary>
        public bool InitializeConnectivityNotifications()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.InitializeConnectivityNotifications();
        }

        public bool FinalizeConnectivityNotifications()
        {
            var nwDiag = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>();
            return nwDiag.FinalizeConnectivityNotifications();
        }
        #endregion
    }
}
