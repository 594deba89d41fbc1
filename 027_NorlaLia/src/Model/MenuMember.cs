/*
 * View model for a navigation menu entry. An entry with child items acts as a hub; an entry
 * without children acts as a command link. The navigate command registers the plugin as a hub
 * plugin under its category, logs a metrics click and navigates to the plugin with a localized
 * title. The category-select command toggles selection, and each change of selection raises a
 * property-change notification.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.StateManager;

namespace NorlaLia.Model
{
    public class MenuMember: BaseViewModel 
    {
        /// <summary>
        /// The child list is created once and exposed read-only, so bindings keep one instance.
        /// </summary>
        private readonly ObservableCollection<MenuMember> _menuItems;
        private bool _isSelected;
        /// <summary>
        /// Resolved from the application service in the constructor, which therefore needs that
        /// service available.
        /// </summary>
        private ILocalizationService _localizationService;

        public MenuMember()
        {
            _menuItems = new ObservableCollection<MenuMember>();
            NavigateCommand = new DelegateCommand(NavigateToPlugin, LockType.Navigation);
            // Each execution flips the selection, for example false to true, and notifies through
            // the IsSelected setter.
            SelectCategoryCommand = new DelegateCommand(()=>IsSelected = ! IsSelected, LockType.Navigation);
            _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
        }

        public MenuLocalizationEntity MenuEntry { get; set; }

        public MenuLocalizationEntity DescriptionEntry { get; set; }

        public Lazy<IPlugin, IPluginMetadata> Plugin { get; set; }

        public ICommand NavigateCommand { get; set; }

        public ICommand SelectCategoryCommand { get; set; }

        public INavigationManager NavigationManager { get; set; }

        public ObservableCollection<MenuMember> MenuItems
        {
            get
            {
                return _menuItems;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Notifies on every assignment, including assignments of the same value.
                OnPropertyChanged("IsSelected");
            }
        }

        private void NavigateToPlugin()
        {
            // Navigation is skipped unless both the plugin and the navigation manager are
            // assigned.
            if (Plugin != null && NavigationManager != null)
            {
                var navItem = new NavItem
                {
                    Plugin = Plugin,
                    ViewTitle = (string) this._localizationService.GetLocalizedResource(Plugin.Metadata.PluginName, Plugin.Metadata.CategoryKey),
                    RequestedSize = Plugin.Value.RequestedSize
                };

                // The plugin is registered under its category key before navigation happens.
                NavigationManager.AddHubPlugin(Plugin.Metadata.CategoryKey, Plugin);
                MetricsController.LogItem("Menu", Plugin.Metadata.PluginName, "Click", null, new string[0]);
                NavigationManager.NavigateTo(Plugin, navItem);
            }
        }

        public override string ToString()
        {
            // Produces, for example, "Command Link 'X'" for an entry with no children and "Hub
            // 'X'" for an entry with children. MenuEntry must be set.
            return string.Format("{0} '{1}'",
                this.MenuItems.Count == 0 ? "Command Link" : "Hub",
                this.MenuEntry.DisplayKey);
        }
    }
}
