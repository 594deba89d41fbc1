using System;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace CommonPluginBL.TalneniaCommonWcf
{
    /// <summary>
    /// Serves the licence facade (IIoloCommon) of the TALNENIA process: the implementation the
    /// process composed (the premium tools' IoloCommon), at the address its proxies reach.
    /// </summary>
    public class TalneniaCommonHost
    {
        private ServiceHost _host;

        public void Open()
        {
            IIoloCommon service = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<IIoloCommon>();
            if (service == null)
            {
                throw new InvalidOperationException("No part exports IIoloCommon.");
            }
            _host = new ServiceHost(service.GetType());
            _host.AddServiceEndpoint(typeof(IIoloCommon),
                new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                AbstractWcfHost<object, IIoloCommon>.EndpointAddress().Uri);
            _host.Open();
        }
    }
}
