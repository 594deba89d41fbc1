using System;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;

namespace MiteVelToolkit
{
    /// <summary>
    /// A place in the navigation: the screen, its title, and the place above it.
    /// </summary>
    public class NavItem
    {
        public Lazy<IPlugin, IPluginMetadata> Plugin { get; set; }
        public IPlugin PluginValue { get; set; }
        public Lazy<IPlugin, IPluginMetadata> ParentPlugin { get; set; }
        public NavItem Parent { get; set; }
        public string ViewTitle { get; set; }
        public ShellState RequestedSize { get; set; }
    }

    /// <summary>One breadcrumb of the shell's bar.</summary>
    public class BreadcrumbActionItem
    {
        public BreadcrumbActionItem()
        {
            ShowSeparator = true;
        }

        public NavItem BreadCrumbItem { get; set; }
        public bool IsLastItem { get; set; }
        public bool ShowSeparator { get; set; }
    }

    /// <summary>
    /// A screen that hosts a native browser window, which the shell hides while another screen
    /// shows.
    /// </summary>
    public interface IWebBrowserControl
    {
        void HideWindow();
        void VisibleWindow();
    }
}
