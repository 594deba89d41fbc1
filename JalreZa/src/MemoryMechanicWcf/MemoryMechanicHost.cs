/*
 * Hosts MemoryMechanic as a WCF service through the shared AbstractWcfHost base.
 */
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.MemoryMechanicWcf
{
    public class MemoryMechanicHost : AbstractWcfHost<MemoryMechanic, IMemoryMechanic>
    {}
}
