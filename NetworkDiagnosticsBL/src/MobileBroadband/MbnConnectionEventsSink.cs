/*
 * Turns the MbnApi connect-completion callback into a signal on a wait handle supplied by the
 * caller, and publishes the completed connection through the static Global.g_IMbnConnection; the
 * other callbacks do nothing.
 */
using System.Threading;
using MbnApi;

namespace NetworkDiagnosticsBL.MobileBroadband
{
    public class Global
    {
        public static IMbnConnection g_IMbnConnection = null;
    }
    
    public class MbnConnectionEventsSink : IMbnConnectionEvents
    {
        EventWaitHandle _eventWaitHandle = null;

        public MbnConnectionEventsSink(EventWaitHandle ewHandle)
        {
            _eventWaitHandle = ewHandle;
        }

        public void OnConnectComplete(IMbnConnection newConnection, uint requestID, int status)
        {
            // The field is stored before Set, so a thread released by the handle already sees the
            // new connection; status is not checked.
            Global.g_IMbnConnection = newConnection;
            _eventWaitHandle.Set();
        }

        public void OnConnectStateChange(IMbnConnection newConnection)
        {
        }

        public void OnDisconnectComplete(IMbnConnection newConnection, uint reqeustID, int status)
        {
        }

        public void OnVoiceCallStateChange(IMbnConnection newConnection)
        {
        }
        
    }
}
