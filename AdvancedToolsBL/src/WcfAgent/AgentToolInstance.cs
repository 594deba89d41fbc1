/*
 * Keeps one lazily created AgentToolsProxy for the process, opening the agent service on first
 * use.
 */
using MiteVel.Utilities.VCUtilities;

namespace AdvancedToolsBL.WcfAgent
{
    public class AgentToolInstance
    {
        private static AgentToolsProxy _toolInstance = null;
        private static object _toolSyncRoot = new object();

        public static AgentToolsProxy ToolInstance
        {
            get
            {
                // The lock lets concurrent reads create at most one proxy. If the service fails to
                // open, null is returned and the next read retries.
                lock (_toolSyncRoot)
                {
                    if (_toolInstance == null)
                    {
                        bool isOpenService = VCCommonFunc.Instance.OpenVCAgentServic();
                        if (isOpenService)
                        {
                            _toolInstance = new AgentToolsProxy();
                            AgentToolsProxy.WaitForWcf(ref _toolInstance);
                        }
                    }
                }

                return _toolInstance;
            }
        }

        public static void CloseService()
        {
            if (_toolInstance != null)
            {
                // Aborted instead of closed, and cleared so the next ToolInstance read reconnects.
                _toolInstance.Abort();
                _toolInstance = null;
            }
        }
    }
}
