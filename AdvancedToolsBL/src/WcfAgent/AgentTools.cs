using MiteVel.Utilities.VCUtilities;
using AdvancedToolsBL.ServiceInterface;
using MiteVelToolkit.WcfHelper;

namespace AdvancedToolsBL.WcfAgent
{
    /// <summary>
    /// The agent's tools service: what needs the agent's rights for the recovery page and the
    /// hardware tests.
    /// </summary>
    public class AgentTools : IToolsAgentServiceContract
    {
        private const string HARDWARE_TEST_PROCESS = "vhd";

        /// <summary>
        /// Boots the recovery partition at the next start (RestorePlugin asks for it from
        /// processes without administrator rights).
        /// </summary>
        public void RebootToPE()
        {
            PELVOVANRecoveryMedia.Utility.BootPERecovery();
        }

        /// <summary>
        /// Ends the running hardware test tool; false when none runs.
        /// </summary>
        public bool AbortCurrentHWTest()
        {
            bool running = System.Diagnostics.Process.GetProcessesByName(HARDWARE_TEST_PROCESS).Length > 0;
            if (running)
            {
                VCCommonFunc.Instance.KillProcess(HARDWARE_TEST_PROCESS);
            }
            return running;
        }

        public bool IS_SSD(uint index, ref bool bIsSSD)
        {
            return VCCommonFunc.Instance.IS_SSD(index, ref bIsSSD);
        }
    }

    /// <summary>
    /// Hosts AgentTools in the agent, where AgentToolsProxy finds it.
    /// </summary>
    public class AgentToolsHost : AgentWcfHost<AgentTools, IToolsAgentServiceContract>
    {
    }
}
