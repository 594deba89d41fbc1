/*
 * Shows the software hub as a top-level shell page. MEF imports its view model and services, and
 * the shell reads its key, large size and title through IPlugin. It reports no parent and ignores
 * SetParent, so it never names a parent.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using SoftwareHubPL.ViewModel;

namespace SoftwareHubPL.View
{
    /// <summary>
    /// The software hub: the menu's Software entry, and the page "-software" opens. It shows the
    /// hub's tiles.
    /// </summary>
    [PluginExport("02.00_MenuItem_6", "02.00_Description_6a", PluginType.Hub, "SoftwareHub", 20, "SOFTWARE_HUB")]
    [Export(typeof(SoftwareHubView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SoftwareHubView : Page, IPlugin
    {
        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Being Shared, the container hands out one instance of this page.
        /// </summary>
        public SoftwareHubView()
        {
            InitializeComponent();
        }

        /// <summary>The imported view model is the page's DataContext.</summary>
        [Import]
        private SoftwareHubViewModel ViewModel
        {
            set { DataContext = value; }
        }

        #region IPlugin Members

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // The title is looked up with an empty first argument, unlike the premium tools pages,
            // which pass "PremiumTools"; the key is the same as HubKey.
            return _localizationService.GetLocalizedResource<string>(string.Empty, "02.00_MenuItem_6");
        }

        public NavItem GetParent()
        {
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            // Unlike the premium tools pages, NavigateTo is called with the page alone.
            _navigationManager.NavigateTo(this);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Large; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_6"; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            // 0 here, where the premium tools pages give 60403.
            get { return 0; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion
    }
}
