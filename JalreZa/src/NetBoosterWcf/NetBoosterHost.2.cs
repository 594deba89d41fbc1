/*
 * Hosts NetBooster for INetworkOptimizer through AbstractWcfHost.
 */
using System.ComponentModel.Composition;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.NetBoosterWcf
{
    public class NetBoosterHost : AbstractWcfHost<NetBooster, INetworkOptimizer>
    {}
}
