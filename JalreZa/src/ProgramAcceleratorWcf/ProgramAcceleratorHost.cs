/*
 * Hosts ProgramAccelerator as a WCF service through the shared AbstractWcfHost base.
 */
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.ProgramAcceleratorWcf
{
    public class ProgramAcceleratorHost : AbstractWcfHost<ProgramAccelerator, IProgramAccelerator>
    {}
}
