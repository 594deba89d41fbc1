using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Configuration;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using SolvePL.ViewModel;

namespace SolvePL.View
{
    [Export(typeof(StorageListView))]
    public partial class StorageListView : IPlugin
    {
        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private INavigationManager _navigationManager;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        private StorageListViewModel _viewModel;

        [Import]
        private StorageListViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                // Assigning DataContext connects the XAML bindings to the view model. The
                // constructor sets only the field, so bindings see the model once MEF sets this
                // property.
                DataContext = value; // Notify bindings that our data context has changed
            }
        }

        /// <summary>
        /// MEF creates the page through this constructor. The [Import] members are filled only
        /// after it returns, so _navigationManager is still null inside it.
        /// </summary>
        [ImportingConstructor]
        public StorageListView(ILocalizationService localizationService, StorageListViewModel viewModel)
        {
            InitializeComponent();
            _localizationService = localizationService;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Finishes initialization of the plugin, returning the UI to display
        /// </summary>
        /// <returns>The plugin's UI to be displayed</returns>
        public UIElement GetUIView()
        {
            // The page is its own UI, so every call returns the same instance.
            return this;
        }

        /// <summary>
        /// Gets the title of the plugins
        /// </summary>
        /// <returns>The localized title of the plugin</returns>
        public string GetTitle()
        {
            // Reads from the "Solve" resource set. The key differs from SystemListView's, so each
            // page gets its own title.
            return _localizationService.GetLocalizedResource("Solve", "07.00_Section_6");
        }

        /// <summary>
        /// Called by the PluginManager to obtain information about the parent plugin.  This is used
        /// to override navigation on the "Back" button.
        /// </summary>
        /// <returns>Information about the parent plugin</returns>
        public NavItem GetParent()
        {
            // If this method returns null, it has no effect and the default behavior (return to root plugin)
            // is used.
            return null;
        }

        /// <summary>
        /// Called by the NavigationManager to notify us who our parent is.  We store this object.
        /// </summary>
        /// <param name="plugin">
        /// An instance of a Lazy object containing an instance of the plugin itself and the plugin's metadata
        /// </param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            // Keeps the Lazy wrapper as given, without reading its Value, so the parent plugin is
            // not created here.
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Called by PluginManager to set data that was passed in on creation from the manifest.
        /// </summary>
        /// <param name="data">Data to pass to this plugin</param>
        public void SetData(Object data)
        {

        }

        /// <summary>
        /// Navigate to view
        /// </summary>
        public void NavigateToView()
        {
            // Depends on the imported navigation manager, so call this only after composition has
            // finished. No navigation data is passed.
            _navigationManager.NavigateTo(this, null);
        }

        /// <summary>
        /// Requested plugin size in shell
        /// </summary>
        public ShellState RequestedSize { get { return ShellState.Medium; } }

        /// <summary>
        /// HubKey of the plugin
        /// This is used to create a hub icon and show this plugin from the hub
        /// The key is case-sensitive. The key must be available in about.resx in all locales
        /// </summary>
        public string HubKey { get { return "02.00_MenuItem_7"; } }

        /// <summary>
        /// HelpFilePath to the chmfile, this can be blank if the file is in the same folder as plugin.dll
        /// </summary>
        public string HelpFilePath { get { return ""; } }

        /// <summary>
        /// Help file index in the help file, this allows to specify the error code from the plugin or the starting page of the plugin
        /// </summary>
        public int HelpFileIndex { get { return 50000; } }

        /// <summary>
        /// When plugin is selected from the hub, this property is checked to decide
        /// if the root plugin should be pushed on the breadcrumbs or plugin should switch.
        /// return true if you want it to switch
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
}
}
