/*
 * Hooks a MEF-exported module into application startup: Initialize subscribes two main-thread
 * handlers, one for command-line parameters and one for the plugins-loaded notification. A
 * CheckIoloLicense parameter makes the module refresh the Iolo license status through its imports
 * and log the result, but only when the connection is allowed. After plugins load, the
 * ProgramOptimizerViewModel is resolved when a VCAdmin process runs in the active session.
 */
using System.ComponentModel.Composition;
using System.ComponentModel;
using System;

using MiteVelToolkit;
using MiteVelToolkit.PubSub;
using MiteVel.Utilities;
using MiteVelToolkit.Plugins;
using System.Diagnostics;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using PremiumToolsPL.ViewModel;
using MiteVelToolkit.App.AppCore;

namespace PremiumToolsPL
{
    /// <summary>
    /// The Shared creation policy makes the container hand out a single instance of this module.
    /// </summary>
    [Export(typeof(IModuleInit)), PartCreationPolicy(CreationPolicy.Shared)]
    public class PremiumToolsModuleInit : IModuleInit
    {
        public PremiumToolsModuleInit()
        {
        }

        /// <summary>
        /// The field initializer resolves a logger first; the Import can then replace it once
        /// composition sets imports after construction.
        /// </summary>
        [Import]
        private MiteVelToolkit.Logger.ILogger _logger = ApplicationService.GetInstanceOf<MiteVelToolkit.Logger.ILogger>();

        [Import]
        private MiteVelToolkit.APIs.ILaunchBrowser _internetConnectionStatus;

        [Import]
        private PELVOVANIntegrations.Tools.IIoloCommon _ioloCommon;

        #region Public Methods
        /// <summary>
        /// Initializes this instance. We use this method to subscribe to any events that have to happen on application
        /// start up.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;

            //Subscribe for command line parameter parsing
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.MAIN_THREAD);

            //subscribe to plugins loaded notification for plugin initialization
            CrossModuleCommunication<PluginLoadXME>.Subscribe(PluginsLoaded, DispatchThread.MAIN_THREAD);
        }

        private void PluginsLoaded(PluginLoadXME pluginLoadXme)
        {
            // Only a return value of exactly 1 counts as the process being present in the active
            // session.
            if (1 == MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.IsProcessExistsInActiveSession("VCAdmin"))
            {
                // Resolving the view model through the application service is the whole effect of
                // this branch.
                ProgramOptimizerViewModel viewModel = ApplicationService.GetInstanceOf<ProgramOptimizerViewModel>();
            }
            return;
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            try
            {
                // Each parameter is compared exactly and case-sensitively; unrecognized ones are
                // ignored, and a repeated CheckIoloLicense triggers one refresh per occurrence.
                foreach (string item in xme.CommandLineParameters)
                {
                    switch (item)
                    {
                        case "CheckIoloLicense":
                            ActivateIolo();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown from the connection check stops processing of the remaining
                // parameters and is logged here, with its stack trace, at high priority.
                var message = string.Format("Exception when checking Iolo Status {0},{1}", ex.Message, ex.StackTrace);
                _logger.Log(message, Category.Exception, Priority.High);
            }
        }
        private void ActivateIolo()
        {
            // Both flags are passed as false; when the connection is not allowed, no refresh is
            // attempted and nothing is logged.
            bool isNetworkAvailable = _internetConnectionStatus.IsConnectionAllowed(false, false);
            if (isNetworkAvailable)
            {
                int iExpiresInDays;
                string strPreviousLicenseType;
                string strLicenseType;
                PELVOVANIntegrations.Tools.IoloLicenseStatus ioloLicenseStatus;

                try
                {
                    // A missing Iolo import leaves the status unrefreshed without raising an
                    // error.
                    if(_ioloCommon != null)
                    {
                        // Of the four outputs, only the status and the days remaining reach the
                        // debug log below.
                        _ioloCommon.RefreshLicenseStatus(out ioloLicenseStatus, out iExpiresInDays, out strPreviousLicenseType, out strLicenseType, true);                        
                        var message = string.Format("Refresing iolo status returned {0} with {1} days remaining", ioloLicenseStatus, iExpiresInDays);
                        _logger.Log(message, Category.Debug, Priority.Medium);
                    }
                }
                catch (System.Exception)
                {

                }
            }
        }

        public void ConfigureLocalization()
        {
        }

        #endregion

        public bool IsInitialized { get; set; }

    }
}
