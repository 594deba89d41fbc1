using System.ComponentModel;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// What PluginExport says of a screen. A screen with no DisplayNameKey is a hub: the shell
    /// registers it under its CategoryKey.
    /// </summary>
    public interface IPluginMetadata
    {
        [DefaultValue(null)]
        string ViewName { get; }

        /// <summary>The resource key of the menu entry (or hub) the screen stands under.</summary>
        [DefaultValue(null)]
        string CategoryKey { get; }

        /// <summary>The resource key of the screen's own name; null for a hub.</summary>
        [DefaultValue(null)]
        string DisplayNameKey { get; }

        [DefaultValue(null)]
        string DescriptionKey { get; }

        [DefaultValue(PluginType.View)]
        PluginType PluginType { get; }

        /// <summary>The plug-in whose resources hold the keys.</summary>
        [DefaultValue(null)]
        string PluginName { get; }

        /// <summary>The place in the menu, smallest first.</summary>
        [DefaultValue(0)]
        int UIPriority { get; }

        [DefaultValue(null)]
        string HubId { get; }

        /// <summary>Countries the entry is shown in; empty for all.</summary>
        [DefaultValue(null)]
        string CountryFilter { get; }

        /// <summary>The resource key of a text shown after the entry's description.</summary>
        [DefaultValue(null)]
        string AppendString { get; }

        [DefaultValue(null)]
        string Category { get; }

        [DefaultValue(null)]
        string Description { get; }

        [DefaultValue(null)]
        string TitleKey { get; }
    }
}
