namespace AdvancedToolsAPI
{
    /// <summary>
    /// Restore Menu Item Interface
    /// </summary>
    public interface IRestore
    {
        /// <summary>
        /// Launch Restore
        /// </summary>
        void RestoreToRecoveryConfig();

        /// <summary>
        /// query whether Restore available
        /// </summary>
        bool IsRecoveryAvail();
    }
}
