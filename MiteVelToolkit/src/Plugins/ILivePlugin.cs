using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// A live tile: a small view the shell shows beside its menu, that opens a screen.
    /// </summary>
    public interface ILivePlugin
    {
        UIElement LiveTile { get; }
        ILivePluginViewModel ViewModel { get; }

        /// <summary>The screen the tile opens.</summary>
        Lazy<IPlugin, IPluginMetadata> Plugin { get; }

        /// <summary>Brings the tile's content up to date.</summary>
        void Refresh();
    }

    public interface ILivePluginViewModel
    {
        bool IsSelected { get; set; }
    }

    public interface ILivePluginMetadata
    {
        string PluginName { get; }
        int UIPriority { get; }
    }

    /// <summary>Exports a live tile, placed by its priority.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class LivePluginExportAttribute : ExportAttribute
    {
        public LivePluginExportAttribute(string pluginName, int uiPriority)
            : base(typeof(ILivePlugin))
        {
            PluginName = pluginName;
            UIPriority = uiPriority;
        }

        public string PluginName { get; private set; }
        public int UIPriority { get; private set; }
    }
}
