using MiteVelToolkit.WcfHelper;
using AdvancedToolsBL.ServiceInterface;

namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{
    /// <summary>
    /// Provides seagate Host to perform operation related to seagate finish operation
    /// </summary>
    public class SeagateFinishHost : AbstractWcfHost<SeagateFinish, ISeagateFinishServiceContract>
    {
    }
}
