using System.ComponentModel.Composition;
using AdvancedToolsPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The recovery and restore page: recovery media, reinstalling the applications and drivers,
    /// the recovery partition, system and data restore, the BIOS setup.
    /// </summary>
    [Export(typeof(RecoveryView))]
    [PluginExport("RecoveryView", "02.00_MenuItem_8", "08.30_NavBar_A", PluginType.ViewPlugin, "AdvancedTools", 30, "ADVANCED_TOOLS", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RecoveryView : AdvancedToolsPage
    {
        private readonly RecoveryViewModel _viewModel;

        [ImportingConstructor]
        public RecoveryView(RecoveryViewModel viewModel, INavigationManager navigationManager, ILocalizationService localizationService)
            : base(navigationManager, localizationService, "08.30_PageTitle_C", 10300)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
        }

        /// <summary>Shows the page; what it offers is asked again each time.</summary>
        public override void NavigateToView()
        {
            base.NavigateToView();
            _viewModel.RefreshAvailability();
        }
    }
}
