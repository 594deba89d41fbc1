/*
 * Connects the contact-and-support module to the host's cross-module event bus and handles four
 * kinds of events. The class is exported as one shared IModuleInit, and Initialize must run first
 * because that is where the subscriptions are made. Each handler acts only when the host process
 * is MiteVel. The three object-typed handlers also check the event target. The real work is handed
 * to views or to the shared ContactAndSupportViewModel, both resolved from the application
 * service.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using ContactAndSupportPL.View;
using MiteVelToolkit;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.PubSub;
using ContactAndSupportAPI;

namespace ContactAndSupportPL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ContactAndSupportModuleInit : IModuleInit
    {
        private bool _init;

        /// <summary>
        /// Method to show the required view. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static void ShowPage<T>() where T : IPlugin
        {
            // Resolves the plugin instance of type T from the application service and asks it to
            // navigate to its own view; NavigateToContactSony uses this for ContactSonyView.
            AppCore.ApplicationService.GetInstanceOf<T>().NavigateToView();
        }

        public void Initialize()
        {
            IsInitialized = true;

            // These two handlers run on the UI thread because they create or navigate to views
            // directly.
            CrossModuleCommunication<DiagnosticsFailureXME>.Subscribe(DiagnosticsFailure, DispatchThread.UI);

            CrossModuleCommunication<ContactSonyXME>.Subscribe(NavigateToContactSony, DispatchThread.UI);

	        // The command-line and manual events run on a background thread; the view model's
	        // OpenManualHtml moves its navigation back onto the UI dispatcher itself.
	        CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.Background);
          
            CrossModuleCommunication<OpenManualXME>.Subscribe(OpenManualHtml, DispatchThread.Background);
        }

        public void ConfigureLocalization()
        {
        }

        #region EventHandlers

        public bool IsInitialized
        {
            get { return _init; }
            set { _init = value; }
        }
        #endregion

        public void DiagnosticsFailure(object o)
        {
            // All handlers act only in the MiteVel host process and ignore events in other hosts.
            if (AppCore.HostProcess == VCHostProcess.MiteVel)
            {
                DiagnosticsFailureXME xme = o as DiagnosticsFailureXME;
                // EventTarget is lowercased before the comparison, so "ContactAndSupport" and
                // "CONTACTANDSUPPORT" both match the lowercase constant.
                if (xme != null && xme.EventTarget.ToLowerInvariant() == CONTACT_EVENT_TARGET)
                {
                    ContactAndSupportPL.View.DiagnosticFailureDialog diagnosticFailureDialog = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportPL.View.DiagnosticFailureDialog>();
                    diagnosticFailureDialog.TestName = xme.TestName;
                    diagnosticFailureDialog.Show();
                }
            }
        }

        /// <summary>
        /// Handle Cross Module Event 'CommandLineParametersXME'
        /// </summary>
        /// <param name="xme"></param>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Process the command line:            
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string parameter = xme.CommandLineParameters[i];

                // Matching ignores case, so "-vaiomanual" also hits the case below; every other
                // parameter is left as it is.
                switch (parameter.ToUpperInvariant())
                {
                    case "-VAIOMANUAL":
                        if (AppCore.HostProcess == VCHostProcess.MiteVel)
                        {
                            // Clears the parameter from args
                            xme.CommandLineParameters[i] = string.Empty;

                            
                            // Launch pelvovanManual
                            var contactVM = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportViewModel>();
                            // The matched entry has already been blanked in the event's own array,
                            // so code that reads the array after this handler no longer sees it;
                            // outside MiteVel the entry stays in place.
                            contactVM.LaunchManual();
                        }
                        break;               
                    default:
                        break;
                }
            }
        }

        #region CrossModuleCommunication
        private static void NavigateToContactSony(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MiteVel)
            {
                ContactSonyXME xme = o as ContactSonyXME;
                if (xme != null && xme.EventTarget.ToLowerInvariant() == CONTACT_EVENT_TARGET)
                {
                    ShowPage<ContactSonyView>();
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles the "-OpenManualHtml" Cross-Module Communication Event.
        /// </summary>
        /// <param name="o">The XME with the provided Manual File Path.</param>
        public void OpenManualHtml(Object o)
        {
            // Perform the action only when running as a Tray Application:            
            if (AppCore.HostProcess == VCHostProcess.MiteVel)
            {
                OpenManualXME xme = o as OpenManualXME;

                // This handler matches the fixed target "-openmanualhtml" rather than the module
                // constant, and it passes the file path on to the view model unchanged.
                if (xme != null && xme.EventTarget.ToLowerInvariant() == "-openmanualhtml")
                {
                    string path = xme.HtmlFilePath;

                    var vm = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportViewModel>();

                    // Launch the manual:
                    vm.OpenManualHtml(path);
                }
            }
        }

        #region Constants
        private const string CONTACT_EVENT_TARGET = "contactandsupport";
        #endregion
    }
}
