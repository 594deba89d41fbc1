using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TerraPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using System.ComponentModel.Composition;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub.ProcessBridge;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraPL.View
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(TerraView))]
    [PluginExport("17.00_Title_1", "02.00_Description_7a", PluginType.Primary, "SolutionCenter", 30, "Terra", "", "")]
    public partial class TerraView : Page, IPlugin
    {
        [Import]
        private INavigationManager _navigationManager;
        [Import]
        private ILocalizationService _localizationService;

        private TerraViewModel _viewModel;
        private bool navigateToPage;

        /// <summary>
        /// The setter also sets DataContext, so a recomposed view model is rebound to the page.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private TerraViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                this.DataContext = value;
            }
        }

        public TerraView()
        {
            InitializeComponent();
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public System.String GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("Terra", "17.00_Title_1");
        }

        public NavItem GetParent()
        {
            // Publishes the displayed command only when the page was not reached through
            // NavigateToView, which publishes it itself.
            if (!navigateToPage)
            {
                PublishUiDisplayedCommand();
            }

            if (this._viewModel != null)
            {
                this._viewModel.SetSolutionCenterPage();
                this._viewModel.SetTroubleShooterLink();
            }

            // Null tells the shell this page has no parent.
            return null;   //this plugin doesn't have parent
        }
        
        //this method just for MiteVel not allow empty manage plugin
        //if parameter is empty, shellManager will quit. IPlugin just need the object is not null
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)        
        {
        }

        //this API has been called in two cases
        //1.data of AppLanched
        //2.data of navigation
        //data!=null indicates it's caused by Applanched
        //whose data is guid, in which the Guid is removed in HubShell.SetupParentChild(), before calling The plugin's SetData()
        //However, the data is also passed in process commmunication, in which case the data is not the guid instance.
        public void SetData(object data)
        {
            //sc-ui frame page shouldn't navigate to home page

            if (data != null)
            {
                // Data from an app launch clears the flag so the next GetParent call publishes the
                // displayed command.
                navigateToPage = false;
            }
        }

        public void NavigateToView()
        {
            //tss page only can navigate to home page from sc
            navigateToPage = true;
            // The flag is set before NavigateTo, so a GetParent call made during navigation does
            // not publish twice.
            _navigationManager.NavigateTo(this, null);

            PublishUiDisplayedCommand();
        }

        public void NavigateToViewFromAssist()
        {
            navigateToPage = true;
            _navigationManager.NavigateTo(this, null);

            PublishUiDisplayedCommand();
            // Assist entry also tells the admin process, in addition to the desktop process.
            PublishUiDisplayedCommandToVCSystemTray();
        }

        public ShellState RequestedSize
        {
            get { return ShellState.OptionsMaximized; }
        }

        public string HubKey
        {
            get { return "17.00_Title_1"; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 60500; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get
            {
                return true;
            }
        }

        public void SelectProblem(ProblemKnowledge problem)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.SelectProblem(problem);
            }
        }

        public void SetHightLightIssue(string issueId)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.SetHightLightIssue(issueId);
            }
        }

        private void PublishUiDisplayedCommand()
        {
            CrossProcessCommandXME xme = new CrossProcessCommandXME()
            {
                Data = null,
                Command = "MiteVelNavigation",
                Parameter = "Solve",
                TargetProcess = VCHostProcess.VCDesktop,
            };
            CrossModuleCommunication<CrossProcessCommandXME>.Publish(xme);
        }

        private void PublishUiDisplayedCommandToVCSystemTray()
        {
            CrossProcessCommandXME xme = new CrossProcessCommandXME()
            {
                Data = null,
                Command = "MiteVelNavigation",
                Parameter = "Solve",
                TargetProcess = VCHostProcess.VCAdmin,
            };
            CrossModuleCommunication<CrossProcessCommandXME>.Publish(xme);
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // A zero width is skipped so the view model never lays out for a collapsed or not
                // yet measured page.
                if (e.NewSize.Width != 0)
                {
                    this.ViewModel.PageSizeChanged(e.NewSize.Width);
                }
            }
        }
    }
}
