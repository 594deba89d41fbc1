/*
 * Routes other modules' messages to one-click care's view model and page. Initialize subscribes
 * seven handlers, each run on the UI thread. Tune-up and status-check messages are acted on only
 * when their event target matches its constant, ignoring case; the four report messages go
 * straight to the view model; command-line switches open the page at a tile. The view model and
 * page are fetched from the application service on each message, not kept in fields.
 */
using System;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using OneClickCarePL.View;
using OneClickCarePL.ViewModel;

namespace OneClickCarePL
{
    /// <summary>
    /// Hands one-click care's requests from the other parts to its screen: the tune-up (SystemTuneupXME
    /// "OneClickCare", the troubleshooters' page), the manual status check (StatusCheckXME "-manualcheck"), the
    /// report messages, and the shell's switches -performance, -security and -systemsettings (the tray's icon,
    /// by the state one-click care left it in), which open the page at that tile.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OneClickCareModuleInit : IModuleInit
    {
        private const string ONE_CLICK_CARE_EVENT_TARGET = "OneClickCare";
        private const string MANUAL_CHECK_EVENT_TARGET = "-manualcheck";

        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            // Set before the subscriptions, so it reads true even if a later Subscribe call
            // throws.
            IsInitialized = true;
            CrossModuleCommunication<SystemTuneupXME>.Subscribe(SystemTuneup, DispatchThread.UI);
            CrossModuleCommunication<StatusCheckXME>.Subscribe(StatusCheck, DispatchThread.UI);
            CrossModuleCommunication<ViewReportXME>.Subscribe(xme => Screen.ViewReport(xme), DispatchThread.UI);
            CrossModuleCommunication<ExportReportXME>.Subscribe(xme => Screen.ExportHtmlReport(xme), DispatchThread.UI);
            CrossModuleCommunication<DeleteReportXME>.Subscribe(xme => Screen.DeleteReport(xme), DispatchThread.UI);
            CrossModuleCommunication<UndoCleaningXME>.Subscribe(xme => Screen.UndoCleaning(xme), DispatchThread.UI);
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UI);
        }

        /// <summary>
        /// Resolved on every access, so each report message goes to whatever instance the service
        /// returns at that moment.
        /// </summary>
        private static OCCViewModel Screen
        {
            get { return AppCore.ApplicationService.GetInstanceOf<OCCViewModel>(); }
        }

        private static void SystemTuneup(SystemTuneupXME xme)
        {
            if (string.Equals(xme.EventTarget, ONE_CLICK_CARE_EVENT_TARGET, StringComparison.OrdinalIgnoreCase))
            {
                AppCore.ApplicationService.GetInstanceOf<OCCViewModel>().BeginSystemTuneup(xme);
            }
        }

        private static void StatusCheck(StatusCheckXME xme)
        {
            if (string.Equals(xme.EventTarget, MANUAL_CHECK_EVENT_TARGET, StringComparison.OrdinalIgnoreCase))
            {
                AppCore.ApplicationService.GetInstanceOf<OCCViewModel>().StatusCheck();
            }
        }

        private static void ParseCommandLine(CommandLineParametersXME xme)
        {
            foreach (string parameter in xme.CommandLineParameters)
            {
                // A null parameter becomes empty and matches no case, and lowering the case lets
                // "-Security" match too. Unknown switches are skipped. When several tile switches
                // arrive, each opens the page in turn, so the last one decides the tile shown.
                switch ((parameter ?? string.Empty).ToLowerInvariant())
                {
                    case "-performance":
                        ShowPage(StatusType.Performance);
                        break;
                    case "-security":
                        ShowPage(StatusType.Security);
                        break;
                    case "-systemsettings":
                        ShowPage(StatusType.SystemSettings);
                        break;
                }
            }
        }

        /// <summary>
        /// SetData selects the tile's tab before NavigateToView, so the page already shows that
        /// tile when it appears; Security, for example, is 1 and selects the second tab.
        /// </summary>
        private static void ShowPage(StatusType tile)
        {
            IPlugin page = AppCore.ApplicationService.GetInstanceOf<OCCView>();
            page.SetData(tile);
            page.NavigateToView();
        }
    }
}
