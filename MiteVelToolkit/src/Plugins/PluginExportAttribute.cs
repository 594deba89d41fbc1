using System;
using System.ComponentModel.Composition;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// Exports a screen as IPlugin with the metadata the shell's menu and navigation read
    /// (IPluginMetadata). The forms without a display name export hubs and top-level entries.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginExportAttribute : ExportAttribute
    {
        /// <summary>A hub or top-level entry: no display name.</summary>
        public PluginExportAttribute(string categoryKey, string descriptionKey, PluginType pluginType, string pluginName,
            int uiPriority, string hubId)
            : this(categoryKey, descriptionKey, pluginType, pluginName, uiPriority, hubId, null, null)
        {
        }

        /// <summary>A hub or top-level entry, shown in some countries, with an appended text.</summary>
        public PluginExportAttribute(string categoryKey, string descriptionKey, PluginType pluginType, string pluginName,
            int uiPriority, string hubId, string countryFilter, string appendString)
            : base(typeof(IPlugin))
        {
            CategoryKey = categoryKey;
            DescriptionKey = descriptionKey;
            PluginType = pluginType;
            PluginName = pluginName;
            UIPriority = uiPriority;
            HubId = hubId;
            CountryFilter = countryFilter;
            AppendString = appendString;
        }

        /// <summary>A named screen under a menu entry.</summary>
        public PluginExportAttribute(string viewName, string categoryKey, string displayNameKey, PluginType pluginType,
            string pluginName, int uiPriority, string hubId)
            : this(viewName, categoryKey, displayNameKey, pluginType, pluginName, uiPriority, hubId, null, null)
        {
        }

        /// <summary>A named screen under a menu entry, shown in some countries, with an appended text.</summary>
        public PluginExportAttribute(string viewName, string categoryKey, string displayNameKey, PluginType pluginType,
            string pluginName, int uiPriority, string hubId, string countryFilter, string appendString)
            : base(typeof(IPlugin))
        {
            ViewName = viewName;
            CategoryKey = categoryKey;
            DisplayNameKey = displayNameKey;
            PluginType = pluginType;
            PluginName = pluginName;
            UIPriority = uiPriority;
            HubId = hubId;
            CountryFilter = countryFilter;
            AppendString = appendString;
        }

        /// <summary>A named screen whose keys are set by name (Category, Description: the CategoryKey and DescriptionKey the shell reads).</summary>
        public PluginExportAttribute(string viewName, PluginType pluginType, string pluginName, int uiPriority, string hubId)
            : base(typeof(IPlugin))
        {
            ViewName = viewName;
            PluginType = pluginType;
            PluginName = pluginName;
            UIPriority = uiPriority;
            HubId = hubId;
        }

        public string ViewName { get; private set; }
        public string CategoryKey { get; private set; }
        public string DisplayNameKey { get; private set; }
        public string DescriptionKey { get; private set; }
        public PluginType PluginType { get; private set; }
        public string PluginName { get; private set; }
        public int UIPriority { get; private set; }
        public string HubId { get; private set; }
        public string CountryFilter { get; private set; }
        public string AppendString { get; private set; }
        public string Category { get { return CategoryKey; } set { CategoryKey = value; } }
        public string Description { get { return DescriptionKey; } set { DescriptionKey = value; } }
        public string TitleKey { get; set; }
    }
}
