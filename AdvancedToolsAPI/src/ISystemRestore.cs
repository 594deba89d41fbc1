namespace AdvancedToolsAPI
{
    /// <summary>
    /// interface for system restore tool.
    /// </summary>
    public interface ISystemRestore
    {
        /// <summary>
        /// launch system restore.
        /// </summary>
        void LaunchSystemRestore();
    }
}
