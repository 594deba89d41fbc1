namespace AdvancedToolsAPI
{
    /// <summary>
    /// interface for rebooting into BIOS
    /// </summary>
    public interface IRebootToBios
    {
        /// <summary>
        /// After call this function, this application will try to reboot to BIOS setup
        /// </summary>
        void RebootToBios();

        /// <summary>
        /// whether this function is availble or not.
        /// </summary>
        /// <returns>TRUE for need to show else FALSE</returns>
        bool IsRebootToBiosVisable();
    }
}
