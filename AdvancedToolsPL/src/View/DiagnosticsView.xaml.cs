using System.ComponentModel.Composition;
using AdvancedToolsPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The hardware diagnostics page: the tests this computer offers and the tests other plug-ins
    /// add (PluginExtensionExport "AdvancedTools", "Diagnostics"). Other pages open it by its name,
    /// "DiagnosticsView".
    /// </summary>
    [PluginExport("DiagnosticsView", "02.00_MenuItem_8", "08.10_NavBar_A", PluginType.ViewPlugin, "AdvancedTools", 20, "ADVANCED_TOOLS", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class DiagnosticsView : AdvancedToolsPage
    {
        [ImportingConstructor]
        public DiagnosticsView(DiagnosticsViewModel viewModel, INavigationManager navigationManager, ILocalizationService localizationService)
            : base(navigationManager, localizationService, "08.10_PageTitle_C", 10200)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
