/*
 * Provides the maximised program list page as a plugin. MEF builds it through the importing
 * constructor, then fills the imported fields and the ViewModel property, whose setter also makes
 * the view model the page's DataContext. The shell reads the title, size, hub key and help values,
 * and calls NavigateToView to show the page through the imported navigation manager.
 */
namespace SolvePL.View
{
    using SolvePL.ViewModel;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using MiteVelToolkit;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Plugins;

    [Export(typeof(ProgramListView))]
    public partial class ProgramListView:
        Page,
        IPlugin
    {
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        private INavigationManager _navigationManager;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private ProgramListViewModel _viewModel;

        /// <summary>
        /// MEF sets this after construction, and only this setter assigns DataContext, so the
        /// page's bindings have no source until the import runs.
        /// </summary>
        [Import]
        private ProgramListViewModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
            set
            {
                this._viewModel = value;
                this.DataContext = value;
            }
        }

        [ImportingConstructor]
        public ProgramListView(
            ILocalizationService localizationService,
            ProgramListViewModel viewModel)
        {
            this.InitializeComponent();
            this._localizationService = localizationService;
            // Writes the backing field directly, which leaves the DataContext assignment to the
            // ViewModel import.
            this._viewModel = viewModel;
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // The title is looked up in the localisation resources on each call, so it follows the
            // current language.
            return this._localizationService.GetLocalizedResource("Solve", "07.00_Section_2");
        }

        public NavItem GetParent()
        {
            // The page declares no parent item, so callers always receive null.
            NavItem navItem = null;
            return navItem;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            this._parentPlugin = plugin;
        }

        /// <summary>
        /// Incoming data is ignored, and the page's state comes only from its view model.
        /// </summary>
        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            // Uses the imported navigation manager, so this must run only after MEF has satisfied
            // the imports. It passes no data along.
            this._navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get
            {
                // Asks the shell for the full maximised layout.
                return ShellState.Maximised;
            }
        }

        public string HubKey
        {
            get
            {
                return "02.00_MenuItem_7";
            }
        }

        public string HelpFilePath
        {
            get
            {
                return "";
            }
        }

        public int HelpFileIndex
        {
            get
            {
                return 50000;
            }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get
            {
                return true;
            }
        }
    }
}
