/*
 * Maps enum values from the COM type library onto the program's ToolOperations and ToolTypes. A
 * value with no matching case falls back to a fixed default instead of throwing, so callers never
 * see an error for an unknown value.
 */
using ioloToolsTypeLib;
using PELVOVANIntegrations.Tools;

namespace JalreZa
{
    public class IoloConverters
    {
        /// <summary>
        /// Unmatched operations return ToolOperations.None.
        /// </summary>
        public static ToolOperations ConvertToVcOperation(Operations operation)
        {
            ToolOperations result;

            switch (operation)
            {
                case Operations.eCompatibility:
                    result = ToolOperations.Compatibility;
                    break;
                case Operations.eQuickScan:
                    result = ToolOperations.QuickScan;
                    break;
                case Operations.eScan:
                    result = ToolOperations.Scan;
                    break;
                default:
                    result = ToolOperations.None;
                    break;
            }

            return result;
        }
        /// <summary>
        /// The result starts as DiskDefrag, so an unmatched tool id is reported as DiskDefrag.
        /// </summary>
        public static ToolTypes ConvertToVcTool(Tools id)
        {
            ToolTypes result = ToolTypes.DiskDefrag;

            switch (id)
            {
                case Tools.ePA:
                    result = ToolTypes.ProgramAccelerator;
                    break;
                case Tools.eDiskDefrag:
                    result = ToolTypes.DiskDefrag;
                    break;
                case Tools.ePM:
                    result = ToolTypes.MemoryMechanic;
                    break;
                case Tools.ePCC:
                    result = ToolTypes.PCCleanup;
                    break;
                case Tools.eReg:
                    result = ToolTypes.RegistryCleaner;
                    break;
                case Tools.eRegCompact:
                    result = ToolTypes.RegistryCompactor;
                    break;
                case Tools.eNBT:
                    result = ToolTypes.NetBooster;
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Same mapping as ConvertToVcOperation, except an unmatched operation returns
        /// Compatibility instead of None.
        /// </summary>
        public static ToolOperations ConvertToVcToolOperation(Operations id)
        {
            ToolOperations result = ToolOperations.Compatibility;
            
            switch (id)
            {
                case Operations.eCompatibility:
                    result = ToolOperations.Compatibility;
                    break;
                case Operations.eQuickScan:
                    result = ToolOperations.QuickScan;
                    break;
                case Operations.eScan:
                    result = ToolOperations.Scan;
                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
