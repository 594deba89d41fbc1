using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace MiteVelToolkit.WcfHelper
{
    /// <summary>
    /// Hosts TService over a named pipe of this Windows session, at
    /// net.pipe://localhost/WCFTest/Session{id}/CrossComm/{contract}; a proxy in any process of the
    /// session reaches it at EndpointAddress(). A service that is a single instance
    /// (InstanceContextMode.Single) and a shared export is served as the instance the process
    /// already composed.
    /// </summary>
    public abstract class AbstractWcfHost<TService, TContract>
    {
        private ServiceHost _host;
        private ServiceEndpoint _endPoint;

        /// <summary>
        /// The endpoint Open() listens on; a host may tune its contract's operations before it opens.
        /// </summary>
        public ServiceEndpoint EndPoint
        {
            get
            {
                if (_endPoint == null)
                {
                    _endPoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(TContract)),
                        new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                        new EndpointAddress(ListenAddress()));
                }
                return _endPoint;
            }
        }

        /// <summary>The address the host listens at: this session's pipe for TContract.</summary>
        public static EndpointAddress EndpointAddress()
        {
            return new EndpointAddress(Address(Process.GetCurrentProcess().SessionId, null));
        }

        protected static string Address(int sessionId, string scope)
        {
            return string.Format("net.pipe://localhost/WCFTest/Session{0}/CrossComm/{1}{2}",
                sessionId, scope == null ? string.Empty : scope + "/", typeof(TContract));
        }

        protected virtual string ListenAddress()
        {
            return EndpointAddress().Uri.ToString();
        }

        public void Open()
        {
            _host = CreateServiceHost();
            _host.AddServiceEndpoint(EndPoint);
            _host.Open();
        }

        private ServiceHost CreateServiceHost()
        {
            var behavior = (ServiceBehaviorAttribute)Attribute.GetCustomAttribute(typeof(TService), typeof(ServiceBehaviorAttribute));
            var service = App.AppCore.AppCore.ApplicationService;
            if (behavior != null && behavior.InstanceContextMode == InstanceContextMode.Single && service != null
                && Attribute.IsDefined(typeof(TService), typeof(ExportAttribute)))
            {
                object instance = service.GetInstanceOf<TService>();
                if (instance != null)
                {
                    return new ServiceHost(instance);
                }
            }
            return new ServiceHost(typeof(TService));
        }
    }

    /// <summary>
    /// A host that belongs to one process of the suite: its address also names the process
    /// (AppCore.HostProcess), so that each process of a session has its own.
    /// </summary>
    public abstract class ProcessWCFHost<TService, TContract> : AbstractWcfHost<TService, TContract>
    {
        public static EndpointAddress EndpointAddress(App.VCHostProcess process)
        {
            return new EndpointAddress(Address(Process.GetCurrentProcess().SessionId, process.ToString()));
        }

        protected override string ListenAddress()
        {
            return EndpointAddress(App.AppCore.AppCore.HostProcess).Uri.ToString();
        }
    }

    /// <summary>
    /// A host of the high-privilege agent: its clients in other sessions reach it at the agent
    /// process's session.
    /// </summary>
    public abstract class AgentWcfHost<TService, TContract> : AbstractWcfHost<TService, TContract>
    {
        public static new EndpointAddress EndpointAddress()
        {
            var agents = Process.GetProcessesByName("VCAgent");
            int sessionId = agents.Length > 0 ? agents[0].SessionId : Process.GetCurrentProcess().SessionId;
            return new EndpointAddress(Address(sessionId, null));
        }

        protected override string ListenAddress()
        {
            return AbstractWcfHost<TService, TContract>.EndpointAddress().Uri.ToString();
        }
    }
}
