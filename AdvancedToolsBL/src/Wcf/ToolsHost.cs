/*
 * Hosts the Tools service implementation on IAdvancedToolsServiceContract by closing the generic
 * AbstractWcfHost; all hosting behavior comes from the base.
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

namespace AdvancedToolsBL.Wcf
{
    public class ToolsHost : AbstractWcfHost<Tools, IAdvancedToolsServiceContract>
    {
        public ToolsHost()
            : base()
        {
        }  
    }
}
