/*
 * Shows the premium tools' page in the shell and sends the user on to a tool from it. The shell
 * reads the page's key, size, title and help values through IPlugin, and NavigateToView hands the
 * page to the navigation manager. Each tool button looks up the tool's page by its export name and
 * makes this page its parent before showing it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace PremiumToolsPL.View
{
    /// <summary>The premium tools' page: it opens the memory optimizer and the program optimizer, this page as their parent.</summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [PluginExport("PremiumToolsView", "02.00_MenuItem_8", "02.00_MenuItem_8", PluginType.EmbeddedPlugin, "PremiumTools", 0, "PremiumTools", "", "")]
    public partial class PremiumToolsView : Page, IPlugin
    {
        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Null until SetParent is called; GetParent turns it into a breadcrumb entry.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        public PremiumToolsView()
        {
            InitializeComponent();
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_8"; }
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Free; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 60403; }
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _localizationService.GetLocalizedResource("PremiumTools", "02.00_MenuItem_8");
        }

        /// <summary>
        /// When a parent is set, reading its title goes through the Lazy's Value, which creates the
        /// parent plug-in if it was not created yet.
        /// </summary>
        public NavItem GetParent()
        {
            return _parentPlugin == null ? null
                : new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin };
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        private void MemoryOptimizerButton_Click(object sender, RoutedEventArgs e)
        {
            Open("MemoryOptimizerView");
        }

        private void ProgramOptimizerButton_Click(object sender, RoutedEventArgs e)
        {
            Open("ProgramOptimizerView");
        }

        /// <summary>
        /// The page looks itself up by its export name too, so the tool's parent is this page's
        /// export as the application service hands it out. SetParent comes before NavigateToView so
        /// the parent is in place when the tool is shown. An unknown name gives null, and the click
        /// then does nothing.
        /// </summary>
        private void Open(string viewName)
        {
            Lazy<IPlugin, IPluginMetadata> tool = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>(viewName);
            Lazy<IPlugin, IPluginMetadata> self = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>("PremiumToolsView");
            if (tool != null)
            {
                tool.Value.SetParent(self);
                tool.Value.NavigateToView();
            }
        }
    }
}
