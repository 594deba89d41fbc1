using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;

using AdvancedToolsBL.ServiceInterface;

using MiteVelToolkit.App;
using MiteVelToolkit.WcfHelper;

namespace AdvancedToolsBL.HardwareDiagnostic.SeagateWcf
{
    /// <summary>
    /// Hard wcf host class. On construct, will host a SeagateTool object.
    /// </summary>
    public class SeagateHost : AbstractWcfHost<SeagateTool, ISeagateServiceContract>
    {
        
    }
}
