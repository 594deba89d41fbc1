namespace HistoryAPI {
    using System;

    /// <summary>
    /// The history changed eventargs.
    /// </summary>
    public class HistoryChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the kind of entries that changed.
        /// </summary>
        public MiteVelToolkit.APIs.HistoryCategory Type { get; set; }
    }

    public interface IExportReport
    {
        /// <summary>
        /// The four values come back through ref parameters, so callers must pass initialized
        /// variables, and the implementation may overwrite them.
        /// </summary>
        void GetModelInformation(ref string modelName, ref string serialNumber, ref string stag,
                                 ref string _versionVC);

        /// <summary>
        /// Returns the disk vendor's report link for the given report number.
        /// </summary>
        string GetSeagateUrl(int reportNumber);

        void UpdateReportCheck(string reportFileName, string link, string arg, string disk);

        void BeginDiskDefragmenter(string volumeLetter);

        void BeginDiskCleaner();
    }
}
