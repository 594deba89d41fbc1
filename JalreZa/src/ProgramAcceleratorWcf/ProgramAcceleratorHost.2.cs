/*
 * Hosts ProgramAccelerator for IProgramOptimizer. It raises the DataContractSerializer's
 * MaxItemsInObjectGraph to Constants.MAX_WCF_DATA_SIZE only for endpoint contract operations whose
 * names start with "OnImage".
 */
using System.Linq;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using PELVOVANIntegrations.Tools;
using System.ServiceModel.Description;

namespace JalreZa.ProgramAcceleratorWcf
{
    public class ProgramAcceleratorHost : AbstractWcfHost<ProgramAccelerator, IProgramOptimizer>
    {
        public ProgramAcceleratorHost()
        {
            // StartsWith here is case-sensitive, so a name must begin with exactly "OnImage" to
            // get the larger limit.
            var operationFor = EndPoint.Contract.Operations.Where(op => op.Name.StartsWith("OnImage"));
            foreach (var op in operationFor)
            {
                var dcsbl = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                dcsbl.MaxItemsInObjectGraph = Constants.MAX_WCF_DATA_SIZE;
            }
        }
    }
}
