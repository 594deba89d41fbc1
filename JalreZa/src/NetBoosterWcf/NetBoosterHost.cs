/*
 * Hosts NetBooster as a WCF service through the shared AbstractWcfHost base.
 */
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.NetBoosterWcf
{
    public class NetBoosterHost : AbstractWcfHost<NetBooster, INetBooster>
    {}
}
