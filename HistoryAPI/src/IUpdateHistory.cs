namespace HistoryAPI
{
    using System.Collections.ObjectModel;
    using MiteVelToolkit.APIs;

    /// <summary>
    /// The history of updates, self-heal results and saved reports of this machine.
    /// </summary>
    public interface IUpdateHistory
    {
        /// <summary>
        /// Reads the history anew. The collection is the same one on every call, and it follows the
        /// changes the history is told of.
        /// </summary>
        ObservableCollection<SoftwareData> GetUpdateHistory();

        /// <summary>
        /// Opens the entry's link; false when it has none or it can't be opened.
        /// </summary>
        bool ExecuteHistoryAction(SoftwareData softwareData);
    }
}
