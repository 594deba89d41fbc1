/*
 * This is the client side of the service contract. It connects over a named-pipe binding with
 * unlimited send and receive timeouts, to the endpoint address taken from
 * HistoryManagerVCAdminHost, so both sides use one address. GetRescueList forwards straight to the
 * channel, and WaitForVCAdminEvent retries opening until the host answers.
 */
using System;
using System.ServiceModel;
using HistoryAPI.CrossProcessCommunication;
using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.APIs;
using System.Threading;

namespace HistoryBL
{
    public class HistoryManagerVCAdminProxy : ClientBase<IHistoryVCAdminServiceContract>, IHistoryVCAdminServiceContract
    {
        public HistoryManagerVCAdminProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, HistoryManagerVCAdminHost.EndpointAddress())
        {
            //nothing
        }

        /// <summary>
        /// GetRescueList
        /// </summary>
        public string GetRescueList()
        {
            return Channel.GetRescueList();
        }

        /// <summary>
        /// Makes up to 50 open attempts 500 ms apart, about 25 seconds at most. A failed proxy is
        /// aborted and replaced, because a faulted ClientBase cannot be reopened. Returns true once
        /// Open succeeds; after 50 failures it returns false, and the ref holds a fresh, unopened
        /// proxy.
        /// </summary>
        public static bool WaitForVCAdminEvent(ref HistoryManagerVCAdminProxy instance)
        {
            bool result = false;
            int i = 0;

            instance = new HistoryManagerVCAdminProxy();

            for (i = 0; i < 50; i++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new HistoryManagerVCAdminProxy();
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }

            // i stays below 50 only when the loop exited through break after a successful Open.
            if (i != 50)
            {
                result = true;
            }

            return result;
        }
    }
}
