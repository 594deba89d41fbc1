using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using ContactAndSupportAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;
using OneClickCareAPI;
using ZalsaLia;
using SecurityCenter = WindowsSecurityCenter.WindowsSecurityCenter;
using TestItem = WindowsSecurityCenter.WindowsSecurityCenter.TestItemEnum;

namespace OneClickCareBL
{
    /// <summary>
    /// One-click care. A check gives each tile its items and is kept as Report&lt;N&gt;.xml in the report
    /// folder, with its page Report&lt;N&gt;.html in the HTML report folder, where the history lists them:
    /// &lt;OCCReport TimeStamp=""&gt;&lt;Performance|Security|SystemSettings&gt;&lt;Item TaskId TaskName Result SortIndex
    /// Link LinkParam Description/&gt;...&lt;/...&gt;[&lt;Iolo&gt;what the last clean did&lt;/Iolo&gt;]&lt;/OCCReport&gt;.
    /// Performance holds the tools' items (a tool's scan recommends it when it finds something; without the
    /// tools' licence the tools don't run and their items are skipped) and the battery's; security and system
    /// settings hold the PC health checks. Fixes work on the last report: the tools clean, under the same
    /// licence; a health check's program is started. An operation runs on a thread of its own, one at a time;
    /// when it ends, the lists the screen handed to GetOCCReport show the report, the tray shows the first
    /// tile with a recommendation, and the screen is told.
    /// </summary>
    [Export(typeof(IOneClickCare))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OneClickCare : IOneClickCare
    {
        private const string RESOURCE_FILE = "PELVOVANResource";
        private const string BATTERY_HEALTH = "BatteryHealth";
        private const string BATTERY_CARE_FUNCTION = "BatteryCareFunction";
        /// <summary>A health check's command that is a switch of the suite itself, given as its argument.</summary>
        private const string SUITE_COMMAND = "MITEVELCODE";

        private static readonly FixType[] Tiles = { FixType.Performance, FixType.Security, FixType.SystemSettings };

        /// <summary>The tools' items: the tune-up's four (named as its options), and the optimizers the screen opens.</summary>
        private static readonly (string TaskId, ZalsaLiaTypes Tool, string LinkParam)[] ToolItems =
        {
            (Tuneup.HardDiskCleaner.ToString(), ZalsaLiaTypes.HDDCLEANER, string.Empty),
            (Tuneup.RegistryCleaner.ToString(), ZalsaLiaTypes.REGISTRYCLEANER, string.Empty),
            (Tuneup.RegistryDefragmenter.ToString(), ZalsaLiaTypes.REGISTRYDEFRAG, string.Empty),
            (Tuneup.HardDiskDefragmenter.ToString(), ZalsaLiaTypes.HDDDEFRAG, string.Empty),
            ("MemoryOptimizer", ZalsaLiaTypes.MEMCOMPACTOR, CommandLaunchAppParam.Batt_Mem),
            ("NetworkOptimizer", ZalsaLiaTypes.NETBOOSTER, CommandLaunchAppParam.Batt_Net),
            ("ProgramOptimizer", ZalsaLiaTypes.PROGRAMACCELERATOR, CommandLaunchAppParam.Batt_Prog)
        };

        private static readonly TestItem[] SecurityTests = { TestItem.FIREWALL, TestItem.AUTOUPDATE_SETTINGS, TestItem.ANTIVIRUS,
            TestItem.ANTISPYWARE, TestItem.INTERNET_SETTINGS, TestItem.USER_ACCOUNT_CONTROL, TestItem.WINDOWS_UPDATE };

        private static readonly TestItem[] SystemSettingsTests = { TestItem.RESTORE_POINT, TestItem.BACKUP, TestItem.PELVOVAN_UPDATE,
            TestItem.DEVICE_MANAGER, TestItem.INTERNET_CONNECTION, TestItem.SELF_HEAL, TestItem.CREATE_RDVD };

        /// <summary>Every check in the order its tile lists it; an item's SortIndex is its place here.</summary>
        private readonly List<(FixType Tile, string TaskId, TestItem Test)> _checks;

        /// <summary>One operation at a time.</summary>
        private readonly object _operation = new object();
        /// <summary>The last report; the screen's CheckNext and clicks reach it while an operation waits for the user.</summary>
        private readonly object _reportLock = new object();
        private XDocument _report;
        private int _reportNumber;
        /// <summary>The screen's lists, in the order of Tiles.</summary>
        private ObservableCollection<OCCItem>[] _lists;

        [Import(AllowDefault = true)]
        private ILogger _logger;

        [Import(AllowDefault = true)]
        private ITuneupConfigSettingManager _tuneupSettings;

        [Import(AllowDefault = true)]
        private IContactAndSupportPelvovanUpdateLinks _contacts;

        public event EventHandler<CheckRetryEventArgs> FixAllCheckRetry;

        public OneClickCare()
        {
            var center = new SecurityCenter();
            _checks = ToolItems.Select(t => (FixType.Performance, t.TaskId, default(TestItem)))
                .Concat(new[] { BATTERY_HEALTH, BATTERY_CARE_FUNCTION }.Select(id => (FixType.Performance, id, default(TestItem))))
                .Concat(SecurityTests.Select(t => (FixType.Security, center.GetWSCKey((int)t), t)))
                .Concat(SystemSettingsTests.Select(t => (FixType.SystemSettings, center.GetWSCKey((int)t), t))).ToList();
        }

        public OCCReport GetOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemSettingsChecks,
            ObservableCollection<OCCItem> securityChecks)
        {
            _lists = new[] { performanceChecks, securityChecks, systemSettingsChecks };
            XDocument report = Show();
            return report == null ? null : new OCCReport { TimeStamp = (DateTime)report.Root.Attribute("TimeStamp") };
        }

        /// <summary>Checks the tiles of fixType; the tiles not checked keep their items of the last report.</summary>
        public void BeginOneClickCare(FixType fixType, CheckType checkType)
        {
            Start(OCCOperation.Check, fixType, () =>
            {
                var checkedTiles = Tiles.Where(t => (fixType & t) == t).ToDictionary(t => t, t => new XElement(t.ToString(),
                    _checks.Where(c => c.Tile == t).Select(c => CheckItem(c.TaskId)).ToList()));
                lock (_reportLock)
                {
                    XDocument last = Current();
                    _report = new XDocument(new XElement("OCCReport", new XAttribute("TimeStamp", DateTime.Now),
                        Tiles.Select(t => checkedTiles.ContainsKey(t) ? checkedTiles[t] : last?.Root.Element(t.ToString()) ?? new XElement(t.ToString()))));
                    _reportNumber = ReportNumbers().DefaultIfEmpty(0).Max() + 1;
                    Save();
                }
                return 0;
            });
        }

        /// <summary>
        /// Fixes what the last report recommends in the tiles of fixType: the tools clean in one run, the restore
        /// point is made, and each other check with a program is offered to the user (FixAllCheckRetry; the
        /// screen calls CheckNext when the user goes on). The optimizer that doesn't clean and the battery stay.
        /// </summary>
        public void BeginFixAll(FixType fixType)
        {
            Start(OCCOperation.Fix, fixType, () =>
            {
                List<XElement> recommended;
                lock (_reportLock)
                {
                    if (Current() == null)
                    {
                        return 1;
                    }
                    recommended = Tiles.Where(t => (fixType & t) == t).SelectMany(t => Items(_report, t))
                        .Where(i => Result(i) == CheckResult.Recommended).Select(i => new XElement(i)).ToList();
                }

                int result = Clean(recommended.Aggregate(ZalsaLiaTypes.NONE, (tools, i) => tools | CleaningTool(TaskId(i))));
                foreach (XElement restorePoint in recommended.Where(i => Check(TaskId(i)).Test == TestItem.RESTORE_POINT))
                {
                    new SecurityCenter().CreateRestorePoint();
                    Recheck(TaskId(restorePoint));
                }
                List<XElement> asks = recommended.Where(i => CleaningTool(TaskId(i)) == ZalsaLiaTypes.NONE && !string.IsNullOrEmpty((string)i.Attribute("Link"))
                    && Check(TaskId(i)).Test != TestItem.RESTORE_POINT).ToList();
                for (int n = 0; n < asks.Count; n++)
                {
                    EventHandler<CheckRetryEventArgs> ask = FixAllCheckRetry;
                    if (ask != null)
                    {
                        ask(this, new CheckRetryEventArgs
                        {
                            TaskId = TaskId(asks[n]), TaskName = (string)asks[n].Attribute("TaskName"), HelpTopic = TaskId(asks[n]),
                            LinkDescription = (string)asks[n].Attribute("Description"), LinkCommand = (string)asks[n].Attribute("Link"),
                            LinkArg = (string)asks[n].Attribute("LinkParam"), LastCheck = n == asks.Count - 1
                        });
                    }
                }
                return result;
            });
        }

        /// <summary>Fixes one item: a tool cleans, the restore point is made, any other check starts its program.</summary>
        public void BeginFixCheck(string helpTopic, string taskId, string link, string linkParam)
        {
            Start(OCCOperation.Fix, Check(taskId).Tile, () =>
            {
                ZalsaLiaTypes tool = CleaningTool(taskId);
                if (tool != ZalsaLiaTypes.NONE)
                {
                    return Clean(tool);
                }
                if (Check(taskId).Test == TestItem.RESTORE_POINT)
                {
                    new SecurityCenter().CreateRestorePoint();
                    Recheck(taskId);
                    return 0;
                }
                CheckLaunchApplication(link, linkParam);
                return 0;
            });
        }

        /// <summary>The user has gone past an item of Fix All: it is checked again.</summary>
        public void CheckNext(string helpTopic, string taskId)
        {
            Recheck(taskId);
        }

        /// <summary>Starts a check's program; the suite's own command hands its switch to the suite's parts.</summary>
        public void CheckLaunchApplication(string link, string linkParam)
        {
            if (string.IsNullOrEmpty(link))
            {
                return;
            }
            if (link == SUITE_COMMAND)
            {
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { linkParam } });
                return;
            }
            try
            {
                Process.Start(link, linkParam ?? string.Empty);
            }
            catch (Exception ex)
            {
                Log("can't start " + link, ex);
            }
        }

        /// <summary>The user has acted on an item (opened its tool or been offered it): it no longer counts as an issue.</summary>
        public void MarkItemAsClicked(string sortIndex)
        {
            FixType tile;
            lock (_reportLock)
            {
                XElement item = Current() == null ? null : Tiles.SelectMany(t => Items(_report, t)).FirstOrDefault(i => (string)i.Attribute("SortIndex") == sortIndex);
                if (item == null)
                {
                    return;
                }
                item.SetAttributeValue("Result", CheckResult.Ok);
                tile = Check(TaskId(item)).Tile;
                Save();
            }
            Show();
            IOneClickCarePresentation presentation = AppCore.ApplicationService.GetInstanceOf<IOneClickCarePresentation>();
            if (presentation != null)
            {
                presentation.RefreshOCCStates(tile);
            }
        }

        /// <summary>Cleans with the tune-up's tools: those of options, or else those its settings choose.</summary>
        public void BeginSystemTuneup(Tuneup options, string eventPublisher)
        {
            if (options == Tuneup.None && _tuneupSettings != null)
            {
                TuneupConfigSettings settings = _tuneupSettings.GetConfigSetting();
                options = (settings.HardDiskCleaner ? Tuneup.HardDiskCleaner : Tuneup.None) | (settings.RegistryCleaner ? Tuneup.RegistryCleaner : Tuneup.None)
                    | (settings.RegistryDefragmenter ? Tuneup.RegistryDefragmenter : Tuneup.None)
                    | (settings.HardDiskDefragmenter == true ? Tuneup.HardDiskDefragmenter : Tuneup.None);
            }
            Tuneup tools = options;
            Start(OCCOperation.Fix, FixType.Performance, () => Clean(ToolItems.Where(t => Enum.TryParse(t.TaskId, out Tuneup option) && (tools & option) != Tuneup.None)
                .Aggregate(ZalsaLiaTypes.NONE, (mask, t) => mask | t.Tool)));
        }

        /// <summary>Restores the tools' undo snapshot of that number (the history's rescue list).</summary>
        public void UndoCleaning(int undoNumber)
        {
            try
            {
                new ZalsaLia.ZalsaLia().RescueItem(undoNumber);
            }
            catch (Exception ex)
            {
                Log("undo " + undoNumber, ex);
            }
        }

        public void ExportReportToHTML(int reportNumber, string htmlFilePath)
        {
            XDocument report = Load(reportNumber);
            try
            {
                if (report != null)
                {
                    File.WriteAllText(htmlFilePath, Html(report));
                }
            }
            catch (Exception ex)
            {
                Log("can't write " + htmlFilePath, ex);
            }
        }

        public void ViewOCCReport(int reportNumber, string htmlFilePath)
        {
            ExportReportToHTML(reportNumber, htmlFilePath);
        }

        /// <summary>Deletes a report and its page; the one before it becomes the last.</summary>
        public void DeleteOCCReport(int reportNumber)
        {
            lock (_reportLock)
            {
                foreach (string file in new[] { ReportFile(reportNumber), HtmlFile(reportNumber) }.Where(File.Exists))
                {
                    File.Delete(file);
                }
                if (reportNumber == _reportNumber)
                {
                    _report = null;
                }
            }
        }

        public string GetBattUrlFromContact()
        {
            return _contacts != null ? _contacts.BatteryCareURL : string.Empty;
        }

        #region the checks
        private (FixType Tile, string TaskId, TestItem Test) Check(string taskId)
        {
            return _checks.FirstOrDefault(c => c.TaskId == taskId);
        }

        /// <summary>An item's check; null when the item is not on this machine.</summary>
        private XElement CheckItem(string taskId)
        {
            var check = Check(taskId);
            var tool = ToolItems.FirstOrDefault(t => t.TaskId == taskId);
            XElement item = tool.TaskId != null ? Item(taskId, Text(taskId), Scan(tool.Tool), string.Empty, string.Empty, tool.LinkParam)
                : check.Test != default(TestItem) ? CheckHealth(check.Test, taskId) : CheckBattery(taskId);
            item?.SetAttributeValue("SortIndex", _checks.IndexOf(check) + 1);
            return item;
        }

        /// <summary>
        /// A tool's scan: it recommends the tool when its analysis finds something. Without the licence the tool
        /// doesn't run and gives no analysis. (The scan lets the tools go when its end is listened to.)
        /// </summary>
        private CheckResult Scan(ZalsaLiaTypes tool)
        {
            var reports = new List<string>();
            bool finished = false;
            try
            {
                var tools = new ZalsaLia.ZalsaLia();
                tools.IoloStatusEvent += reports.Add;
                tools.IoloScanFinishEvent += result => finished = true;
                bool scanned = tools.RunScan(tool);
                finished = finished && scanned;
            }
            catch (Exception ex)
            {
                Log("scan", ex);
            }
            reports.RemoveAll(string.IsNullOrWhiteSpace);
            return !finished || reports.Count == 0 ? CheckResult.Skipped : reports.Any(Finds) ? CheckResult.Recommended : CheckResult.Ok;
        }

        /// <summary>Whether a tool's analysis found work: findings counted above zero, fragmentation, or a connection not optimized.</summary>
        private static bool Finds(string report)
        {
            try
            {
                return XDocument.Parse(report).Descendants("summary").Attributes().Any(a =>
                {
                    string name = a.Name.LocalName;
                    if (name == "InternetPerformanceHasBeenOptimized")
                    {
                        return string.Equals(a.Value, bool.FalseString, StringComparison.OrdinalIgnoreCase);
                    }
                    return (name.EndsWith("_found") || name.EndsWith("_count") || name == "fragmentation_pct")
                        && double.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value > 0;
                });
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// A PC health check. Good is fine; not monitored (101), snoozed (3) and a backup never set up (102) were
        /// not checked; the rest is poor. A check this machine doesn't offer has no name and no item.
        /// </summary>
        private static XElement CheckHealth(TestItem test, string taskId)
        {
            string name = string.Empty, description = string.Empty, command = string.Empty, argument = string.Empty;
            int status = new SecurityCenter().GetWSCFor(test, ref name, ref description, ref command, ref argument);
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            CheckResult result = status == 0 ? CheckResult.Ok : status == 3 || status == 101 || status == 102 ? CheckResult.Skipped : CheckResult.Recommended;
            return Item(taskId, name, result, description, command, argument);
        }

        /// <summary>The battery's health and its care function, where there is a battery (and the function).</summary>
        private XElement CheckBattery(string taskId)
        {
            try
            {
                IHighPrivilegeCommonFunc battery = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (battery == null || !battery.IsBatteryExist())
                {
                    return null;
                }
                if (taskId == BATTERY_HEALTH)
                {
                    bool ok = battery.GetBatteryHealth().TryGetValue(BatteryType.Internal, out BatterHealthStatusEnum health) && health == BatterHealthStatusEnum.BATTERYSTATUSOK;
                    return Item(taskId, Text(taskId), ok ? CheckResult.Ok : CheckResult.Recommended);
                }
                return battery.IsSupportBCF() ? Item(taskId, Text(taskId), battery.IsEnableBCF() ? CheckResult.Ok : CheckResult.Recommended) : null;
            }
            catch (Exception ex)
            {
                Log("battery", ex);
                return null;
            }
        }

        /// <summary>Checks one item of the last report again.</summary>
        private void Recheck(string taskId)
        {
            XElement fresh = CheckItem(taskId);
            lock (_reportLock)
            {
                XElement old = Current() == null ? null : Tiles.SelectMany(t => Items(_report, t)).FirstOrDefault(i => TaskId(i) == taskId);
                if (old != null)
                {
                    if (fresh == null)
                    {
                        old.Remove();
                    }
                    else
                    {
                        old.ReplaceWith(fresh);
                    }
                    Save();
                }
            }
        }

        /// <summary>The tool that cleans an item; the program optimizer is not one the clean runs.</summary>
        private static ZalsaLiaTypes CleaningTool(string taskId)
        {
            return ToolItems.FirstOrDefault(t => t.TaskId == taskId).Tool & ~ZalsaLiaTypes.PROGRAMACCELERATOR;
        }

        /// <summary>Cleans with the tools of mask: their items are then fine and the report keeps what the clean did. 1 when it is refused.</summary>
        private int Clean(ZalsaLiaTypes mask)
        {
            if (mask == ZalsaLiaTypes.NONE)
            {
                return 0;
            }
            string cleaned = null;
            try
            {
                var tools = new ZalsaLia.ZalsaLia();
                tools.IoloCleanFinishEvent += result => cleaned = result;
                tools.RunClean(mask);
            }
            catch (Exception ex)
            {
                Log("clean", ex);
            }
            if (cleaned == null || !cleaned.StartsWith("<Iolo>"))
            {
                return 1;
            }
            lock (_reportLock)
            {
                if (Current() != null)
                {
                    foreach (XElement item in Tiles.SelectMany(t => Items(_report, t)).Where(i => (CleaningTool(TaskId(i)) & mask) != ZalsaLiaTypes.NONE))
                    {
                        item.SetAttributeValue("Result", CheckResult.Ok);
                    }
                    _report.Root.Element("Iolo")?.Remove();
                    _report.Root.Add(XElement.Parse(cleaned));
                    Save();
                }
            }
            return 0;
        }

        private static XElement Item(string taskId, string taskName, CheckResult result, string description = "", string link = "", string linkParam = "")
        {
            return new XElement("Item", new XAttribute("TaskId", taskId), new XAttribute("TaskName", taskName), new XAttribute("Result", result),
                new XAttribute("Link", link ?? string.Empty), new XAttribute("LinkParam", linkParam ?? string.Empty), new XAttribute("Description", description ?? string.Empty));
        }

        /// <summary>An item's name in the language folder's texts of the health checks, or its task.</summary>
        private static string Text(string taskId)
        {
            string text = VCCommonFunc.Instance.ReadResourceValue(RESOURCE_FILE, taskId);
            return string.IsNullOrEmpty(text) ? taskId : text;
        }
        #endregion

        #region the reports
        private static string ReportFile(int number)
        {
            return Path.Combine(VCPathManager.ReportFolderPath, "Report" + number + ".xml");
        }

        private static string HtmlFile(int number)
        {
            return Path.Combine(VCPathManager.HtmlReportFolderPath, "Report" + number + ".html");
        }

        /// <summary>The reports' numbers, as the history reads them (Report12.xml and Report12(1).xml are 12).</summary>
        private static IEnumerable<int> ReportNumbers()
        {
            if (!Directory.Exists(VCPathManager.ReportFolderPath))
            {
                return Enumerable.Empty<int>();
            }
            return Directory.GetFiles(VCPathManager.ReportFolderPath, "Report*.xml")
                .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f).Substring("Report".Length).Split('(')[0], out int number) ? number : 0);
        }

        private XDocument Load(int number)
        {
            try
            {
                return number > 0 && File.Exists(ReportFile(number)) ? XDocument.Load(ReportFile(number)) : null;
            }
            catch (XmlException ex)
            {
                Log("report " + number, ex);
                return null;
            }
        }

        /// <summary>The last report, read from its file the first time (under _reportLock).</summary>
        private XDocument Current()
        {
            if (_report == null)
            {
                _reportNumber = ReportNumbers().DefaultIfEmpty(0).Max();
                _report = Load(_reportNumber);
            }
            return _report;
        }

        private void Save()
        {
            Directory.CreateDirectory(VCPathManager.ReportFolderPath);
            Directory.CreateDirectory(VCPathManager.HtmlReportFolderPath);
            _report.Save(ReportFile(_reportNumber));
            File.WriteAllText(HtmlFile(_reportNumber), Html(_report));
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-historychanged", ((int)HistoryCategory.OCCReport).ToString() } });
        }

        private static IEnumerable<XElement> Items(XDocument report, FixType tile)
        {
            XElement items = report.Root.Element(tile.ToString());
            return items == null ? Enumerable.Empty<XElement>() : items.Elements("Item");
        }

        private static string TaskId(XElement item)
        {
            return (string)item.Attribute("TaskId");
        }

        private static CheckResult Result(XElement item)
        {
            Enum.TryParse((string)item.Attribute("Result"), out CheckResult result);
            return result;
        }

        /// <summary>The report as a page: its time, each tile's items with their result and description, and what the last clean did.</summary>
        private static string Html(XDocument report)
        {
            string title = ((DateTime)report.Root.Attribute("TimeStamp")).ToString("g");
            XElement cleaned = report.Root.Element("Iolo");
            var page = new XElement("html",
                new XElement("head", new XElement("meta", new XAttribute("charset", "utf-8")), new XElement("title", title)),
                new XElement("body", new XElement("h1", title),
                    Tiles.Select(t => new XElement("div", new XElement("h2", t.ToString()), new XElement("table", string.Empty,
                        Items(report, t).Select(i => new XElement("tr", new XElement("td", (string)i.Attribute("TaskName")),
                            new XElement("td", Result(i).ToString()), new XElement("td", (string)i.Attribute("Description"))))))),
                    cleaned == null ? null : new XElement("table", string.Empty,
                        cleaned.Elements().Select(e => new XElement("tr", new XElement("td", e.Name.LocalName), new XElement("td", e.Value))))));
            return "<!DOCTYPE html>" + Environment.NewLine + page;
        }
        #endregion

        #region running and showing
        private void Start(OCCOperation operation, FixType fix, Func<int> work)
        {
            var thread = new Thread(() =>
            {
                int result;
                lock (_operation)
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception ex)
                    {
                        Log(operation.ToString(), ex);
                        result = 1;
                    }
                    ShowTrayState(Show());
                }
                IOneClickCarePresentation presentation = AppCore.ApplicationService.GetInstanceOf<IOneClickCarePresentation>();
                if (presentation != null)
                {
                    presentation.UpdateCompletedOperation(result, operation, fix);
                }
            }) { IsBackground = true, Name = "One-click care" };
            // The tools are COM objects of the single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Fills the screen's lists with the last report's items, on the UI thread whose views show them.</summary>
        private XDocument Show()
        {
            XDocument report;
            List<OCCItem>[] items;
            lock (_reportLock)
            {
                report = Current() == null ? null : new XDocument(_report);
                items = Tiles.Select(t => report == null ? new List<OCCItem>() : Items(report, t).Select(ToOCCItem).ToList()).ToArray();
            }
            ObservableCollection<OCCItem>[] lists = _lists;
            if (lists != null)
            {
                OnUIThread(() =>
                {
                    for (int i = 0; i < lists.Length; i++)
                    {
                        lists[i].Clear();
                        items[i].ForEach(lists[i].Add);
                    }
                });
            }
            return report;
        }

        private static OCCItem ToOCCItem(XElement item)
        {
            return new OCCItem
            {
                TaskId = TaskId(item), TaskName = (string)item.Attribute("TaskName"), HelpTopic = TaskId(item), Result = Result(item),
                SortIndex = (int)item.Attribute("SortIndex"), Link = (string)item.Attribute("Link"), LinkParam = (string)item.Attribute("LinkParam")
            };
        }

        /// <summary>The tray shows the first tile with a recommendation (the battery's aside), and opens its page.</summary>
        private static void ShowTrayState(XDocument report)
        {
            INotification notification = AppCore.ApplicationService.GetInstanceOf<INotification>();
            if (notification == null || report == null)
            {
                return;
            }
            SystemStateIcon[] states = { SystemStateIcon.BadConfiguration, SystemStateIcon.BadSecurity, SystemStateIcon.BadSettings };
            int tile = Array.FindIndex(Tiles, t => Items(report, t).Any(i => Result(i) == CheckResult.Recommended
                && TaskId(i) != BATTERY_HEALTH && TaskId(i) != BATTERY_CARE_FUNCTION));
            notification.SetSystemTrayIconAsync(tile < 0 ? SystemStateIcon.NoSystemIssues : states[tile]);
        }

        private static void OnUIThread(Action action)
        {
            Dispatcher ui = AppCore.UIDispatcher;
            if (ui == null || ui.CheckAccess())
            {
                action();
            }
            else
            {
                ui.Invoke(action, new object[0]);
            }
        }

        private void Log(string what, Exception ex)
        {
            if (_logger != null)
            {
                _logger.Log("OneClickCare " + what + ": " + ex.Message, Category.Exception, Priority.High);
            }
        }
        #endregion
    }
}
