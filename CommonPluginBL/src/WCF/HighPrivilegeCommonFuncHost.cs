using MiteVelToolkit.WcfHelper;

namespace CommonPluginBL.WCF
{
    /// <summary>The high-privilege helper's service, opened by the agent (host HPC).</summary>
    public class HighPrivilegeCommonFuncHost : AgentWcfHost<HighPrivilegeCommonFunc, IHighPrivilegeCommonFuncServiceContract>
    {
    }
}
