/*
 * WCF service implementation that runs a program through VCCommonFunc.LaunchProgram and returns
 * its result string.
 */
using System.ServiceModel;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.StateManager;


using MiteVelToolkit.Plugins;
using AdvancedToolsBL.ServiceInterface;

namespace AdvancedToolsBL.Wcf
{
    public class Tools : IAdvancedToolsServiceContract
    {
        public string LaunchProgramByVCAdmin(string command, string strCmdLine, string startuppath, bool waitforWindow)
        {
            string result = VCCommonFunc.Instance.LaunchProgram(command, strCmdLine, startuppath, waitforWindow);
            // Releases the Program lock, if it is held, once the launch returns, whatever the
            // result.
            if (AppCore.StateManager.IsLocked(LockType.Program))
            {
                AppCore.StateManager.ReleaseLock(LockType.Program);
            }
            return result;
        }
    }
}
