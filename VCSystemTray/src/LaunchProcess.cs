using MiteVel.Utilities.VCUtilities;

namespace VCSystemTray
{
    /// <summary>Starts what the tray works with.</summary>
    internal class LaunchProcess
    {
        /// <summary>Starts the agent service unless it runs; true once it runs.</summary>
        public bool OpenVCAgentServic()
        {
            return VCCommonFunc.Instance.OpenVCAgentServic();
        }
    }
}
