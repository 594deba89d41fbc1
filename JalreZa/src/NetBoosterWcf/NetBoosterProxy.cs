/*
 * Client side of the duplex named-pipe channel to the network optimizer service. Each operation is
 * forwarded unchanged to the WCF channel, and service callbacks go to the object inside the
 * InstanceContext passed in.
 */
using System;
using System.Collections.Specialized;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.NetBoosterWcf
{
    public class NetBoosterProxy : DuplexClientBase<INetworkOptimizer>, INetworkOptimizer
    {
        public INetworkOptimizerCallBack LocalCallback { get; set; }

        /// <summary>
        /// Send and receive timeouts of TimeSpan.MaxValue keep a long optimization or a quiet wait
        /// for callbacks from timing out the channel. The endpoint address comes from
        /// NetBoosterHost.
        /// </summary>
        public NetBoosterProxy(InstanceContext callbackInstance)
            : base(
                callbackInstance, new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                new EndpointAddress(NetBoosterHost.EndpointAddress().Uri))
        {
        }

        public void StartAnalyze(NetworkConnectionTypes type,StringDictionary options)
        {
            Channel.StartAnalyze(type,options);
        }

        public void StartOptimize(NetworkConnectionTypes type, StringDictionary options)
        {
            Channel.StartOptimize(type, options);
        }

        public void Cancel()
        {
            Channel.Cancel();
        }
    }
}
