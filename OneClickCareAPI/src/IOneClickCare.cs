using System;
using System.Collections.ObjectModel;
using MiteVelToolkit.PubSub;

namespace OneClickCareAPI
{
    /// <summary>
    /// One-click care: checks the machine's performance, security and system settings, fixes what it
    /// found, and keeps a report of each check.
    /// </summary>
    public interface IOneClickCare
    {
        /// <summary>A check of the Fix All run needs the user: its link is offered, then the run goes on (CheckNext).</summary>
        event EventHandler<CheckRetryEventArgs> FixAllCheckRetry;

        /// <summary>Fills the three lists with the last check's items and returns its report.</summary>
        OCCReport GetOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemSettingsChecks,
            ObservableCollection<OCCItem> securityChecks);

        void BeginOneClickCare(FixType fixType, CheckType checkType);
        void BeginFixAll(FixType fixType);
        void BeginFixCheck(string helpTopic, string taskId, string link, string linkParam);
        void CheckNext(string helpTopic, string taskId);
        void CheckLaunchApplication(string link, string linkParam);
        void MarkItemAsClicked(string sortIndex);
        void BeginSystemTuneup(Tuneup options, string eventPublisher);

        void UndoCleaning(int undoNumber);
        void ExportReportToHTML(int reportNumber, string htmlFilePath);
        void DeleteOCCReport(int reportNumber);
        void ViewOCCReport(int reportNumber, string htmlFilePath);

        /// <summary>The battery care site's address in the contacts file.</summary>
        string GetBattUrlFromContact();
    }

    /// <summary>The screen of one-click care, which the engine tells when an operation has ended.</summary>
    public interface IOneClickCarePresentation
    {
        void UpdateCompletedOperation(int result, OCCOperation operation, FixType fix = FixType.All);
        void RefreshOCCStates(FixType fix = FixType.All);
        void RefreshBattHealth();
    }

    /// <summary>The tiles of one-click care, as flags.</summary>
    [Flags]
    public enum FixType
    {
        None = 0,
        Performance = 1,
        Security = 2,
        SystemSettings = 4,
        All = Performance | Security | SystemSettings
    }

    /// <summary>Who started a check.</summary>
    public enum CheckType
    {
        User
    }

    /// <summary>What an ended operation was.</summary>
    public enum OCCOperation
    {
        Check,
        Fix
    }

    public enum CheckResult
    {
        Ok,
        Recommended,
        Skipped
    }

    /// <summary>One check of a tile: its task, text, help topic, result and the link that fixes it.</summary>
    public class OCCItem
    {
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public string HelpTopic { get; set; }
        public CheckResult Result { get; set; }
        public int SortIndex { get; set; }
        public string Link { get; set; }
        public string LinkParam { get; set; }
    }

    /// <summary>A check's report.</summary>
    public class OCCReport
    {
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>The link parameters of the items that open a premium tool.</summary>
    public static class CommandLaunchAppParam
    {
        public const string Batt_Mem = "Batt_Mem";
        public const string Batt_Net = "Batt_Net";
        public const string Batt_Prog = "Batt_Prog";
    }

    /// <summary>A check of a Fix All run that waits for the user: its task, link, help topic, and whether it is the last.</summary>
    public class CheckRetryEventArgs : EventArgs
    {
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public string HelpTopic { get; set; }
        public string LinkDescription { get; set; }
        public string LinkCommand { get; set; }
        public string LinkArg { get; set; }
        public bool LastCheck { get; set; }
    }

    /// <summary>The tools a tune-up runs when it is not told which.</summary>
    public interface ITuneupConfigSettingManager
    {
        TuneupConfigSettings GetConfigSetting();
    }

    public class TuneupConfigSettings
    {
        public bool HardDiskCleaner { get; set; }
        public bool RegistryCleaner { get; set; }
        public bool RegistryDefragmenter { get; set; }
        /// <summary>Null when the setting was never made.</summary>
        public bool? HardDiskDefragmenter { get; set; }
    }
}
