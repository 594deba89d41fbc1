/*
 * Two MEF-exported WPF pages, each a shared singleton plugin for the shell. AboutPELVOVANHubView
 * is the top-level hub page: MEF gives it the hub view model as its DataContext, and it reports no
 * parent while ignoring parent, data and navigation calls. SystemInfoView is a page reached from
 * the hub. The shell hands it its parent through SetParent, GetParent later wraps that parent into
 * a NavItem for the breadcrumb, and NavigateToView asks the imported navigation manager to show
 * the page. Both pages read their titles from the localization service and return the same HubKey,
 * which ties the second page to the first hub.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.BaseClasses;
using AboutPELVOVANHubPL.ViewModel;
using MiteVelToolkit.Localization;
using System.Windows.Automation;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.App;

namespace AboutPELVOVANHub.View.Hub
{
    [PluginExport("02.00_MenuItem_5", "02.00_Description_5a", PluginType.Hub, "AboutPELVOVAN", 10, "ABOUT_PELVOVAN", "US", "02.00_Description_5b")]
    [PartCreationPolicy(CreationPolicy.Shared)] // Ensure the part is exported as a singleton part for the plugins catalog.
    public partial class AboutPELVOVANHubView : Page, IPlugin
    {
        #region Imports
        /// <summary>
        /// MEF fills this after the constructor runs, so GetTitle only works once composition has
        /// completed.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
        /// <summary>
        /// This import has only a setter: MEF assigns the view model, and the setter makes it the
        /// DataContext so the XAML bindings resolve against it.
        /// </summary>
        [Import]
        private AboutPELVOVANHubPL.ViewModel.AboutPELVOVANHubViewModel ViewModel { set { this.DataContext = value; } }

        #endregion // Imports

        #region IFramedPlugin Implementation

        /// <summary>
        /// The page itself is the visual the shell hosts.
        /// </summary>
        public System.Windows.UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Looks up the title with an empty module name, while the view model passes
            // AboutPELVOVANHub for the same key.
            return (string)_localizationService.GetLocalizedResource("", "09.H_PageTitle_C");
        }

        // Hub is always at the first level so no breadcrumb involved here
        public NavItem GetParent()
        {
            // A null result tells the caller there is no breadcrumb level above the hub.
            return null;
        }

        /// <summary>
        /// The hub never has a parent, so any plugin passed in is discarded.
        /// </summary>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        public void SetData(object data)
        {
            // we aren't interested in this...
        }

        /// <summary>
        /// Does nothing, unlike SystemInfoView, which calls the navigation manager.
        /// </summary>
        public void NavigateToView()
        {
        }
        #endregion // IFramedPlugin Implementation

        #region IPlugin Implementation
        // Turn any UIElement into a fully-qualified plugin...

        public ShellState RequestedSize
        {
            get { return ShellState.Hub; }
        }

        public string HubKey
        {
            // Same string as the first argument of the PluginExport above; SystemInfoView returns
            // it too.
            get { return "02.00_MenuItem_5"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            // SystemInfoView returns 30100 here.
            get { return 30000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        public AboutPELVOVANHubView()
        {
            InitializeComponent();
        }
    }
        #endregion // IPlugin Implementation
}

namespace AboutPELVOVANHubPL.View
{
    [PluginExport("SystemInfoView", "09.00_NavBar_A", "09.00_NavBar_A", PluginType.Hub, "", 10, "ABOUT_PELVOVAN")]
    [PartCreationPolicy(CreationPolicy.Shared)] // Ensure the part is exported as a singleton part for the plugins catalog.
    public partial class SystemInfoView: Page, IPlugin
    {
        #region Imports

        /// <summary>
        /// The parent plugin.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        
        /// <summary>
        /// Used only by NavigateToView.
        /// </summary>
        [Import]
        INavigationManager _navigationManager;

        [Import]
        ILocalizationService _localizationService;

        /// <summary>
        /// Setter-only import, as in the hub page: the assigned view model becomes the DataContext.
        /// </summary>
        [Import]
        private AboutPELVOVANHubPL.ViewModel.SystemInfoViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
            }
        }

        #endregion

        public SystemInfoView()
        {
            InitializeComponent();
        }

        #region IPlugin Implementation

        public System.Windows.UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("", "09.00_Heading_C");
        }

        public NavItem GetParent()
        {
            // Before SetParent runs, or after it is given null, no breadcrumb item is produced.
            if (_parentPlugin != null)
            {
                // Reading Value creates the parent plugin if it does not exist yet, and its title
                // is fetched again on every call; Parent is null, so the breadcrumb chain stops
                // one level up.
                return new NavItem()
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
            }

            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            // Only the Lazy is stored, so the parent is not created here.
            _parentPlugin = plugin;
        }

        public void SetData(object data)
        {
            // we aren't interested in this...
        }

        public void NavigateToView()
        {
            // The page hands itself to the navigation manager, which does the actual display.
            _navigationManager.NavigateTo(this);
        }

        #endregion // IPlugin Implementation

        #region IPlugin Implementation

        public ShellState RequestedSize
        {
            get { return ShellState.Hub; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_5"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 30100; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get
            {
                return true;
            }
        }

        #endregion // IPlugin Implementation

    }
}
