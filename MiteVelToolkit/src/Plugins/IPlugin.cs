using System;
using System.Windows;
using MiteVelToolkit.BaseClasses;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// A screen of a plug-in, shown in the shell's content frame. The shell lists the exports
    /// (PluginExport) in its menu and navigates to them.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>The key of the hub this screen belongs to, for its breadcrumbs.</summary>
        string HubKey { get; }

        /// <summary>The width the content panel takes while the screen shows.</summary>
        ShellState RequestedSize { get; }

        /// <summary>False when the screen only shows inside another plug-in's screen.</summary>
        bool SwitchPluginOnCreateBreadcrumb { get; }

        string HelpFilePath { get; }
        int HelpFileIndex { get; }

        UIElement GetUIView();
        string GetTitle();

        /// <summary>The screen above this one in the breadcrumbs, or null.</summary>
        NavItem GetParent();

        /// <summary>Data handed over by the one who navigates here.</summary>
        void SetData(object data);

        /// <summary>The screen above this one, as the one who opens it hands it over.</summary>
        void SetParent(Lazy<IPlugin, IPluginMetadata> plugin);

        /// <summary>Shows this screen in the shell.</summary>
        void NavigateToView();
    }
}
