using System;

namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// Where a history entry comes from. The number is what "-historychanged N" names: 0 the
    /// self-heal and update history, 1 the one-click-care reports, 2 the disk reports.
    /// </summary>
    public enum HistoryCategory
    {
        SelfHealHistory,
        OCCReport,
        SeagateReport,
        PelvovanRescueHistory,
        Software,
        Preinstalled,
        VdcTemp
    }

    public enum SoftwareDataGroup
    {
        NewSoftware,
        Critical,
        Other,
        A,
        B,
        D,
        OS,
        Apps
    }

    public enum SoftwareDataMethod
    {
        SelfheahHistory,
        NoUpdateHistory,
        Auto,
        Manual,
        VUpdateDownload,
        VUpdateInstall,
        LoadData,
        Pack,
        SelfHeal
    }

    /// <summary>
    /// One entry of the history: an installed update, a self-heal result or a saved report.
    /// Entries sort by their install time, oldest first.
    /// </summary>
    public class SoftwareData : IComparable<SoftwareData>, IComparable
    {
        public HistoryCategory Category { get; set; }
        public SoftwareDataGroup Group { get; set; }
        public string Name { get; set; }
        public SoftwareDataMethod InstalledMethod { get; set; }
        public string Size { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string Description { get; set; }
        public string LinkText { get; set; }
        public Uri LinkUrl { get; set; }
        public DateTime Installed { get; set; }

        /// <summary>What the reader of the entry keeps with it, such as the report's number and files.</summary>
        public object[] CustomData { get; set; }

        public int CompareTo(SoftwareData other)
        {
            return other == null ? 1 : DateTime.Compare(Installed, other.Installed);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as SoftwareData);
        }
    }
}
