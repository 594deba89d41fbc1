/*
 * Client proxy over a named pipe for the diagnostic contract, with unlimited send and receive
 * timeouts so a call waits as long as the service takes.
 */
using System;
using System.ServiceModel;
using System.Threading;

using AdvancedToolsBL.ServiceInterface;
using MiteVelToolkit.WcfHelper;

namespace AdvancedToolsBL.HardwareDiagnostic.SeagateWcf
{
    public class SeagateProxy : ClientBase<ISeagateServiceContract>, ISeagateServiceContract
    {
        public SeagateProxy()
            :
            base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, SeagateHost.EndpointAddress())
        {
        }

        //WaitForWcf enusre the connection between adavancedtools and vcadmin is OK before run some task , then  the real operations.
        public static bool WaitForWcf(ref SeagateProxy instance)
        {
            // Makes up to 50 attempts to open, sleeping one second after each failure, so about 50
            // seconds at most. A failed proxy is aborted and replaced because a faulted ClientBase
            // cannot be reopened, and the caller's variable ends holding the last one. Success on
            // the third try leaves tryCnt at 2 and returns true.
            bool connectOK = false;
            int tryCnt = 0;
            instance = new SeagateProxy();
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
                    instance = new SeagateProxy();
                    System.Threading.Thread.Sleep(1000);
                }
                tryCnt++;
            }
            if (tryCnt != 50)
                connectOK = true;
            return connectOK;
        }

        # region ISeagateServiceContract
        public void StartSeagateHDDDiag(bool isShortTest)
        {
            // Forwards straight to the channel and blocks under the unlimited send timeout.
            Channel.StartSeagateHDDDiag(isShortTest);
        }
        #endregion
    }
}
