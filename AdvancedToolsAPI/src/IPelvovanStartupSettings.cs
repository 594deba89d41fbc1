namespace AdvancedToolsAPI
{
    /// <summary>
    /// Interface for the PELVOVAN startup settings tool.
    /// </summary>
    public interface IPelvovanStartupSettings
    {
        /// <summary>
        /// whether the tool is installed and the advanced diagnostics are shown.
        /// </summary>
        bool IsVSSDAvailable();

        /// <summary>
        /// launch the tool
        /// </summary>
        void LaunchVSSD();
    }
}
