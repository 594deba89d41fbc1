/*
 * Registers a shared module that, when initialized, subscribes to command-line and cross-plugin
 * messages and starts an optional admin launcher. Both message handlers recognise the "-hwhelp"
 * and "-solutioncenter" switches, which may be followed by ";" and an issue id, and route them to
 * the shared TerraView instance taken from the application service. Navigation goes through
 * ShowPageForAssist or ShowPageForOtherEntry, which call the view's NavigateToViewFromAssist or
 * NavigateToView. Any issue id is then passed to the view's SetHightLightIssue. Command-line
 * entries that are handled are overwritten with empty strings in the array that was passed in.
 */
using System;
using System.Linq;
using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using System.ComponentModel.Composition;
using TerraPL.ViewModel;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVel.Utilities.VCUtilities;
using System.Threading;
using System.Windows.Controls;
using TerraPL.View;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraPL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class TerraPluginInit : IModuleInit
    {
        /// <summary>
        /// Sets the flag before subscribing; the launcher runs last and does not block, because its
        /// work happens on its own thread.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine);
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(SetNotificationIssue);

            LaunchVCAdmin();
        }

        public void ConfigureLocalization()
        {
        }

        /// <summary>
        /// Scans the arguments in order. An entry containing ";" is blanked and handed to
        /// SetHightLightIssue, and scanning stops there, so later arguments are ignored. Otherwise
        /// each recognised switch is blanked and triggers navigation.
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int index = 0; index < xme.CommandLineParameters.Length; index++)
            {
                var item = xme.CommandLineParameters[index];
                if (item.Contains(";"))
                {
                    xme.CommandLineParameters[index] = string.Empty;
                    SetHightLightIssue(item);
                    return;
                }

                // Matches a single token that starts with "launchvcd" and contains "-hwhelp", in
                // any case, and navigates only through plain NavigateToView.
                if (item.ToLowerInvariant().Contains("-hwhelp") && item.ToLowerInvariant().StartsWith("launchvcd"))
                {
                    xme.CommandLineParameters[index] = string.Empty;

                    //this API be called for SolutionCenter clicked icon, in which case launchvcd exist and needs to be NavigatedTo
                    this.ShowPageForOtherEntry<TerraView>();
                }

                //this API be called for SolutionCenter link which doesn't exist by default in VCD, in which case launchvcd doesn't exist 
                //so we need to add a navigatedTo here in order to add it to navigation pool
                switch (item.ToLowerInvariant())
                {
                    // Only an exact "-hwhelp" (any case) takes the assist path, which also
                    // notifies the admin process; "-solutioncenter" uses plain navigation.
                    case "-hwhelp":
                        xme.CommandLineParameters[index] = string.Empty;
                        this.ShowPageForAssist<TerraView>();
                        break;

                    case "-solutioncenter":
                        xme.CommandLineParameters[index] = string.Empty;
                        this.ShowPageForOtherEntry<TerraView>();
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the command-line path, this always navigates, even when the page is already
        /// current, and then highlights the parameter if one is given.
        /// </summary>
        private void SetNotificationIssue(CrossPluginCommandXME xme)
        {
            if (xme.Command.ToLowerInvariant().Equals("-hwhelp") || xme.Command.ToLowerInvariant().Equals("-solutioncenter"))
            {
                xme.Command = string.Empty;

                this.ShowPageForOtherEntry<TerraView>();

                if (!string.IsNullOrEmpty(xme.Parameter))
                {
                    TerraView view = AppCore.ApplicationService.GetInstanceOf<TerraView>();
                    view.SetHightLightIssue(xme.Parameter);
                }
            }
        }

        /// <summary>
        /// Navigates through the assist entry point, then logs an "AssistButton" metric when no
        /// plugin is current or when the current page's title differs from this view's title.
        /// Nothing is logged if the manager can't be resolved or either side is not a Page.
        /// </summary>
        private void ShowPageForAssist<T>() where T : TerraView
        {
            T view = AppCore.ApplicationService.GetInstanceOf<T>();
            view.NavigateToViewFromAssist();

            var navigationMgr = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
            if (navigationMgr != null)
            {
                if (navigationMgr.GetCurrentPlugin() == null)
                {
                    MiteVelToolkit.Metrics.MetricsController.LogItem("MiteVel", "AssistButton");
                    return;
                }

                Page cur = (navigationMgr.GetCurrentPlugin()) as Page;
                Page another = view as Page;
                if (cur != null && another != null)
                {
                    if (!another.Title.Equals(cur.Title))
                    {
                        MiteVelToolkit.Metrics.MetricsController.LogItem("MiteVel", "AssistButton");
                    }
                }
            }
        }

        private void ShowPageForOtherEntry<T>() where T : IPlugin
        {
            T view = AppCore.ApplicationService.GetInstanceOf<T>();
            view.NavigateToView();
        }

        /// <summary>
        /// Only in the VCApp host process: the admin-group check and the VCAdmin call run on a
        /// background thread, so Initialize isn't blocked and the thread doesn't keep the process
        /// alive.
        /// </summary>
        private void LaunchVCAdmin()
        {
            if (AppCore.HostProcess == VCHostProcess.VCApp)
            {
                Thread vcAdminLauncher = new Thread(() =>
                {
                    if (VCCommonFunc.Instance.IsUserInAdminGroup() == true)
                    {
                        VCCommonFunc.Instance.OpenVCAdminServic();
                    }

                }) { IsBackground = true, Name = "Solution Center launch VCAdmin" };
                vcAdminLauncher.Start();
            }
        }

        /// <summary>
        /// Example: "-HWHELP;42" splits into "-HWHELP" and "42". The first part matches
        /// case-insensitively, navigation happens only when no page is current or the current title
        /// differs from TerraView's, and then "42" is highlighted. An unknown first part does
        /// nothing at all.
        /// </summary>
        private void SetHightLightIssue(string parameter)
        {
            string[] arryPara = parameter.Split(';');
            if (arryPara != null && arryPara.Length > 0)
            {
                if (arryPara[0].ToLowerInvariant().Equals("-hwhelp") || arryPara[0].ToLowerInvariant().Equals("-solutioncenter"))
                {
                    TerraView view = AppCore.ApplicationService.GetInstanceOf<TerraView>();
                    var navigationMgr = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
                    if (navigationMgr != null)
                    {
                        Page cur = (navigationMgr.GetCurrentPlugin()) as Page;
                        Page another = view as Page;
                        if (cur == null) //app not lunched
                        {
                            this.ShowPageForOtherEntry<TerraView>();
                        }
                        else if (cur != null && another != null)
                        {
                            if (!another.Title.Equals(cur.Title))
                            {
                                this.ShowPageForOtherEntry<TerraView>();
                            }
                        }
                    }

                    // Runs even when the navigation manager is unavailable, in which case the
                    // highlight is set without navigating.
                    if (arryPara.Length > 1 && !string.IsNullOrEmpty(arryPara[1]))         //set highlight issue
                        view.SetHightLightIssue(arryPara[1]);
                }
            }
        }

        public bool IsInitialized { get; set; }
    }
}
