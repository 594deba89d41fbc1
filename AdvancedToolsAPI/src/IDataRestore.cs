namespace AdvancedToolsAPI
{
    /// <summary>
    /// Interface for Windows DataRestore tool.
    /// </summary>
    public interface IDataRestore
    {
        /// <summary>
        /// query whether function has came into effect.
        /// </summary>
        bool IsDataRestoreAvail();

        /// <summary>
        /// launch the datarestore menu item
        /// </summary>
        bool LaunchDataRestore();

        /// <summary>
        /// event will be called when close dataresore
        /// </summary>
        event DataRestoreCloseEventHandler CloseEvent;
    }

    /// <summary>
    /// Parameterless, so handlers cannot tell how the data restore tool was closed or with what
    /// result.
    /// </summary>
    public delegate void DataRestoreCloseEventHandler();
}
