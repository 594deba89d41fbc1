using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// A tile of a hub page. The hub shows the tile's visual, or no tile when the visual is
    /// null; a click on the tile calls NavigateToContent.
    /// </summary>
    public interface IHubItem
    {
        /// <summary>The screen the tile opens, or null when the tile acts by itself.</summary>
        Lazy<IPlugin, IPluginMetadata> Plugin { get; }

        UIElement GetHubItemVisual();
        void NavigateToContent();
        void Initialize();

        /// <summary>The tile asks for other texts (resource keys) than its export names.</summary>
        event EventHandler<HubItemTextEventArgs> TextChange;
    }

    /// <summary>What HubItemExport says of a tile.</summary>
    public interface IHubItemMetadata
    {
        string HubId { get; }
        string TitleKey { get; }
        string TextKey { get; }
        string PluginName { get; }

        [DefaultValue(0)]
        int UIPriority { get; }
    }

    /// <summary>Exports a tile of the hub HubId; the tiles stand in UIPriority order, smallest first.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HubItemExportAttribute : ExportAttribute
    {
        public HubItemExportAttribute(string hubId, string titleKey, string textKey, string pluginName, int uiPriority)
            : base(typeof(IHubItem))
        {
            HubId = hubId;
            TitleKey = titleKey;
            TextKey = textKey;
            PluginName = pluginName;
            UIPriority = uiPriority;
        }

        public string HubId { get; private set; }
        public string TitleKey { get; private set; }
        public string TextKey { get; private set; }
        public string PluginName { get; private set; }
        public int UIPriority { get; private set; }
    }

    public class HubItemTextEventArgs : EventArgs
    {
        public HubItemTextEventArgs(string titleKey, string textKey)
        {
            TitleKey = titleKey;
            TextKey = textKey;
        }

        public string TitleKey { get; private set; }
        public string TextKey { get; private set; }
    }
}
