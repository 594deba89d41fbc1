/*
 * Plain data holder that pairs a hardware diagnostic's HWDiagName with whether it is shown; it has
 * no behavior.
 */
using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using MiteVel.Utilities.XRSUtilitiesWrapper;
using MiteVel.Utilities.KeyUtilities;

using MiteVelToolkit.Localization;
using MiteVelToolkit.App;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.Logger;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit.HighPrivilegeCommonFunc;

using AdvancedToolsAPI;
namespace AdvancedToolsBL
{
    public class HardwareDiagnosticTool
    {
        public HWDiagName name;
        /// <summary>
        /// Defaults to false, so a new instance stays hidden until set.
        /// </summary>
        public bool isVisible;
    }
    
}
