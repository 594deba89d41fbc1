namespace MiteVelToolkit.Plugins
{
    /// <summary>Hub ids that PluginExport takes.</summary>
    public static class PluginProperties
    {
        public const string SOFTWARE_HUB = "SOFTWARE_HUB";
    }
}
