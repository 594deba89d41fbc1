using System.ServiceModel;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.WcfHelper;

namespace ProcessBridgeBL.WCFServer
{
    /// <summary>What one process's bridge hands to another's.</summary>
    [ServiceContract]
    public interface IProcessBridgeContract
    {
        [OperationContract]
        void PublishCommand(string command, string parameter, object data);
    }

    /// <summary>
    /// The receiving end: a command handed to this process is published here as a
    /// CrossPluginCommandXME, which the plug-ins that act on it subscribe to.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class ProcessBridgeService : IProcessBridgeContract
    {
        public void PublishCommand(string command, string parameter, object data)
        {
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(
                new CrossPluginCommandXME { Command = command, Parameter = parameter, Data = data });
        }
    }

    /// <summary>The bridge's host of this process, at the address named after AppCore.HostProcess.</summary>
    public class ProcessBridgeHost : ProcessWCFHost<ProcessBridgeService, IProcessBridgeContract>
    {
    }
}
