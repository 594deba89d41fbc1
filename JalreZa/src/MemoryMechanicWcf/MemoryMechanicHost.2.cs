/*
 * Hosts MemoryMechanic for IMemoryOptimizer through AbstractWcfHost; the proxy reads its address
 * from this type.
 */
using System.ComponentModel.Composition;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace JalreZa.MemoryMechanicWcf
{
	public class MemoryMechanicHost : AbstractWcfHost<MemoryMechanic, IMemoryOptimizer>
	{
		
	}
}
