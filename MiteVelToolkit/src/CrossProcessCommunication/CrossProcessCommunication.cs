using System;
using System.ServiceModel;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.WcfHelper;

namespace MiteVelToolkit.CrossProcessCommunication
{
    /// <summary>
    /// Commands that one process of the suite sends to another of the same session: a second
    /// launch of a program forwards its command line to the instance that runs.
    /// </summary>
    [ServiceContract]
    public interface ICrossProcessCommunicationContract
    {
        [OperationContract]
        void SendCommand(string[] commandLineParameters);
    }

    /// <summary>
    /// The receiving end: the forwarded command line is published in this process as a
    /// CommandLineParametersXME, as the program's own command line was.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class CrossProcessCommunication : ICrossProcessCommunicationContract
    {
        public void SendCommand(string[] commandLineParameters)
        {
            CrossModuleCommunication<CommandLineParametersXME>.Publish(
                new CommandLineParametersXME { CommandLineParameters = commandLineParameters });
        }
    }

    /// <summary>The sending end.</summary>
    public class CrossProcessCommunicationProxy
    {
        /// <summary>
        /// Sends the command line to the running instance of targetProcess. Nothing is sent when
        /// that process does not listen.
        /// </summary>
        public void SendCommand(VCHostProcess targetProcess, string[] commandLineParameters)
        {
            var factory = new ChannelFactory<ICrossProcessCommunicationContract>(
                new NetNamedPipeBinding(),
                ProcessWCFHost<CrossProcessCommunication, ICrossProcessCommunicationContract>.EndpointAddress(targetProcess));
            try
            {
                factory.CreateChannel().SendCommand(commandLineParameters);
                factory.Close();
            }
            catch (Exception)
            {
                factory.Abort();
            }
        }
    }
}
