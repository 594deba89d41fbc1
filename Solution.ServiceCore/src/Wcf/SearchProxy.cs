/*
 * Client for the search contract over named pipes, aimed at the session of a running agent process
 * when one is found. WaitForWcf retries opening the channel, and SearchPacket logs instead of
 * throwing when a call fails.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Solution.ServiceCore.ServiceInterface;
using Solution.Types.Logger;
using MiteVelToolkit.WcfHelper;

namespace Solution.ServiceCore.Wcf
{
    public class SearchProxy : ClientBase<ISearchServiceContract>, ISearchServiceContract
    {
        public SearchProxy()
            : base(new NetNamedPipeBinding {ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue}, AbstractWcfHost<Search, ISearchServiceContract>.EndpointAddress())
        {
            var processes = Process.GetProcessesByName("VCAgent");

            if (processes.Length > 0)
            {
                // Only the first matching process is used; with none, the default host address
                // stays in place.
                int sessionId = processes[0].SessionId;
                Endpoint.Address = new EndpointAddress(string.Format("net.pipe://localhost/WCFTest/Session{0}/CrossComm/{1}",
                    sessionId,
                    typeof(ISearchServiceContract)));
            }
        }

        public void SearchPacket(string searchString)
        {
            try
            {
                Channel.SearchPacket(searchString);
            }
            catch (Exception exception)
            {
                _logger.ErrorException("Failed to find the WCF channel", exception);
            }
        }

        public static bool WaitForWcf(ref SearchProxy instance)
        {
            var retVal = false;

            int i;
            instance = new SearchProxy();
            for (i = 0; i < 50; i++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    // A proxy whose Open failed cannot be reopened, so it is aborted and replaced
                    // before the next try one second later.
                    instance.Abort();
                    instance = new SearchProxy();
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            // i reaches 50 only when every try failed, after about 50 seconds; instance then holds
            // a new, unopened proxy.
            if (i != 50) retVal = true;

            return retVal;
        }

        private readonly LoggerEx _logger = LoggerEx.Instance;
    }
}
