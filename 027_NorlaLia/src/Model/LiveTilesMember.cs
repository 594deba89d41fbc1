/*
 * View model for one live tile on the hub. It wraps a live plugin's visual element and entity, and
 * navigates to the tile's plugin when clicked. The selection state is stored on the live plugin's
 * own view model rather than here. The localization service is fetched from the application
 * service at construction time and supplies the navigation view title.
 */
using System;
using System.Windows;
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
    public class LiveTilesMember: BaseViewModel
    {
        private readonly ILocalizationService _localizationService;
        private bool _isSelected;

        public LiveTilesMember()
        {
            NavigateCommand = new DelegateCommand(NavigateToPlugin, LockType.Navigation);
            // Resolved once per tile, so the application service has to be ready before any tile
            // is constructed.
            _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
        }

        public UIElement LiveTile { get; set; }

        public LiveTilesLocalizationEntity LiveTileDescription { get; set; }

        public Lazy<IPlugin, IPluginMetadata> Plugin { get; set; }

        public ICommand NavigateCommand { get; set; }

        public INavigationManager NavigationManager { get; set; }

        public ILivePlugin LiveTileEntity { get; set; }

        /// <summary>
        /// Reads and writes the plugin view model's flag directly and raises no property-change
        /// notification from this class. LiveTileEntity must be set first.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return LiveTileEntity.ViewModel.IsSelected;
            }
            set
            {
                LiveTileEntity.ViewModel.IsSelected = value;
            }
        }

        private void NavigateToPlugin()
        {
            // Clicks do nothing until both the plugin and the navigation manager are set.
            if (Plugin != null && NavigationManager != null)
            {
                var navItem = new NavItem
                {
                    Plugin = Plugin,
                    ViewTitle = (string)this._localizationService.GetLocalizedResource(string.Empty,
                        Plugin.Metadata.DisplayNameKey ?? Plugin.Metadata.CategoryKey),
                    RequestedSize = Plugin.Value.RequestedSize
                };

                // Logs the click under the same key the title used.
                MetricsController.LogItem("LiveTile", Plugin.Metadata.DisplayNameKey ?? Plugin.Metadata.CategoryKey, "Click", null, new string[0]);
                NavigationManager.NavigateTo(Plugin, navItem);
            }
        }

        public void Refresh()
        {
            // Forwards the refresh request to the live plugin.
            LiveTileEntity.Refresh();
        }
    }
}
