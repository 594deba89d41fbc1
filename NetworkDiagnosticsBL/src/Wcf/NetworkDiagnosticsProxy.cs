/*
 * Client end of a duplex WCF link over a named pipe to the endpoint that AgentWcfHost reports for
 * the NetworkDiagnostics service. The public constructor creates one RouterInfoCallBack, and the
 * private constructor wraps it in the InstanceContext so messages the service sends back land on
 * that object. The proxy keeps that same object in _routerInfoCallBack, and GetRouterInfoAsync
 * must set its Target before results arrive. WaitForEvent produces an opened instance, and each
 * contract method then forwards straight to Channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.ServiceModel.Description;
using Microsoft.Win32;
using NetworkDiagnosticsAPI.Entities;
using NetworkDiagnosticsAPI.CrossProcessCommunication;
using MiteVelToolkit;
using MiteVelToolkit.WcfHelper;

namespace NetworkDiagnosticsBL.Wcf
{
    /// <summary>
    /// Forwards each contract method to the named pipe service channel, with no logic of its own.
    /// The router callback of GetRouterInfoAsync comes back on the duplex channel.
    /// </summary>
    public class NetworkDiagnosticsProxy : DuplexClientBase<INetworkDiagnosticsServiceContract>, INetworkDiagnosticsServiceContract
    {
        /// <summary>The proxy's end of the callback channel: hands FindComplete to the caller's callback.</summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        private class RouterInfoCallBack : IGetRouterInfoCallBack
        {
            /// <summary>
            /// Null until GetRouterInfoAsync sets it, and while null FindComplete results are
            /// dropped. Each later call replaces the previous value.
            /// </summary>
            public IGetRouterInfoCallBack Target;

            public void FindComplete(RouterInfo[] routerInfo)
            {
                if (Target != null) Target.FindComplete(routerInfo);
            }
        }

        /// <summary>
        /// This is the same object the InstanceContext holds, so changing its Target redirects
        /// callbacks without reopening the channel.
        /// </summary>
        private readonly RouterInfoCallBack _routerInfoCallBack;

        public NetworkDiagnosticsProxy()
            : this(new RouterInfoCallBack())
        {
        }

        /// <summary>
        /// Both timeouts are TimeSpan.MaxValue, so an idle channel stays open waiting for callbacks
        /// and a call waits without limit while sending.
        /// </summary>
        private NetworkDiagnosticsProxy(RouterInfoCallBack routerInfoCallBack)
            : base(
                new InstanceContext(routerInfoCallBack),
                new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                AgentWcfHost<NetworkDiagnostics, INetworkDiagnosticsServiceContract>.EndpointAddress())
        {
            _routerInfoCallBack = routerInfoCallBack;
        }

        /// <summary>
        /// Makes up to 50 attempts, 500 ms apart, each on a fresh proxy, because a proxy whose Open
        /// failed is faulted and cannot be opened again. If the third attempt succeeds, iCount is 2
        /// at the break and the result is true. If every attempt fails, iCount reaches 50 after
        /// about 25 seconds of sleeping, the result is false, and instance is left as an unopened
        /// proxy.
        /// </summary>
        public static bool WaitForEvent(ref NetworkDiagnosticsProxy instance)
        {
            bool rServiceReady = false;
            int iCount = 0;

            instance = new NetworkDiagnosticsProxy();

            while (iCount < 50)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new NetworkDiagnosticsProxy();
                    Thread.Sleep(500);
                }

                iCount = iCount + 1;
            }

            if (iCount < 50)
            {
                rServiceReady = true;
            }

            return rServiceReady;
        }

        public bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo)
        {
            return Channel.GetNetworkCategoryInfo(out networkCategoryInfo);
        }

        public bool GetRouterInfoSync(out RouterInfo[] routerInfo)
        {
            return Channel.GetRouterInfoSync(out routerInfo);
        }

        public bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo)
        {
            _routerInfoCallBack.Target = callBack;
            // null goes in the callBack slot because the caller's object is not sent; results come
            // back through _routerInfoCallBack instead.
            return Channel.GetRouterInfoAsync(null, out routerInfo);
        }

        public bool IsIPAddressValid()
        {
            return Channel.IsIPAddressValid();
        }

        public bool ReleaseIP()
        {
            return Channel.ReleaseIP();
        }

        public bool RenewIP()
        {
            return Channel.RenewIP();
        }

        public bool StartDHCPService()
        {
            return Channel.StartDHCPService();
        }

        public bool StartDNSService()
        {
            return Channel.StartDNSService();
        }

        public bool EnableLAN()
        {
            return Channel.EnableLAN();
        }

        public bool DisableLAN()
        {
            return Channel.DisableLAN();
        }

        public bool EnableWLAN()
        {
            return Channel.EnableWLAN();
        }

        public bool DisableWLAN()
        {
            return Channel.DisableWLAN();
        }

        public bool EnableWWAN()
        {
            return Channel.EnableWWAN();
        }

        public bool DisableWWAN()
        {
            return Channel.DisableWWAN();
        }

        public bool InitializeConnectivityNotifications()
        {
            return Channel.InitializeConnectivityNotifications();
        }

        public bool FinalizeConnectivityNotifications()
        {
            return Channel.FinalizeConnectivityNotifications();
        }
    }
}
