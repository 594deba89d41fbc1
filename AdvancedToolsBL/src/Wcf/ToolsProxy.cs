using System;
using System.ServiceModel;
using System.Threading;

using AdvancedToolsBL.ServiceInterface;

namespace AdvancedToolsBL.Wcf
{
    /// <summary>
    /// Named-pipe client of the admin service's tools host ("AdvanceTool"), which starts the
    /// recovery tools with the service's rights. Infinite timeouts, since the launch may wait for
    /// the tool to end.
    /// </summary>
    public class ToolsProxy : ClientBase<IAdvancedToolsServiceContract>, IAdvancedToolsServiceContract
    {
        public ToolsProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, ToolsHost.EndpointAddress())
        {
        }

        /// <summary>
        /// Tries to open up to 50 times, one second apart, with a new proxy after each failure;
        /// false if all fail.
        /// </summary>
        public static bool WaitForWcf(ref ToolsProxy instance)
        {
            int retry = 0;
            instance = new ToolsProxy();
            while (retry < 50)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new ToolsProxy();
                    Thread.Sleep(1000);
                }
                retry++;
            }
            return retry != 50;
        }

        public string LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            return Channel.LaunchProgramByVCAdmin(command, cmdLine, startupPath, waitForWindow);
        }
    }
}
