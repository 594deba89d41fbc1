/*
 * The kinds of screen a PluginExport may declare; IPluginMetadata falls back to View, the first
 * member, when none is given.
 */
namespace MiteVelToolkit.Plugins
{
    /// <summary>What kind of screen a PluginExport is.</summary>
    public enum PluginType
    {
        View,
        NativeView,
        Hub,
        ViewPlugin,
        UI,
        Shell,
        Primary,
        NetworkDiagnostics,
        Main,
        MVHubItem,
        LearnView,
        EntryCard,
        EmbeddedPlugin,
        Child
    }
}
