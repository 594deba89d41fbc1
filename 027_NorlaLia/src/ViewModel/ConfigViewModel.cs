/*
 * Drives the settings window as a MEF-created view model that lists configuration menu entries,
 * tracks the selected entry's IConfig and exposes that entry's view through ConfigViewItem.
 * ConfigurationMenuManager fills the menu collection. A selection comes either directly through
 * SetSelectedTab or SetSelectedMenuByTitle, or from ConfigNavigationManager's swap event. Every
 * displayed view passes through SetContentRegion, which disables it for guest accounts. Help uses
 * the current selection, while save, restore and cancel defer to the navigation manager.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Configuration;
using MiteVelToolkit.ShowHelp;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.UserAccountCheck;
using NorlaLia.Core;
using NorlaLia.Model;


namespace NorlaLia.ViewModel
{
    [Export]
    public class ConfigViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Created once in the constructor and passed by reference to the menu manager, which fills
        /// it; the view binds to it through ConfigMenuItems.
        /// </summary>
        private readonly ObservableCollection<ConfigMenuMember> _configMenuItems;
        public ConfigNavigationManager ConfigurationNavigationManager;
        private UIElement _configViewItem;

        [Import(typeof(ILaunchHelp))]
        private ILaunchHelp _iLanuchHelp;

        /// <summary>
        /// MEF sets this field import only after the importing constructor has run, and
        /// IsNotGuestMode reads it, so SetContentRegion must not be called before composition
        /// finishes.
        /// </summary>
        [Import]
        private IUserAccountCheck _userAccountInfo;

        /// <summary>
        /// The IConfig of the last selected menu entry; it stays null until a selection is made,
        /// which makes LaunchHelp fall back to the navigation manager's plugin config.
        /// </summary>
        private IConfig _currentConfig = null;
        #endregion Fields

        #region Constructors

        [ImportingConstructor]
        public ConfigViewModel(ConfigurationMenuManager menuManager, ConfigNavigationManager navigationManager)
        {
            this._configMenuItems = new ObservableCollection<ConfigMenuMember>();
            menuManager.SetMenuItems(ref this._configMenuItems);
            this.ConfigurationNavigationManager = navigationManager;
            // Subscribing here keeps the menu highlight and content region in step when the
            // navigation manager switches pages itself.
            this.ConfigurationNavigationManager.ConfigMenuItemSwapEvent += OnConfigMenuItemSwapEvent;
            this.RestoreCommand = new DelegateCommand(RestoreConfig, LockType.None);
            this.SettingsHelpButtonCommand = new DelegateCommand(LaunchHelp, LockType.None);
        }

        #endregion Constructors

        #region Public Methods

        public void SetSelectedTab(int selectedIndex)
        {
            // selectedIndex must be non-negative; an index at or beyond Count is ignored, so with
            // three items an index of 3 changes nothing.
            if (this.ConfigMenuItems.Count > selectedIndex)
            {
                this.ConfigMenuItems[selectedIndex].IsSelected = true;
                _currentConfig = this.ConfigMenuItems[selectedIndex].Config.Value;
                _currentConfig.ParentWindow = this.ConfigurationNavigationManager.ConfigurationWindow;
                this.SetContentRegion(this.ConfigMenuItems[selectedIndex].Config.Value.GetConfigView());
            }
        }
        /// <summary>
        /// GIVEN a Menu Title Selects it and shows its view
        /// </summary>
        /// <param name="selectedMenuTitle"></param>
        public void SetSelectedMenuByTitle(string selectedMenuTitle)
        {
            if (this.ConfigMenuItems.Count > 0)
            {
                // First throws InvalidOperationException when no entry has this title, so callers
                // must pass an existing title; an empty menu is skipped instead.
                ConfigMenuMember selectedTab = this.ConfigMenuItems.First(m => m.Title == selectedMenuTitle);
                selectedTab.IsSelected = true;
                _currentConfig = selectedTab.Config.Value;
                _currentConfig.ParentWindow = this.ConfigurationNavigationManager.ConfigurationWindow;
                this.SetContentRegion(selectedTab.Config.Value.GetConfigView());
            }
        }

        public UIElement ConfigViewItem
        {
            get { return _configViewItem; }
            set { _configViewItem = value; OnPropertyChanged("ConfigViewItem"); }
        }

        public ObservableCollection<ConfigMenuMember> ConfigMenuItems
        {
            get { return _configMenuItems; }
        }

        public ICommand RestoreCommand
        {
            get;
            set;
        }

        public ICommand SettingsHelpButtonCommand
        {
            get;
            set;
        }

        #endregion

        #region private methods

        private void OnConfigMenuItemSwapEvent(ConfigNavigationManager.ConfigChangeEventArgs args)
        {
            // The event carries both the title to highlight and the view to show, so no view is
            // fetched from the config here.
            this.SeleteItemOnMenu(args.MenuTitle);
            SetContentRegion(args.View);
            
        }

        public void SeleteItemOnMenu(string title)
        {
            if (this.ConfigMenuItems != null)
            {
                // The title must match an entry, since First throws when nothing matches; unlike
                // the other selectors, this one sets neither ParentWindow nor the content.
                ConfigMenuMember configMenuMeber = this.ConfigMenuItems.Where(menuItems => menuItems.Title == title).First();
                if (configMenuMeber != null)
                {
                    configMenuMeber.IsSelected = true;
                    _currentConfig = configMenuMeber.Config.Value;
                }
            }
        }

        private void SetContentRegion(UIElement configcontent)
        {
            this.ConfigViewItem = configcontent;

            // Guest accounts still see the page but cannot edit it, because the whole view is
            // disabled.
            if (!IsNotGuestMode)
            {
                this.ConfigViewItem.IsEnabled = false;
            }
        }

        public bool IsNotGuestMode
        {
            get
            {
                return !this._userAccountInfo.IsGuestAccount();
            }
        }

        public void LaunchHelp()
        {
            string helpFilePath = string.Empty;
            // These defaults apply when no config is known: an empty path and index -1, which go
            // to the single-argument ShowHelp overload.
            int helpFileIndex = -1;
            if (_currentConfig != null)
            {
                helpFilePath = _currentConfig.HelpFilePath;
                helpFileIndex = _currentConfig.HelpFileIndex;
            }
            else if (ConfigurationNavigationManager.GetCurrentPluginConfig() != null)
            {
                helpFilePath = ConfigurationNavigationManager.GetCurrentPluginConfig().HelpFilePath;
                helpFileIndex = ConfigurationNavigationManager.GetCurrentPluginConfig().HelpFileIndex;
            }

            if (_iLanuchHelp != null)
            {
                // An empty path selects the index-only overload; for example, a config with no
                // HelpFilePath and HelpFileIndex 5 calls ShowHelp(5).
                if (string.IsNullOrEmpty(helpFilePath))
                    _iLanuchHelp.ShowHelp(helpFileIndex);
                else
                    _iLanuchHelp.ShowHelp(helpFilePath, helpFileIndex);
            }
        }
        /// <summary>
        /// Save, restore and cancel only forward to the navigation manager; RestoreCommand is the
        /// bound route to RestoreConfig.
        /// </summary>
        public void SaveConfig()
        {
            if (this.ConfigurationNavigationManager != null)
            {
                this.ConfigurationNavigationManager.SaveConfig();
            }
        }
        private void RestoreConfig()
        {
            if (this.ConfigurationNavigationManager != null)
            {
                this.ConfigurationNavigationManager.RestoreConfig();
            }
        }
        public void Cancel()
        {
            if (this.ConfigurationNavigationManager != null)
            {
                this.ConfigurationNavigationManager.Cancel();
            }
        }
        #endregion Private Methods
    }
}
