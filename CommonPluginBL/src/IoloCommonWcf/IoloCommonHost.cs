/*
 * Binds IoloCommon to IIoloCommon; all hosting behavior comes from the generic AbstractWcfHost
 * base.
 */
using MiteVelToolkit.WcfHelper;
using CommonPluginBL.IoloCommomWCF;
using PELVOVANIntegrations.Tools;
using System.ServiceModel;

namespace CommonPluginBL.IoloCommonWcf
{
    public class IoloCommonHost : AbstractWcfHost<IoloCommon,IIoloCommon>
    {
    }
}
