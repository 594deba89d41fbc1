/*
 * Client proxy over a named pipe for the agent tools contract, with unlimited timeouts, that takes
 * its endpoint from AgentWcfHost's EndpointAddress() for AgentTools; each contract method forwards
 * to the channel.
 */
using System;
using System.ServiceModel;
using System.Threading;

using AdvancedToolsBL.ServiceInterface;
using MiteVelToolkit.WcfHelper;

namespace AdvancedToolsBL.WcfAgent
{
    public class AgentToolsProxy : ClientBase<IToolsAgentServiceContract>, IToolsAgentServiceContract
    {
        public AgentToolsProxy()
            :
            base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },AgentWcfHost<AgentTools,IToolsAgentServiceContract>.EndpointAddress())
        {
        }

        //WaitForWcf enusre the connection between adavancedtools and vcadmin is OK before run some task , then  the real operations.
        public static bool WaitForWcf(ref AgentToolsProxy instance)
        {
            // Follows the same retry rule as the other proxies: up to 50 opens, one second apart,
            // with each failed proxy aborted and replaced. The caller's variable ends holding the
            // last proxy, and false means all 50 attempts failed.
            bool connectOK = false;
            int tryCnt = 0;
            instance = new AgentToolsProxy();
            while (tryCnt < 50)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new AgentToolsProxy();
                    System.Threading.Thread.Sleep(1000);
                }
                tryCnt++;
            }
            if (tryCnt != 50)
                connectOK = true;
            return connectOK;
        }

        #region IToolsServiceContract Members
        public void RebootToPE()
        {
            Channel.RebootToPE();
        }
        public bool AbortCurrentHWTest()
        {
            return Channel.AbortCurrentHWTest();
        }
        #endregion

        public bool IS_SSD(UInt32 index, ref bool bIsSSD)
        {
            // bIsSSD is carried across the channel by ref, so the service's value lands in the
            // caller's variable alongside the returned bool.
            return Channel.IS_SSD(index, ref bIsSSD);
        }
    }
}
