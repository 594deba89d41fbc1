/*
 * Receives the Seagate diagnostic finish callback over WCF; SeagateFinishHost, which hosts it, is
 * opened in the system process. A normal finish is broadcast to other modules as a command-line
 * message "-historychanged" with value "2". Every finish, normal or not, is then forwarded to
 * HardwareDiagnosticBLPlugin when it can be resolved.
 */
using System.ServiceModel;
using MiteVelToolkit.Localization;
using MiteVelToolkit.APIs;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;

using MiteVelToolkit.PubSub;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using AdvancedToolsBL.ServiceInterface;

namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{
  /// <summary>
  /// Provides seagate service to perform operation related to seagate properties
  /// </summary>
    public class SeagateFinish : ISeagateFinishServiceContract
    {
        private ILocalizationService _localize = null;
        private INotification _notification = null;

        /// <summary>
        /// Perform on OnSeagateFinish operation
        /// </summary>
        /// <param name="status">seagate finish status</param>
        /// <param name="reportFileNum">report file number</param>
        public void OnSeagateFinish(FinishStatus status, string reportFileNum)
        {
            if (status == FinishStatus.Normal)
            {
                string strHistoryChanged = "2";
                string[] parameters = { "-historychanged", strHistoryChanged };
                CommandLineParametersXME XMECommandLine = new CommandLineParametersXME()
                {
                    CommandLineParameters = parameters
                };
                CrossModuleCommunication<CommandLineParametersXME>.Publish(XMECommandLine);
            }
            // Resolved from the service locator on each call. If none is registered, the finish
            // goes no further than the history broadcast.
            HardwareDiagnosticBLPlugin hardwareDiagnosticAppBL = AppCore.ApplicationService.GetInstanceOf<HardwareDiagnosticBLPlugin>();
            if ( hardwareDiagnosticAppBL != null)
            {
                hardwareDiagnosticAppBL.PublishSeagateFinishEvent(status, reportFileNum);
            }
        }

    }
}
