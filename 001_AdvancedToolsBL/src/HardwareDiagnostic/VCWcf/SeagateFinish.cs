/*
 * Service side of the finish callback that SeagateTool sends through SeagateFinishProxy. On
 * success it publishes a cross-module "-historychanged" command. For every status it then hands
 * the result to HardwareDiagnosticBLPlugin, if that plugin is registered.
 */
using AdvancedToolsBL.ServiceInterface;

using AdvancedToolsAPI;

using MiteVelToolkit;
using MiteVelToolkit.App;
using System.ComponentModel.Composition;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.APIs;
using MiteVelToolkit.KnownPath;
using MiteVel.Utilities;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;

namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{
    /// <summary>
    /// Implement SeagateFinishServiceContract
    /// </summary>
    public class SeagateFinish : ISeagateFinishServiceContract
    {
        public void OnSeagateFinish(FinishStatus status, string reportFileNum)
        {
            if (status == FinishStatus.Success)
            {
                // The command is published with the parameters "-historychanged" and "2".
                string value = (2).ToString();
                string[] param = new string[2] { "-historychanged", value };

                CommandLineParametersXME xme = new CommandLineParametersXME()
                {
                    CommandLineParameters = param
                };

                CrossModuleCommunication<CommandLineParametersXME>.Publish(xme);
            }

            // This runs for failed and cancelled tests too; it is skipped only when the plugin
            // cannot be resolved.
            var hardwareDiagnosticBLPlugin = AppCore.ApplicationService.GetInstanceOf<HardwareDiagnosticBLPlugin>();

            if (hardwareDiagnosticBLPlugin != null)
            {
                hardwareDiagnosticBLPlugin.PublishSeagateFinishEvent(status, reportFileNum);
            }
        }


        private ILocalizationService _localize = null;
        private INotification _notification = null;

   }
}
