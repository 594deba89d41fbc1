/*
 * Client for the named-pipe WCF endpoint that SeagateHost exposes. WaitForWcf keeps retrying until
 * the pipe opens, and StartSeagateHDDDiag then forwards the call over the channel. The send and
 * receive timeouts are unlimited, so a long diagnostic run does not time the call out.
 */
using System;
using System.ServiceModel;
using AdvancedToolsBL.ServiceInterface;
using MiteVelToolkit.WcfHelper;
using System.Threading;

namespace AdvancedToolsBL.HardwareDiagnostic.SeagateWcf
{
    public class SeagateProxy : ClientBase<ISeagateServiceContract>, ISeagateServiceContract
    {
        public SeagateProxy()
            : base(new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue

            }, SeagateHost.EndpointAddress())
        {

        }

        

        /// <summary>
        /// Tries Open up to 50 times, one second apart, and replaces a faulted proxy after each
        /// failure. Because break skips retry++, retry counts failed attempts and reaches 50 only
        /// when every try failed. On success the ref holds the opened proxy; on failure it holds a
        /// fresh, unopened one.
        /// </summary>
        public static bool WaitForWcf(ref SeagateProxy instance)
        {
            bool connected = false;
            int retry = 0;

            instance = new SeagateProxy();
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
                    instance = new SeagateProxy();

                    Thread.Sleep(1000);
                }

                retry++;
            }

            if (retry != 50)
            {
                connected = true;
            }

            return connected;
        }

        #region ISeagateServiceContract Members

        public void StartSeagateHDDDiag(bool isShortTest)
        {
            Channel.StartSeagateHDDDiag(isShortTest);
        }

        #endregion
    }
}
