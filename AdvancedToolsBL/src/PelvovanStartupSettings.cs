/*
 * Offers a startup-settings tool to other modules. IsVSSDAvailable reports it only when its
 * executable exists and the imported config has ShowAdvancedDiagnostics on. LaunchVSSD starts the
 * tool through a decrypted launcher batch file using CreateProcessInConsoleSession.
 */
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.ExternalStatus;

namespace AdvancedToolsBL
{
    /// <summary>
    /// Provides PELVOVAN StartUp Setting functionality
    /// </summary>
    [Export(typeof(IPelvovanStartupSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PelvovanStartupSettings : IPelvovanStartupSettings
    {
        [Import(typeof(IHDDConfigSettingManager))]
        private IHDDConfigSettingManager _configMgr;

        /// <summary>
        /// Checks whether PELVOVAN Startup setting is available or not.
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsVSSDAvailable()
        {
            bool isExist = false;
            // Both conditions must hold. The file check comes first, so the config is read only
            // when the executable exists.
            if (System.IO.File.Exists(ExternalAPPpathManager.Instance.PELVOVANStartupSettingPath) && _configMgr.GetConfigSetting().ShowAdvancedDiagnostics)
            {
                isExist = true;
            }

            return isExist;
        }

        /// <summary>
        /// Laucnhes VA SSD tool.
        /// </summary>
        public void LaunchVSSD()
        {
            // Any failure is swallowed, so callers get no signal that the launch did not happen.
            try
            {
                string path = ExternalAPPpathManager.Instance.PELVOVANStartupSettingPath;
                // Replaced by the executable's folder when the file exists. When it does not
                // exist, nothing is launched.
                string workingDir = System.IO.Directory.GetCurrentDirectory().ToString();
                if (System.IO.File.Exists(path))
                {
                    workingDir = System.IO.Directory.GetParent(path).ToString();
                    // Quoted so a path containing spaces reaches the batch file as one argument.
                    path = "\"" + path + "\"";
                    IHighPrivilegeCommonFunc highCommonFunc = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                    if (highCommonFunc != null)
                    {
                        FileSecurityManager fileSecurityManager = new FileSecurityManager();
                        string decryptBatFilePath = fileSecurityManager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                        highCommonFunc.CreateProcessInConsoleSession(decryptBatFilePath, path, workingDir, false);
                        // Removes the decrypted batch file right after the launch call returns.
                        fileSecurityManager.DeleteDecryptFile(decryptBatFilePath);
                    }
                }
            }
            catch
            {
            }


        }
    }
}
