/*
 * View model for one configuration menu entry, which can hold child entries of the same type. Its
 * navigate command asks the config navigation manager to open the entry's config under its title.
 * Selection changes raise a property-change notification for bindings. ShowShield reports whether
 * the config needs administrator privileges.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Configuration;
using MiteVelToolkit.StateManager;

namespace NorlaLia.Model
{
    public class ConfigMenuMember : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so bindings to ConfigMenuItems stay
        /// valid.
        /// </summary>
        private readonly ObservableCollection<ConfigMenuMember> _configMenuItems;
        private bool _isSelected;

        public ConfigMenuMember()
        {
            _configMenuItems = new ObservableCollection<ConfigMenuMember>();
            // The command is created with the navigation lock type.
            NavigateCommand = new DelegateCommand(NavigateToConfig, LockType.Navigation);
        }

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public Lazy<IConfig> Config { get; set; }


        public IConfigMetadata Metadata { get; set; }

        public ICommand NavigateCommand { get; set; }

        public IConfigNavigationManager ConfigNavigationManager { get; set; }

        public ObservableCollection<ConfigMenuMember> ConfigMenuItems
        {
            get
            {
                return _configMenuItems;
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
                // Raises the notification on every set, even when the value is unchanged.
                OnPropertyChanged("IsSelected");
            }
        }

        public bool ShowShield
        {
            get
            {
                // Needs Config to be set; reading this creates the lazy config instance.
                return Config.Value.RequiresAdminPrivileges;
            }

        }

        public Window ParentWindow { get; set; }

         private void NavigateToConfig()
        {
            // Navigation does nothing until both the config and its navigation manager have been
            // assigned.
            if (Config != null && ConfigNavigationManager != null)
            {
                ConfigNavigationManager.NavigateToConfig(Title, Config);
            }
        }
    }
}
