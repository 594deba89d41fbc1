/*
 * View model for one menu entry, which is either a hub holding child entries in MenuItems or a
 * leaf that opens a plugin. The caller sets Plugin and NavigationManager; NavigateCommand does
 * nothing until both are set. When both are set, it builds a NavItem, registers the plugin with
 * its hub category, logs the click and navigates. SelectCategoryCommand only toggles IsSelected.
 * The localization service is resolved once from AppCore when the entry is constructed.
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
namespace NorlaLia.Model
{
	public class MenuMember : BaseViewModel
	{
		/// <summary>
		/// Child entries; a non-empty list makes ToString report this entry as a hub.
		/// </summary>
		private readonly ObservableCollection<MenuMember> _menuItems;
		private bool _isSelected;
		private ILocalizationService _localizationService;
		public MenuLocalizationEntity MenuEntry
		{
			get;
			set;
		}
		public MenuLocalizationEntity DescriptionEntry
		{
			get;
			set;
		}
		public Lazy<IPlugin, IPluginMetadata> Plugin
		{
			get;
			set;
		}
		public ICommand NavigateCommand
		{
			get;
			set;
		}
		public ICommand SelectCategoryCommand
		{
			get;
			set;
		}
		public INavigationManager NavigationManager
		{
			get;
			set;
		}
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
				// The event is raised on every set, even when the value does not change.
				OnPropertyChanged("IsSelected");
			}
		}
		public MenuMember()
		{
			_menuItems = new ObservableCollection<MenuMember>();
			NavigateCommand = new DelegateCommand(NavigateToPlugin, MiteVelToolkit.StateManager.LockType.Background);
			SelectCategoryCommand = new DelegateCommand(delegate
			{
				IsSelected = !IsSelected;
			}, MiteVelToolkit.StateManager.LockType.Background);
			_localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
		}
		private void NavigateToPlugin()
		{
			if (Plugin != null && NavigationManager != null)
			{
				NavItem navItem = new NavItem();
				navItem.Plugin = Plugin;
				// The title is looked up with the plugin's name as the resource key and its
				// CategoryKey as the second argument.
				navItem.ViewTitle = (string)_localizationService.GetLocalizedResource(Plugin.Metadata.PluginName, Plugin.Metadata.CategoryKey);
				// Reading Plugin.Value creates the lazily loaded plugin if it has not been created
				// yet.
				navItem.RequestedSize = Plugin.Value.RequestedSize;
				// For the hub whose HubId is "SOFTWARE_HUB", and only when
				// LaunchPELVOVANUpdateAppIsEnbale returns true, the plugin's data is cleared
				// before navigation.
				if (Plugin.Metadata.HubId == "SOFTWARE_HUB" && PELVOVANUpdateCheckMgr.LaunchPELVOVANUpdateAppIsEnbale())
				{
					Plugin.Value.SetData(null);
				}
				// The plugin is registered under its category before NavigateTo runs.
				NavigationManager.AddHubPlugin(Plugin.Metadata.CategoryKey, Plugin);
				MetricsController.LogItem("Menu", Plugin.Metadata.PluginName, "Click", null, new string[0]);
				NavigationManager.NavigateTo(Plugin, navItem);
			}
		}
		public override string ToString()
		{
			// MenuEntry must be set; an entry with no children and DisplayKey "X" formats as
			// "Command Link 'X'".
			return string.Format("{0} '{1}'", (MenuItems.Count == 0) ? "Command Link" : "Hub", MenuEntry.DisplayKey);
		}
	}
}
