/*
 * Model objects for the shell's navigation surfaces. BreadcrumbsEntity links entries through
 * Parent into a trail. ConfigMenuMember is a bindable node of a config menu tree, and its command
 * hands its Title and Config to a navigation manager. LiveTilesMember wraps a live plugin, is
 * filled in by UIHierarchyLiveTilesManager, and forwards selection, refresh and navigation to it.
 * Commands are created in the constructors but do nothing until the properties they need are set.
 */
namespace NorlaLia.Model
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using MiteVelToolkit;
    using MiteVelToolkit.App;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.Configuration;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Metrics;
    using MiteVelToolkit.Plugins;

    #region Breadcrumbs

    public class BreadcrumbsEntity
    {
        public string HubKey { get; set; }
        public string Title { get; set; }
        public BreadcrumbsEntity Parent { get; set; }
        public Lazy<IPlugin> ParentPlugin { get; set; }
    }
    #endregion

    #region Config Menu

    public class ConfigMenuMember : BaseViewModel
    {

        #region Public members

        
        #region Custom Properties

        public string Title { get; set; }
        public String SubTitle { get; set; }
        public Lazy<IConfig> Config { get; set; }
        public IConfigMetadata Metadata { get; set; }
        public System.Windows.Input.ICommand NavigateCommand { get; set; }
        public IConfigNavigationManager ConfigNavigationManager { get; set; }
        #endregion

        #region DataBound Properties
      
        #region Collections

        public System.Collections.ObjectModel.ObservableCollection<ConfigMenuMember> ConfigMenuItems
        {
            get { return _configMenuItems; }
        }
        #endregion
        #region State Variables
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        
        /// <summary>
        /// Reading this creates the lazy Config value, so Config must be set before anything binds
        /// to ShowShield.
        /// </summary>
        public bool ShowShield
        {
            get
            {
                return Config.Value.RequiresAdminPrivileges;
            }
        }

        public Window ParentWindow { get; set; }

        #endregion

        #endregion
        #endregion

        #region Private Members

        private readonly System.Collections.ObjectModel.ObservableCollection<ConfigMenuMember> _configMenuItems;
       
        private bool _isSelected = false;

       
        #endregion

        public ConfigMenuMember()
        {
            _configMenuItems = new System.Collections.ObjectModel.ObservableCollection<ConfigMenuMember>();
           NavigateCommand = new MiteVelToolkit.BaseClasses.DelegateCommand(NavigateToConfig);
        }

        private void NavigateToConfig()
        {
            // With no Config or no ConfigNavigationManager, the command does nothing.
            if ((Config != null) && (ConfigNavigationManager != null))
            {
                ConfigNavigationManager.NavigateToConfig(Title, Config);
            }
        }
    }

    #endregion

    public class LiveTilesMember : BaseViewModel
    {
        private readonly ILocalizationService _localizationService;
        private bool _isSelected;
        public LiveTilesMember()
        {
            NavigateCommand = new DelegateCommand(NavigateToPlugin);
            // The localization service is looked up at construction, so AppCore.ApplicationService
            // must be ready before any tile is created.
            _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
        }
        #region Public members
        
        #region Custom Properties

        public UIElement LiveTile { get; set; }
        public LiveTilesLocalizationEntity LiveTileDescription { get; set; }
        public Lazy<IPlugin, IPluginMetadata> Plugin { get; set; }
        public ICommand NavigateCommand { get; set; }
        public INavigationManager NavigationManager { get; set; }
        public ILivePlugin LiveTileEntity { get; set; }
        #endregion

        #region DataBound Properties
        
        #region State Variables

        /// <summary>
        /// Selection state lives on the live plugin's view model rather than in this object, so
        /// LiveTileEntity must be set, and no change notification is raised from here.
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
        #endregion

        #endregion
        #endregion

        private void NavigateToPlugin()
        {
            if (Plugin != null && NavigationManager != null)
            {
                NavItem nav = new NavItem();
                nav.Plugin = Plugin;
              // A null DisplayNameKey falls back to CategoryKey. The fallback applies both to the
              // localized title, looked up with an empty resource scope, and to the click metric
              // logged below.
              nav.ViewTitle = (string)_localizationService.GetLocalizedResource<string>("", Plugin.Metadata.DisplayNameKey ?? Plugin.Metadata.CategoryKey);
                // Reading RequestedSize creates the plugin instance if the lazy value has not been
                // created yet.
                nav.RequestedSize = Plugin.Value.RequestedSize;
                MetricsController.LogItem("LiveTile", Plugin.Metadata.DisplayNameKey ?? Plugin.Metadata.CategoryKey, "Click");
                NavigationManager.NavigateTo(Plugin, nav);
            }
        }

        public void Refresh()
        {
            // This delegates to the live plugin, so LiveTileEntity must be set.
            LiveTileEntity.Refresh();
        }
    }

}
