/*
 * The advanced tools' top page in the shell, exported as a shared MEF part. Its navigation
 * manager, localization service and view model arrive by import, and the view model becomes its
 * DataContext. It answers the shell's IPlugin queries as a hub with no parent.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AdvancedToolsPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace AdvancedToolsPL.View.Hub
{
    /// <summary>
    /// The advanced tools' hub: the menu's advanced tools entry. It shows the hub's tiles.
    /// </summary>
    [PluginExport("02.00_MenuItem_8", "02.00_Description_8a", PluginType.Hub, "AdvancedTools", 40, "ADVANCED_TOOLS")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class AdvancedToolsHubView : Page, IPlugin
    {
        /// <summary>
        /// MEF fills these field imports after the constructor runs, so they are still null inside
        /// it; only methods called later use them.
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        public AdvancedToolsHubView()
        {
            InitializeComponent();
        }

        /// <summary>The imported view model is the page's DataContext.</summary>
        [Import]
        private AdvancedToolsHubViewModel ViewModel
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
            // Passes an empty string as the first argument, where the pages pass "AdvancedTools".
            return _localizationService.GetLocalizedResource<string>(string.Empty, "02.00_MenuItem_8");
        }

        public NavItem GetParent()
        {
            return null;
        }

        /// <summary>
        /// A hub has no parent, so the given plugin is dropped and GetParent keeps returning null.
        /// </summary>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Hub; }
        }

        /// <summary>
        /// This is the same key as its own title resource, and AdvancedToolsPage returns it too.
        /// </summary>
        public string HubKey
        {
            get { return "02.00_MenuItem_8"; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 0; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion
    }
}
