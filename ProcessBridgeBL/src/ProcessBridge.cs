using System;
using System.ServiceModel;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub.ProcessBridge;
using MiteVelToolkit.WcfHelper;
using ProcessBridgeBL.WCFServer;

namespace ProcessBridgeBL
{
    /// <summary>
    /// Hands a command to the bridge of the process it targets, which publishes it there; a
    /// command for this process is published here at once.
    /// </summary>
    public class ProcessBridge
    {
        public void PublishCommandToTargetProcess(CrossProcessCommandXME xme)
        {
            if (xme.TargetProcess == AppCore.HostProcess)
            {
                new ProcessBridgeService().PublishCommand(xme.Command, xme.Parameter, xme.Data);
                return;
            }

            var factory = new ChannelFactory<IProcessBridgeContract>(new NetNamedPipeBinding(),
                ProcessWCFHost<ProcessBridgeService, IProcessBridgeContract>.EndpointAddress(xme.TargetProcess));
            try
            {
                factory.CreateChannel().PublishCommand(xme.Command, xme.Parameter, xme.Data);
                factory.Close();
            }
            catch (Exception ex)
            {
                // The target process doesn't run or doesn't listen: the command is dropped.
                factory.Abort();
                var service = AppCore.ApplicationService;
                ILogger logger = service != null ? service.GetInstanceOf<ILogger>() : null;
                if (logger != null)
                {
                    logger.Log("ProcessBridge: " + xme.Command + " not handed to " + xme.TargetProcess + ": " + ex.Message, Category.Exception, Priority.Low);
                }
            }
        }
    }
}
