/*
 * Reports whether a recovery partition is present and starts a reboot into the recovery
 * environment. RestoreToRecoveryConfig calls the recovery utility directly when the current
 * process is named vcagent or the user is an administrator. Otherwise it opens the agent service
 * and asks it over WCF to reboot to PE.
 */
using System;
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PELVOVANRecoveryMedia;
using MiteVel.Utilities;
using System.Security.Principal;
using MiteVel.Utilities.VCUtilities;
using AdvancedToolsBL.WcfAgent;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;

namespace AdvancedToolsBL
{
    [Export(typeof(IRestore))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RestorePlugin : IRestore
    {
        /// <summary>
        /// AllowDefault leaves this null when no export is found, and IsRecoveryAvail calls it, so
        /// composition must supply it before that call.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;

        private bool IsHasAdminPriviledge()
        {
            bool isToolsAdmin = true;
            try
            {
                AppDomain vcAdvCurDomain = Thread.GetDomain();
                // Switching the domain's principal policy makes Thread.CurrentPrincipal a
                // WindowsPrincipal, which the cast below needs. If anything throws, the result
                // stays true.
                vcAdvCurDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                WindowsPrincipal vcAdvCurPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;
                isToolsAdmin = vcAdvCurPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch { }

            return isToolsAdmin;
        }

        public void RestoreToRecoveryConfig()
        {
            string procssName = Process.GetCurrentProcess().ProcessName.ToString();
            if (procssName.ToLowerInvariant() == "vcagent" || IsHasAdminPriviledge())
            {
                try
                {
                    PELVOVANRecoveryMedia.Utility.BootPERecovery();
                }
                catch { }
            }
            else
            {
                // If the agent service cannot be opened, no reboot is requested and no error is
                // reported.
                if (VCCommonFunc.Instance.OpenVCAgentServic())
                {
                    AgentToolsProxy _agentToolProxy = new AgentToolsProxy();
                    AgentToolsProxy.WaitForWcf(ref _agentToolProxy);
                    _agentToolProxy.RebootToPE();
                }
            }
        }

        public bool IsRecoveryAvail()
        {

            int isRcRapPartitonAvail = _highCommonFunc.CheckWin7RecoveryPartition();
            var logService = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            if (logService != null)
            {
                logService.Log(string.Format("IsRecoveryAvail() CheckWin7RecoveryPartition results: {0}", isRcRapPartitonAvail), Category.Info, Priority.Low);
            }
            // Only Present (1) counts; NonPresent, PresentNonWin7, Unknown or any other code gives
            // false.
            return (isRcRapPartitonAvail == (int)Win7RecoveryPartition.Present);

        }
    }
}
