/*
 * Client for the named-pipe endpoint of SeagateFinishHost, used to pass a finished diagnostic's
 * status and report number back. It has unlimited send and receive timeouts, and OnSeagateFinish
 * simply forwards over the channel.
 */
using System;
using System.ServiceModel;
using AdvancedToolsBL.ServiceInterface;
using AdvancedToolsAPI;
using MiteVelToolkit.WcfHelper;
using System.Threading;

namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{
    public class SeagateFinishProxy : ClientBase<ISeagateFinishServiceContract>, ISeagateFinishServiceContract
    {
        public SeagateFinishProxy()
            : base(new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue

            }, SeagateFinishHost.EndpointAddress())
        {

        }

        /// <summary>
        /// Works like SeagateProxy.WaitForWcf but gives up after five failed attempts, roughly five
        /// seconds. This keeps the finish handler in SeagateTool from waiting long. retry equals 5
        /// only if every Open threw.
        /// </summary>
        public static bool WaitForWcf(ref SeagateFinishProxy instance)
        {
            bool connected = false;
            int retry = 0;

            instance = new SeagateFinishProxy();
            while (retry < 5)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new SeagateFinishProxy();

                    Thread.Sleep(1000);
                }

                retry++;
            }

            if (retry != 5)
            {
                connected = true;
            }

            return connected;
        }

        #region ISeagateFinishServiceContract Members

        public void OnSeagateFinish(FinishStatus status, string reportFileNum)
        {
            Channel.OnSeagateFinish(status,reportFileNum);
        }

        #endregion
    }
}
