namespace MiteVelToolkit.PubSub
{
    /// <summary>Exports a saved report (its number) as an HTML file.</summary>
    public class ExportReportXME : BaseXME
    {
        public int reportNumber { get; set; }
        public string htmlFilePath { get; set; }
    }

    /// <summary>Deletes a saved report of one-click care.</summary>
    public class DeleteReportXME : BaseXME
    {
        public int reportNumber { get; set; }
    }

    /// <summary>Shows a saved report of one-click care: it is written to the HTML file, which then opens.</summary>
    public class ViewReportXME : BaseXME
    {
        public int reportNumber { get; set; }
        public string htmlFilePathForVC { get; set; }
    }

    /// <summary>Undoes a cleaning of one-click care: restores the undo snapshot of that number.</summary>
    public class UndoCleaningXME : BaseXME
    {
        public int UndoNumber { get; set; }
    }

    /// <summary>Asks the advanced tools for one of their pages (EventTarget, e.g. "BatteryCheck").</summary>
    public class AdvancedToolsXME : BaseXME
    {
    }
}
