using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Navigation;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;

namespace MiteVelToolkit
{
    /// <summary>
    /// The shell's navigation between the plug-ins' screens: its content frame, the breadcrumbs,
    /// the content panel's width, and the hubs by their keys.
    /// </summary>
    public interface INavigationManager
    {
        event EventHandler OnContentPanelResized;
        event Action<NavItem> OnNavigated2;
        event Action<ObservableCollection<BreadcrumbActionItem>> OnNavigated;
        event EventHandler AltNavigateBack;

        /// <summary>Asked before each navigation; true cancels it.</summary>
        Func<object, NavigationMode, bool> QueryCancelNavigationDelegate { get; set; }

        ObservableCollection<BreadcrumbActionItem> BreadcrumbList { get; }

        /// <summary>Hooks the navigation to the shell's content frame.</summary>
        void Initialize();

        void NavigateTo(Lazy<IPlugin> plugin);
        void NavigateTo(IPlugin plugin, object data = null);
        void NavigateTo(Lazy<IPlugin, IPluginMetadata> plugin, NavItem navItem);
        void NavigateToView(UIElement view);

        void AddHubPlugin(string categoryKey, Lazy<IPlugin, IPluginMetadata> plugin);
        Dictionary<string, Lazy<IPlugin, IPluginMetadata>> GetHubPlugins();

        void SetContentPanelSize(ShellState panelSize);
        bool IsContentPanelVisible();
        void SetDefaultWindowLocation();

        IPlugin GetCurrentPlugin();
        UIElement GetCurrentView();
        void SaveCurrentPluginState();
        void RestorePluginState();

        bool CanNavigateBack();
        bool CanNavigateForward();
        void NavigateBack();
        void NavigateForward();
    }
}
