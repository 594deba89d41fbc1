/*
 * View model for the configuration window. ConfigurationMenuManager fills the tab list by
 * reference, and the selected entry's IConfig supplies the view shown in ConfigViewItem. A swap
 * event from ConfigNavigationManager reselects a tab and replaces the view. Save, restore and
 * cancel are forwarded to that manager. For guest accounts the shown view is disabled, and help
 * uses the current config's help settings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.ShowHelp;
using MiteVelToolkit.UserAccountCheck;
using NorlaLia.Core;
using NorlaLia.Model;
using MiteVelToolkit.Configuration;
namespace NorlaLia.ViewModel
{
	[Export]
	public class ConfigViewModel : BaseViewModel
	{
		private readonly ObservableCollection<ConfigMenuMember> _configMenuItems;
		/// <summary>
		/// A public field, set from the importing constructor.
		/// </summary>
		public ConfigNavigationManager ConfigurationNavigationManager;
		private UIElement _configViewItem;
		private IConfig _currentConfig;
		[Import(typeof(ILaunchHelp))]
		private ILaunchHelp _iLanuchHelp;
		[Import]
		private IUserAccountCheck _userAccountInfo;
		public ObservableCollection<ConfigMenuMember> ConfigMenuItems
		{
			get
			{
				return _configMenuItems;
			}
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
		[ImportingConstructor]
		public ConfigViewModel(ConfigurationMenuManager menuManager, ConfigNavigationManager navigationManager)
		{
			_configMenuItems = new ObservableCollection<ConfigMenuMember>();
			// The manager gets the collection by reference and may replace it or fill it.
			menuManager.SetMenuItems(ref _configMenuItems);
			ConfigurationNavigationManager = navigationManager;
			ConfigurationNavigationManager.ConfigMenuItemSwapEvent += OnConfigMenuItemSwapEvent;
			RestoreCommand = new DelegateCommand(RestoreConfig, MiteVelToolkit.StateManager.LockType.Background);
			SettingsHelpButtonCommand = new DelegateCommand(LaunchHelp, MiteVelToolkit.StateManager.LockType.Background);
		}
		public void SetSelectedTab(int selectedIndex)
		{
			// An index at or past Count is ignored, so the selection and the view stay unchanged.
			if (ConfigMenuItems.Count <= selectedIndex)
			{
				return;
			}
			ConfigMenuItems[selectedIndex].IsSelected = true;
			_currentConfig = ConfigMenuItems[selectedIndex].Config.Value;
			// The config receives the configuration window as its parent before its view is
			// requested.
			_currentConfig.ParentWindow = ConfigurationNavigationManager.ConfigurationWindow;
			SetContentRegion(ConfigMenuItems[selectedIndex].Config.Value.GetConfigView());
		}
		public void SetSelectedMenuByTitle(string selectedMenuTitle)
		{
			if (ConfigMenuItems.Count <= 0)
			{
				return;
			}
			// First throws InvalidOperationException if no entry has this title; an empty list
			// returns before the lookup.
			ConfigMenuMember configMenuMember = ConfigMenuItems.First((ConfigMenuMember m) => m.Title == selectedMenuTitle);
			configMenuMember.IsSelected = true;
			_currentConfig = configMenuMember.Config.Value;
			_currentConfig.ParentWindow = ConfigurationNavigationManager.ConfigurationWindow;
			SetContentRegion(configMenuMember.Config.Value.GetConfigView());
		}
		public UIElement ConfigViewItem
		{
			get
			{
				return _configViewItem;
			}
			set
			{
				_configViewItem = value;
				OnPropertyChanged("ConfigViewItem");
			}
		}
		private void OnConfigMenuItemSwapEvent(ConfigNavigationManager.ConfigChangeEventArgs args)
		{
			// Unlike SetSelectedTab, this path takes the view from the event arguments and does
			// not set ParentWindow.
			SeleteItemOnMenu(args.MenuTitle);
			SetContentRegion(args.View);
		}
		public void SeleteItemOnMenu(string title)
		{
			if (ConfigMenuItems == null)
			{
				return;
			}
			// Where(...).First() throws InvalidOperationException when no title matches, so the
			// title must exist.
			ConfigMenuMember configMenuMember = ConfigMenuItems.Where((ConfigMenuMember menuItems) => menuItems.Title == title).First<ConfigMenuMember>();
			if (configMenuMember != null)
			{
				configMenuMember.IsSelected = true;
				_currentConfig = configMenuMember.Config.Value;
			}
		}
		private void SetContentRegion(UIElement configcontent)
		{
			ConfigViewItem = configcontent;
			// The view is assigned first and then disabled for guests, so a guest still sees the
			// settings but cannot interact with them.
			if (false == IsNotGuestMode)
			{
				ConfigViewItem.IsEnabled = false;
			}
		}
		public bool IsNotGuestMode
		{
			get
			{
				// This reads the imported account check, which must already be composed.
				return !_userAccountInfo.IsGuestAccount();
			}
		}
		public void LaunchHelp()
		{
			string helpFilePath = string.Empty;
			// -1 marks that no config supplied a help index.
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
				// An empty path opens help by index only; with no config at all, ShowHelp(-1) is
				// called.
				if (string.IsNullOrEmpty(helpFilePath))
				{
					_iLanuchHelp.ShowHelp(helpFileIndex);
				}
				else
				{
					_iLanuchHelp.ShowHelp(helpFilePath, helpFileIndex);
				}
			}
		}
		public void SaveConfig()
		{
			if (ConfigurationNavigationManager != null)
			{
				ConfigurationNavigationManager.SaveConfig();
			}
		}
		private void RestoreConfig()
		{
			if (ConfigurationNavigationManager != null)
			{
				ConfigurationNavigationManager.RestoreConfig();
			}
		}
		public void Cancel()
		{
			if (ConfigurationNavigationManager != null)
			{
				ConfigurationNavigationManager.Cancel();
			}
		}
	}
}
