using AdvancedToolsBL.ServiceInterface;

using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.WcfHelper;

using System.ComponentModel.Composition;
namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{
    /// <summary>
    /// Hard wcf host class. On construct, will host a SeagateFinish object.
    /// </summary>
    public class SeagateFinishHost : AbstractWcfHost<SeagateFinish, ISeagateFinishServiceContract>
    {
       
    }
}
