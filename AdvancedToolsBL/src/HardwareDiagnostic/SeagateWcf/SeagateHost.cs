/*
 * Hosts the diagnostic service implementation on its contract by closing the generic
 * AbstractWcfHost and adding nothing; the matching proxy takes its endpoint from this class's
 * EndpointAddress().
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using MiteVelToolkit.Logger;
using AdvancedToolsBL.ServiceInterface;
using System.ServiceModel.Description;

using MiteVelToolkit.App;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.WcfHelper;

namespace AdvancedToolsBL.HardwareDiagnostic.SeagateWcf
{    
    public class SeagateHost : AbstractWcfHost<SeagateTool, ISeagateServiceContract>
    {
        public SeagateHost()
            : base()
        {
        }
    }
}
