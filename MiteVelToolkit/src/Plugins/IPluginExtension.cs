using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// A tile that a plug-in adds to another plug-in's screen (a host and a category of it, such as
    /// "AdvancedTools", "Diagnostics"); clicked, it opens the plug-in's own screen.
    /// </summary>
    public interface IPluginExtension
    {
        UIElement GetPluginExtensionVisual { get; }

        /// <summary>The screen the tile opens.</summary>
        Lazy<IPlugin, IPluginMetadata> Plugin { get; }

        void NavigateToContent();
    }

    /// <summary>What PluginExtensionExport says of a tile.</summary>
    public interface IPluginExtensionMetadata
    {
        /// <summary>The screen that shows the tile, and the group of tiles there.</summary>
        string HostName { get; }
        string CategoryName { get; }

        /// <summary>The plug-in whose resources hold the keys.</summary>
        string PluginName { get; }
        string TitleKey { get; }
        string DescriptionKey { get; }

        /// <summary>The tile's place in its group, smallest first.</summary>
        [DefaultValue(0)]
        int Priority { get; }
    }

    /// <summary>Exports a tile as IPluginExtension with its IPluginExtensionMetadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginExtensionExportAttribute : ExportAttribute
    {
        public PluginExtensionExportAttribute(string hostName, string categoryName, string pluginName, string titleKey,
            string descriptionKey, int priority)
            : base(typeof(IPluginExtension))
        {
            HostName = hostName;
            CategoryName = categoryName;
            PluginName = pluginName;
            TitleKey = titleKey;
            DescriptionKey = descriptionKey;
            Priority = priority;
        }

        public string HostName { get; private set; }
        public string CategoryName { get; private set; }
        public string PluginName { get; private set; }
        public string TitleKey { get; private set; }
        public string DescriptionKey { get; private set; }
        public int Priority { get; private set; }
    }
}
