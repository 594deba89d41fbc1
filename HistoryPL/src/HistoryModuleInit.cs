/*
 * Opens the history page from two triggers: a HistoryViewXME published by another part, and a
 * shell command line that contains -viewhistory. Both handlers run on the UI thread and go through
 * ShowHistoryPage, which navigates only when the target is historypage.
 */
using System.ComponentModel.Composition;
using System.Linq;
using HistoryPL.View;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace HistoryPL
{
    /// <summary>
    /// Opens the history page when another part asks for it (HistoryViewXME "historypage"), and when the
    /// shell is started with -viewhistory (the tray menu's History).
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryModuleInit : IModuleInit
    {
        private const string HISTORY_EVENT_TARGET = "historypage";
        private const string COMMAND_PARAM_HISTORY = "-viewhistory";

        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<HistoryViewXME>.Subscribe(ShowHistoryPage, DispatchThread.UI);
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UI);
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // The flag matches in any letter case and at any position. The command-line path
            // builds the same message the other parts publish, so a single check decides both
            // cases.
            if (xme.CommandLineParameters.Any(p => string.Equals(p, COMMAND_PARAM_HISTORY, System.StringComparison.OrdinalIgnoreCase)))
            {
                ShowHistoryPage(new HistoryViewXME { EventTarget = HISTORY_EVENT_TARGET });
            }
        }

        private void ShowHistoryPage(HistoryViewXME xme)
        {
            if (xme != null && string.Equals(xme.EventTarget, HISTORY_EVENT_TARGET, System.StringComparison.OrdinalIgnoreCase))
            {
                // Gets the page instance from the application service and navigates to it. A null
                // message or any other target leaves the page untouched.
                IPlugin page = AppCore.ApplicationService.GetInstanceOf<HistoryView>();
                page.NavigateToView();
            }
        }
    }
}
