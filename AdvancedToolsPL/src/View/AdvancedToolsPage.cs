/*
 * A base for the hub's pages. A subclass passes its navigation manager, localization service,
 * title resource key and help index, and the page answers the shell's IPlugin queries from those
 * values. The parent given through SetParent becomes the single-level parent that GetParent
 * reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// A page of the advanced tools' hub, shown in the shell's content panel.
    /// </summary>
    public abstract class AdvancedToolsPage : UserControl, IPlugin
    {
        private readonly INavigationManager _navigationManager;
        private readonly ILocalizationService _localizationService;
        private readonly string _titleKey;
        private readonly int _helpFileIndex;
        /// <summary>
        /// Null until SetParent is called, and while it is null GetParent returns null.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        protected AdvancedToolsPage(INavigationManager navigationManager, ILocalizationService localizationService, string titleKey, int helpFileIndex)
        {
            _navigationManager = navigationManager;
            _localizationService = localizationService;
            _titleKey = titleKey;
            _helpFileIndex = helpFileIndex;
        }

        /// <summary>
        /// This is the same key that AdvancedToolsHubView returns as its HubKey, so every page
        /// reports that hub.
        /// </summary>
        public string HubKey { get { return "02.00_MenuItem_8"; } }
        public ShellState RequestedSize { get { return ShellState.Small; } }
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        /// <summary>
        /// No help file path is given; only the subclass's index is, such as 10200 for
        /// DiagnosticsView.
        /// </summary>
        public string HelpFilePath { get { return null; } }
        public int HelpFileIndex { get { return _helpFileIndex; } }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Looks up the title in the "AdvancedTools" resources under the subclass's key, for
            // example "08.10_PageTitle_C" for DiagnosticsView.
            return _localizationService.GetLocalizedResource<string>("AdvancedTools", _titleKey);
        }

        public NavItem GetParent()
        {
            // The NavItem carries the parent plugin's own title and a null Parent, so the chain
            // built here ends after one level.
            return _parentPlugin == null ? null
                : new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin };
        }

        /// <summary>
        /// Pages take no navigation data; whatever is passed is ignored.
        /// </summary>
        public void SetData(object data)
        {
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Virtual so a page can do more after it is shown, as RecoveryView does. Null is passed as
        /// the navigation data.
        /// </summary>
        public virtual void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }
    }
}
