/*
 * Builds and maintains one in-memory, sorted collection of history entries from several sources:
 * an XML file of self-heal results, the VU update history provider, and report XML files found in
 * two report folders. New self-heal results arrive through AddDataToHistory, which appends them to
 * the XML file under a static lock and then publishes a "-historychanged" command so listeners
 * reload. GetUpdateHistory clears and rebuilds the whole collection with init set to true, while
 * OnHistoryChanged merges one category with init set to false so AddHistoryItem skips duplicates.
 * DeleteDataFromHistoryCollection removes a report entry by the index kept in its CustomData, and
 * CompareFileByDate orders report files newest first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.ServiceModel;
using System.Threading;
using HistoryAPI;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.PubSub;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using ZalsaLia;

namespace HistoryBL
{
    /// <summary>
    /// Exported to MEF both as IUpdateHistory and as itself with a Shared creation policy, so
    /// importers resolved from the same container receive one instance and therefore one History
    /// collection.
    /// </summary>
    [Export(typeof(IUpdateHistory))]
    [Export()]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UpdateHistory : IUpdateHistory
    {
        /// <summary>
        /// Filled by MEF composition; supplies the localized link texts and item-name format
        /// strings that replace or build display text for every entry source.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        private IConfigManager _iconfiguration;

        /// <summary>
        /// Static, so every instance shares it; it serialises the writer (AddUpdateHistory) and the
        /// reader (GetSelfhealHistory) of the self-heal XML file.
        /// </summary>
        private static object _fileLocker = new Object();        // object lock form saving to Xml file

        /// <summary>
        /// Starts as null; each method that touches it creates it on demand. Callers of
        /// GetUpdateHistory receive this same instance, and later reloads change it in place
        /// through Clear and Add so its change notifications reach bound views.
        /// </summary>
        private ObservableCollection<SoftwareData> History { set; get; }
        private SoftwareData _selectedSoftware;
        public SoftwareData SelectedSoftware
        {
            get { return _selectedSoftware; }
            set { _selectedSoftware = value; }
        }

        /// <summary>
        /// Created on the first VU reload that finds the update check enabled, then reused for
        /// every later reload.
        /// </summary>
        private VUHistory _vuhistory = null;        // PELVOVAN update history

        public UpdateHistory()
        {
        }

        #region "CrossModuleCommunication function"
        /// <summary>
        /// Copies each field of the incoming message into a new SoftwareData; Category is not
        /// copied, so it keeps its default value, which GetSelfhealHistory ignores because it sets
        /// SelfHealHistory itself when reading back.
        /// </summary>
        internal void AddDataToHistory(SoftwareDataXME xme)
        {
            List<SoftwareData> Items = new List<SoftwareData>();
            SoftwareData selfhealData = new SoftwareData
                {
                    Group = xme.Group,
                    Name = xme.Name,
                    InstalledMethod = xme.InstalledMethod,
                    Size = xme.Size,
                    Status = xme.Status,
                    ErrorCode = xme.ErrorCode,
                    Description = xme.Description,
                    LinkText = xme.LinkText,
                    LinkUrl = xme.LinkUrl,
                    Installed = xme.Installed
                };

            // The save path accepts only lists and rejects empty ones, so the single record is
            // wrapped in a one-item list.
            Items.Add(selfhealData);
            // The file is written before the notification is published, so a listener that
            // re-reads the file on "-historychanged" already finds the new record.
            AddUpdateHistory(Items);

            int code = 0;
            // The second command-line parameter is always "0" here.
            string[] newParams = new[] { "-historychanged", code.ToString() };

            CommandLineParametersXME command = new CommandLineParametersXME { CommandLineParameters = newParams };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(command);
        }

        /// <summary>
        /// Merges one category into the existing collection rather than rebuilding it; every read
        /// passes init as false, so entries already present are skipped by AddHistoryItem's
        /// duplicate check.
        /// </summary>
        internal void OnHistoryChanged(HistoryChangedEventArgs args)
        {
            if (History == null)
            {
                History = new ObservableCollection<SoftwareData>();
            }

            // A self-heal change re-reads both the XML file and the VU history, because both feed
            // the same category and the placeholder logic in CreatEmptyHistoryItem looks across
            // both.
            if (args.Type == HistoryCategory.SelfHealHistory)
            {
                GetSelfhealHistory(false);
                GetVUHistory(false);
            }
            else if (args.Type == HistoryCategory.OCCReport)
            {
                GetOCCReport(false);
            }
            else if (args.Type == HistoryCategory.SeagateReport)
            {
                GetSeagateReport(false);
            }

            // List.Sort without a comparer uses the ordering that SoftwareData itself defines.
            // Clearing and re-adding keeps the same collection instance, so views bound to it stay
            // attached and simply see a reset followed by adds.
            List<SoftwareData> list = History.ToList();
            list.Sort();
            History.Clear();
            foreach (SoftwareData item in list)
            {
                History.Add(item);
            }
        }

        /// <summary>
        /// Removes the first entry of the given category whose CustomData[0] parses to the same
        /// number as args.Id. Example: Id "3" removes the report entry built from Report3.xml.
        /// </summary>
        internal void DeleteDataFromHistoryCollection(HistoryChangedEventArgs args)
        {
            // An empty Id leaves index at -1, and the objIndex != -1 test below then prevents any
            // match. A non-empty Id that does not parse makes TryParse set index to 0.
            int index = -1;
            if (!string.IsNullOrEmpty(args.Id))
            {
                Int32.TryParse(args.Id, out index);
            }

            if (History != null && History.Count > 0)
            {
                foreach (SoftwareData data in History)
                {
                    int objIndex = -1;
                    if (data.Category == args.Type)
                    {
                        // Only report entries carry CustomData, as an object array whose element 0
                        // is the index string; entries with null CustomData, such as self-heal
                        // ones, are passed over.
                        if (data.CustomData != null && !string.IsNullOrEmpty(((object[])(data.CustomData))[0].ToString()))
                        {
                            Int32.TryParse(((object[])(data.CustomData))[0] as string, out objIndex);
                            if (objIndex != -1 && objIndex == index)
                            {
                                // The break right after Remove is required: changing an
                                // ObservableCollection while foreach is enumerating it makes the
                                // next MoveNext throw. It also means only the first match is
                                // removed.
                                History.Remove(data);
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region "Save data function"
        // Save the selfheal result to xml file.
        private bool SaveUpdateDataToFile(List<SoftwareData> dataCollection)
        {
            // Takes no lock itself; its caller AddUpdateHistory already holds _fileLocker. Returns
            // whatever the append or create helper returns.
            bool result = false;

            {
                // Create the selfheal folder if it is not created.
                if (!Directory.Exists(VCPathManager.SelfHealFolderPath))
                {
                    // The folder must exist before the create path can save a new file into it.
                    Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
                }

                // Create the xml file or append the item to the xml file.
                if (File.Exists(VCPathManager.AllSelfhealReportFilePath))
                {
                    // An existing file is extended in place; otherwise a new document with the
                    // MiteVel and SelfHealReport wrapper elements is written, and the append path
                    // later depends on that layout.
                    result = AppendResultToXml(dataCollection, VCPathManager.AllSelfhealReportFilePath);
                }
                else
                {
                    result = CreateXMLToSaveResult(dataCollection, VCPathManager.AllSelfhealReportFilePath);
                }
            }
            return result;
        }

        // Append the update history to the existing Xml file.
        private bool AppendResultToXml(List<SoftwareData> dataCollection, string path)
        {
            // An empty list, a null list or an empty path returns false without touching the file.
            // Any exception during load, edit or save is swallowed and also gives false; because
            // Save is the last step, a failure leaves the file as it was.
            bool result = false;
            if (dataCollection != null && dataCollection.Count > 0 && !String.IsNullOrEmpty(path))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external entities and DTDs referenced by the file are not
                    // fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(path);

                    foreach (SoftwareData data in dataCollection)
                    {
                        // Each record becomes one Patch element carrying the same eleven
                        // attributes as in CreateXMLToSaveResult; GetSelfhealHistory reads them
                        // back by these exact names.
                        XmlElement element = doc.CreateElement("Patch");

                        // Set attributions for element "Patch"
                        XmlAttribute Category = doc.CreateAttribute("Category");
                        XmlAttribute Group = doc.CreateAttribute("Group");
                        XmlAttribute Name = doc.CreateAttribute("Name");
                        XmlAttribute InstalledMethod = doc.CreateAttribute("InstalledMethod");
                        XmlAttribute Size = doc.CreateAttribute("Size");
                        XmlAttribute Status = doc.CreateAttribute("Status");
                        XmlAttribute ErrorCode = doc.CreateAttribute("ErrorCode");
                        XmlAttribute Description = doc.CreateAttribute("Description");
                        XmlAttribute LinkText = doc.CreateAttribute("LinkText");
                        XmlAttribute LinkUrl = doc.CreateAttribute("LinkUrl");
                        XmlAttribute Installed = doc.CreateAttribute("Installed");

                        // Enums are stored by name through ToString, and the reader maps the Group
                        // text back by matching "NewSoftware", "Critical" and "Other".
                        Category.Value = data.Category.ToString();
                        Group.Value = data.Group.ToString();
                        Name.Value = data.Name;
                        InstalledMethod.Value = data.InstalledMethod.ToString();
                        Size.Value = data.Size;
                        Status.Value = data.Status;
                        ErrorCode.Value = data.ErrorCode;
                        Description.Value = data.Description;
                        LinkText.Value = data.LinkText;
                        // A missing link is stored as an empty attribute, which the reader treats
                        // as no Uri.
                        if (data.LinkUrl != null)
                        {
                            LinkUrl.Value = data.LinkUrl.AbsoluteUri;
                        }
                        else
                        {
                            LinkUrl.Value = string.Empty;
                        }

                        // Writes year/month/day hour:minute with zero-padded parts, so month 3,
                        // day 7, hour 9, minute 5 give "/03/07 09:05" after the year. Seconds are
                        // dropped, so a value read back only matches at minute precision, which
                        // matters because AddHistoryItem compares Installed exactly.
                        string strInstallTime = String.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}",
                                    data.Installed.Year, data.Installed.Month, data.Installed.Day,
                                    data.Installed.Hour, data.Installed.Minute);
                        Installed.Value = strInstallTime;

                        element.Attributes.Append(Category);
                        element.Attributes.Append(Group);
                        element.Attributes.Append(Name);
                        element.Attributes.Append(InstalledMethod);
                        element.Attributes.Append(Size);
                        element.Attributes.Append(Status);
                        element.Attributes.Append(ErrorCode);
                        element.Attributes.Append(Description);
                        element.Attributes.Append(LinkText);
                        element.Attributes.Append(LinkUrl);
                        element.Attributes.Append(Installed);

                        // The new Patch goes under the first child of the first top-level node.
                        // This relies on that node being the MiteVel root written by
                        // CreateXMLToSaveResult. An XML declaration or comment placed first in the
                        // file would send the append elsewhere or throw, and the catch below then
                        // returns false.
                        doc.ChildNodes[0].ChildNodes[0].AppendChild(element);
                    }

                    // Save rewrites the whole file with the loaded content plus the new Patch
                    // elements.
                    doc.Save(path);
                    result = true;
                }
                catch
                {
                }
            }
            return result;
        }

        // Create a xml file and save the selfhealing history to it.
        private bool CreateXMLToSaveResult(List<SoftwareData> dataCollection, string path)
        {
            // Same input checks and false-on-exception behaviour as AppendResultToXml, but it
            // builds the document from nothing: a MiteVel root holding a SelfHealReport element,
            // with the records as Patch children of that element.
            bool result = false;
            if (dataCollection != null && dataCollection.Count > 0 && !String.IsNullOrEmpty(path))
            {
                try
                {
                    XmlDataDocument doc = new XmlDataDocument();
                    XmlElement root = doc.CreateElement("MiteVel");
                    XmlElement body = doc.CreateElement("SelfHealReport");
                    XmlAttribute title = doc.CreateAttribute("title");
                    XmlAttribute description = doc.CreateAttribute("description");

                    // These fixed title and description texts are written only when the file is
                    // first created; appends never change them.
                    title.Value = "Installed updates";
                    description.Value = "These updates have been installed in your computer:";
                    body.Attributes.Append(title);
                    body.Attributes.Append(description);
                    // The root is attached to the document first, which makes it the first
                    // top-level node; AppendResultToXml later finds SelfHealReport as that node's
                    // first child.
                    doc.AppendChild(root);
                    root.AppendChild(body);

                    foreach (SoftwareData data in dataCollection)
                    {
                        XmlElement element = doc.CreateElement("Patch");

                        // Set attributions for element "Patch"
                        XmlAttribute Category = doc.CreateAttribute("Category");
                        XmlAttribute Group = doc.CreateAttribute("Group");
                        XmlAttribute Name = doc.CreateAttribute("Name");
                        XmlAttribute InstalledMethod = doc.CreateAttribute("InstalledMethod");
                        XmlAttribute Size = doc.CreateAttribute("Size");
                        XmlAttribute Status = doc.CreateAttribute("Status");
                        XmlAttribute ErrorCode = doc.CreateAttribute("ErrorCode");
                        XmlAttribute Description = doc.CreateAttribute("Description");
                        XmlAttribute LinkText = doc.CreateAttribute("LinkText");
                        XmlAttribute LinkUrl = doc.CreateAttribute("LinkUrl");
                        XmlAttribute Installed = doc.CreateAttribute("Installed");

                        Category.Value = data.Category.ToString();
                        Group.Value = data.Group.ToString();
                        Name.Value = data.Name;
                        InstalledMethod.Value = data.InstalledMethod.ToString();
                        Size.Value = data.Size;
                        Status.Value = data.Status;
                        ErrorCode.Value = data.ErrorCode;
                        Description.Value = data.Description;
                        LinkText.Value = data.LinkText;
                        if (data.LinkUrl != null)
                        {
                            LinkUrl.Value = data.LinkUrl.AbsoluteUri;
                        }
                        else
                        {
                            LinkUrl.Value = string.Empty;
                        }

                        string strInstallTime = String.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}",
                            data.Installed.Year, data.Installed.Month, data.Installed.Day,
                            data.Installed.Hour, data.Installed.Minute);
                        Installed.Value = strInstallTime;

                        element.Attributes.Append(Category);
                        element.Attributes.Append(Group);
                        element.Attributes.Append(Name);
                        element.Attributes.Append(InstalledMethod);
                        element.Attributes.Append(Size);
                        element.Attributes.Append(Status);
                        element.Attributes.Append(ErrorCode);
                        element.Attributes.Append(Description);
                        element.Attributes.Append(LinkText);
                        element.Attributes.Append(LinkUrl);
                        element.Attributes.Append(Installed);

                        body.AppendChild(element);
                    }

                    // Save creates the file at the given path; a failure here is swallowed and the
                    // method returns false.
                    doc.Save(path);
                    result = true;
                }
                catch
                {
                }
            }
            return result;
        }
        #endregion

        #region "Get data function"
        /// <summary>
        /// Reads the self-heal XML file under the shared lock and turns each error-free Patch
        /// record into a SelfHealHistory entry. Stored Size and Status are discarded and stored
        /// LinkText is replaced, so only the name, group, description, link and time carry over
        /// from the file.
        /// </summary>
        private void GetSelfhealHistory(bool init)
        {
            lock (_fileLocker)
            {
                if (File.Exists(VCPathManager.AllSelfhealReportFilePath))
                {
                    XMLWrapper data = new XMLWrapper();
                    if (data.LoadXmlFile(VCPathManager.AllSelfhealReportFilePath))
                    {
                        // If the file loads but has no SelfHealReport element, nothing is added.
                        XMLWrapper node = data.GetChildWithTag("SelfHealReport");
                        if (node != null)
                        {
                            // Walks the children from last to first; since appends go to the end
                            // of the file, the newest records are offered to AddHistoryItem first.
                            for (int i = node.NumChildren - 1; i >= 0; i--)
                            {
                                // Each record has its own try, so a record with a bad date or URL
                                // is skipped without stopping the rest.
                                try
                                {
                                    string strCategory = node.GetChild(i).GetAttrValue("Category");
                                    string strGroup = node.GetChild(i).GetAttrValue("Group");
                                    string strName = node.GetChild(i).GetAttrValue("Name");
                                    string strInstalledMethod = node.GetChild(i).GetAttrValue("InstalledMethod");
                                    string strSize = node.GetChild(i).GetAttrValue("Size");
                                    string strStatus = node.GetChild(i).GetAttrValue("Status");
                                    string strErrorCode = node.GetChild(i).GetAttrValue("ErrorCode");
                                    string strDescription = node.GetChild(i).GetAttrValue("Description");
                                    string strLinkText = node.GetChild(i).GetAttrValue("LinkText");
                                    string strLinkUrl = node.GetChild(i).GetAttrValue("LinkUrl");
                                    string strInstalled = node.GetChild(i).GetAttrValue("Installed");
                                    // A record with no Installed attribute is given the current
                                    // time.
                                    DateTime installTime = DateTime.Now;
                                    if (!string.IsNullOrEmpty(strInstalled))
                                    {
                                        // Parsing with en-US matches the year/month/day
                                        // hour:minute text the writers produce, whatever the
                                        // machine's culture; text that cannot be parsed throws and
                                        // the record is skipped.
                                        installTime = DateTime.Parse(strInstalled, new CultureInfo("en-US"));
                                    }

                                    Uri url = null;
                                    if (!string.IsNullOrEmpty(strLinkUrl))
                                    {
                                        // A relative or malformed URL makes the Uri constructor
                                        // throw, so that record is skipped as well.
                                        url = new Uri(strLinkUrl);
                                    }
                                    // Group text outside the three known names leaves the enum's
                                    // default value.
                                    SoftwareDataGroup group = default(SoftwareDataGroup);
                                    switch (strGroup)
                                    {
                                        case "NewSoftware":
                                            group = SoftwareDataGroup.NewSoftware;
                                            break;
                                        case "Critical":
                                            group = SoftwareDataGroup.Critical;
                                            break;
                                        case "Other":
                                            group = SoftwareDataGroup.Other;
                                            break;
                                        default:
                                            break;
                                    }

                                    // The stored link text is ignored and replaced by the
                                    // localized resource, so the label follows the current UI
                                    // language.
                                    strLinkText = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_TextLink_4c");

                                    // Records with any error code are left out entirely.
                                    if (string.IsNullOrEmpty(strErrorCode))
                                    {
                                        // Status is set to an empty string, which
                                        // CreatEmptyHistoryItem counts as a successful update.
                                        SoftwareData data2 = new SoftwareData
                                        {
                                            Category = HistoryCategory.SelfHealHistory,
                                            Group = group,
                                            Name = strName,
                                            InstalledMethod = SoftwareDataMethod.SelfheahHistory,
                                            Size = "",
                                            Status = "",
                                            ErrorCode = "",
                                            Description = strDescription,
                                            LinkText = strLinkText,
                                            LinkUrl = url,
                                            Installed = installTime
                                        };

                                        AddHistoryItem(init, data2);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the PELVOVAN update check reports enabled. Any exception from the
        /// provider or while adding items ends the method silently, and items added before the
        /// failure stay in History.
        /// </summary>
        private void GetVUHistory(bool init)
        {
            try
            {
                if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale()== true)
                {
                    if(_vuhistory==null)
                        _vuhistory = new VUHistory();

                    List<SoftwareData> list = _vuhistory.GetUpdateHistory();

                    list.Reverse(); // To make the VU history list order from new to old

                    foreach (var item in list)
                    {
                        // As with self-heal records, the link text is always replaced by the
                        // localized label.
                        item.LinkText = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_TextLink_4c");
                        AddHistoryItem(init, item);
                    }

                    // Runs after both self-heal sources have been added, so the placeholder
                    // decision covers them all; when the update check is disabled, this step is
                    // skipped and no placeholder is added or removed.
                    CreatEmptyHistoryItem(init);
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Keeps a single "no update history" placeholder in the self-heal category only when that
        /// category has entries but none counts as successful (Status "0" or empty). Example:
        /// entries with Status "1" and "2" only get a placeholder; once an entry with Status ""
        /// appears, the next call removes it.
        /// </summary>
        private void CreatEmptyHistoryItem(bool init)
        {
            // With no self-heal entries at all, nothing is added or removed.
            if (History.Where(s => s.Category == HistoryCategory.SelfHealHistory).Any())
            {
                // The placeholder's own Status is "0", so once it exists this first test passes
                // and a second placeholder is not added.
                bool hasAnySuccessUpdate = History.Where(s => s.Category == HistoryCategory.SelfHealHistory &&
                     (s.Status == "0" || string.IsNullOrEmpty(s.Status))).Any();

                // No success update, add an empty item.
                if (!hasAnySuccessUpdate)
                {
                    // Name is a single space rather than empty because AddHistoryItem rejects
                    // items with an empty Name. Installed is not set here.
                    SoftwareData emptyItem = new SoftwareData
                    {
                        Category = HistoryCategory.SelfHealHistory,
                        Group = default(SoftwareDataGroup),
                        Name = " ",
                        InstalledMethod = SoftwareDataMethod.NoUpdateHistory,
                        Size = "",
                        Status = "0",
                        ErrorCode = "",
                        Description = null,
                        LinkText = null,
                        LinkUrl = null
                    };

                    AddHistoryItem(init, emptyItem);
                }

                // The empty item can't be displayed with the success update.
                hasAnySuccessUpdate = History.Where(s => s.Category == HistoryCategory.SelfHealHistory &&
                     ((s.Status == "0" || string.IsNullOrEmpty(s.Status)) && (s.InstalledMethod != SoftwareDataMethod.NoUpdateHistory))).Any();
                if (hasAnySuccessUpdate)
                {
                    // Remove the empty item.
                    SoftwareData emptyItem = History.Where(s => s.Category == HistoryCategory.SelfHealHistory && s.InstalledMethod == SoftwareDataMethod.NoUpdateHistory).FirstOrDefault();
                    if (emptyItem != null)
                    {
                        History.Remove(emptyItem);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each top-level Report*.xml file that loads as XML into a report entry. The loaded
        /// content is not read further; only the success of the load decides whether an entry is
        /// made. The localized strings are read outside the per-file try.
        /// </summary>
        private void GetOCCReport(bool init)
        {
            string reportFolderPath = VCPathManager.ReportFolderPath;
            string htmlFolderPath = VCPathManager.HtmlReportFolderPath;

            if (Directory.Exists(reportFolderPath))
            {
                string[] files = Directory.GetFiles(reportFolderPath, "Report*.xml", SearchOption.TopDirectoryOnly);

                if (files.Length > 0)
                {
                    IComparer fileDateCompare = new CompareFileByDate();
                    // Sorts newest first by file creation time, so entries are offered to
                    // AddHistoryItem in that order.
                    Array.Sort(files, fileDateCompare);

                    string formatItemName = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_ItemName_6a");
                    string linkText = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_TextLink_6c");

                    // One wrapper is reused, reloading it for each file in turn.
                    XMLWrapper xmlWrap = new XMLWrapper();

                    foreach (string filePath in files)
                    {
                        try
                        {
                            if (xmlWrap.LoadXmlFile(filePath) == true)
                            {
                                FileInfo fileInfo = new FileInfo(filePath);

                                // The number comes from the name stem with "Report" removed and
                                // anything from "(" cut off. Example: "Report12(1).xml" gives
                                // "12(1)", then "12", then 12. A stem that is not numeric, such as
                                // "ReportA", throws and the file is skipped.
                                string tmpIndex = fileInfo.Name.Split('.')[0].Replace("Report", String.Empty);
                                int index = int.Parse(tmpIndex.Split('(')[0]);

                                string snapshotName = fileInfo.Name;
                                string itemName = String.Format(formatItemName, index);
                                // The entry's time is the file's creation time, not a value read
                                // from the report.
                                DateTime installTime = fileInfo.CreationTime;

                                // The HTML path is derived from the same stem in the HTML report
                                // folder; whether that file exists is not checked here.
                                string htmlReportFileName = snapshotName.ToString().Split('.')[0] + ".html";

                                // Indexes: 0 -> index, 1 -> html file path, 2 -> xml file path
                                object[] customData = new object[3]{ 
                                     index.ToString(), 
                                     Path.Combine(htmlFolderPath, htmlReportFileName), 
                                     Path.Combine(reportFolderPath, snapshotName) };

                                // No LinkUrl is set on report entries; they are identified later
                                // by CustomData, whose element 0 holds the index used by
                                // DeleteDataFromHistoryCollection.
                                SoftwareData data = new SoftwareData
                                {
                                    Category = HistoryCategory.OCCReport,
                                    Group = SoftwareDataGroup.Other,
                                    Name = itemName,
                                    Size = string.Empty,
                                    Status = string.Empty,
                                    ErrorCode = string.Empty,
                                    Description = string.Empty,
                                    LinkText = linkText,
                                    Installed = installTime,
                                    CustomData = customData
                                };

                                AddHistoryItem(init, data);
                            }
                        }
                        catch
                        {

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Works like GetOCCReport on the HDDReport*.xml files in the HDD diagnostics folder, but
        /// never loads the XML, so every file whose name yields a number becomes an entry.
        /// </summary>
        private void GetSeagateReport(bool init)
        {
            string reportFolderPath = VCPathManager.HddDiagnosticsReportFolderPath;
            string htmlFolderPath = VCPathManager.HtmlReportFolderPath;

            if (Directory.Exists(reportFolderPath))
            {
                string[] files = Directory.GetFiles(reportFolderPath, "HDDReport*.xml", SearchOption.TopDirectoryOnly);

                if (files.Length > 0)
                {
                    IComparer fileDateCompare = new CompareFileByDate();
                    Array.Sort(files, fileDateCompare);

                    string formatItemName = (string)_localizationService.GetLocalizedResource("HistoryBL", "09.00_ItemName_9a");
                    string linkText = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_TextLink_6c");

                    foreach (string filePath in files)
                    {
                        try
                        {
                            FileInfo fileInfo = new FileInfo(filePath);

                            // Example: "HDDReport3.xml" gives index 3.
                            string tmpIndex = fileInfo.Name.Split('.')[0].Replace("HDDReport", String.Empty);
                            // A suffix such as "(2)" is cut off first, so "HDDReport3(2).xml" also
                            // gives index 3.
                            int index = int.Parse(tmpIndex.Split('(')[0]);

                            string snapshotName = fileInfo.Name;
                            string itemName = String.Format(formatItemName, index);
                            DateTime installTime = fileInfo.CreationTime;

                            string htmlReportFileName = snapshotName.ToString().Split('.')[0] + ".html";
                            // The XML path is rebuilt from the stem plus ".xml" instead of reusing
                            // the found file name.
                            string xmlReportFileName = snapshotName.ToString().Split('.')[0] + ".xml";

                            // Indexes: 0 -> index, 1 -> html file path, 2 -> xml file path
                            object[] customData = new object[3]{ 
                                     index.ToString(), 
                                     Path.Combine(htmlFolderPath, htmlReportFileName), 
                                     Path.Combine(reportFolderPath, xmlReportFileName) };

                            SoftwareData data = new SoftwareData
                            {
                                Category = HistoryCategory.SeagateReport,
                                Group = SoftwareDataGroup.Other,
                                Name = itemName,
                                Size = string.Empty,
                                Status = string.Empty,
                                ErrorCode = string.Empty,
                                Description = string.Empty,
                                LinkText = linkText,
                                Installed = installTime,
                                CustomData = customData
                            };

                            AddHistoryItem(init, data);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets an XML string of rescue records and adds one PelvovanRescueHistory entry per child
        /// of its root. In the UI host process the list comes from ZalsaLia on a background STA
        /// thread; in any other host it comes through the admin proxy. Any failure leaves the
        /// string empty and adds nothing.
        /// </summary>
        private void GetIOLOReport(bool init)
        {
            {
                string cleanResult = string.Empty;
                // Invoke PELVOVANAdmin service from host process if host is our UI.
                // Fix bug PELVOVAN-18640, invoking PELVOVANAdmin service from Host process was blocked with WCF
                if (AppCore.HostProcess == VCHostProcess.Ui)
                {
                    Thread thread;
                    try
                    {
                        // The delegate writes the captured cleanResult on the worker thread; the
                        // caller reads it only after the polling loop sees the thread finish.
                        ThreadStart threadStart = delegate
                        {
                            try
                            {
                                ZalsaLia.ZalsaLia iolo = new ZalsaLia.ZalsaLia();
                                cleanResult = iolo.GetRescueList();
                            }
                            catch
                            {
                                // typically, this could happen due to RPC service is disabled.
                                cleanResult = string.Empty;
                            }
                        };

                        thread = new Thread(threadStart);
                        thread.IsBackground = true;
                        // The apartment state must be set before Start; setting it afterwards
                        // throws.
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();

                        // Polls once per second with no timeout, so the caller blocks until
                        // GetRescueList returns and may wait up to a further second after that.
                        while (thread.IsAlive)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    catch
                    {
                        // typically, this could happen due to RPC service is disabled.
                        cleanResult = string.Empty;
                    }
                }
                else
                {
                    try
                    {
                        HistoryManagerVCAdminProxy client = new HistoryManagerVCAdminProxy();
                        // If the wait reports failure or leaves client null, cleanResult stays
                        // empty and no entries are added.
                        if (HistoryManagerVCAdminProxy.WaitForVCAdminEvent(ref client) && client != null)
                        {
                            cleanResult = client.GetRescueList();
                            // Close is reached only when the call succeeds.
                            client.Close();
                        }
                    }
                    catch
                    {
                        // typically, this could happen due to RPC service is disabled.
                        cleanResult = string.Empty;
                    }

                }

                try
                {
                    if (!string.IsNullOrEmpty(cleanResult))
                    {
                        XmlDocument doc = new XmlDocument();
                        // External entities and DTDs in the returned text are not resolved.
                        doc.XmlResolver = null;
                        doc.LoadXml(cleanResult);
                        XmlElement root = doc.DocumentElement;

                        if (root != null && root.HasChildNodes)
                        {
                            string formatItemName = (string)_localizationService.GetLocalizedResource("HistoryBL", "09.00_ItemName_12a");
                            XmlNodeList records = root.ChildNodes;

                            // The loop casts every child of the root to XmlElement; a non-element
                            // child such as a comment throws at that cast, outside the per-record
                            // try, and the outer catch then ends the loop.
                            foreach (XmlElement record in records)
                            {
                                try
                                {
                                    string index = string.Empty;
                                    string installTime = string.Empty;
                                    string userChoice = string.Empty;

                                    XmlNodeList fields = record.ChildNodes;
                                    if (fields != null && fields.Count > 0)
                                    {
                                        // Fields are positional: 0 is the time, 1 the index, 2 the
                                        // user choice; missing trailing fields stay empty.
                                        installTime = fields[0].InnerText;
                                        index = (1 < fields.Count) ? fields[1].InnerText : string.Empty;
                                        userChoice = (2 < fields.Count) ? fields[2].InnerText : string.Empty;
                                    }

                                    // A record with no fields leaves installTime empty, which
                                    // makes the conversion throw, so that record is skipped by the
                                    // inner catch.
                                    DateTime time = Convert.ToDateTime(installTime, new CultureInfo("en-US"));
                                    string itemName = string.Format(formatItemName, index);

                                    // The index is kept as a string in CustomData[0], the same
                                    // form the delete path parses.
                                    object[] customData = new object[1] { index.ToString() };

                                    SoftwareData data = new SoftwareData
                                    {
                                        Category = HistoryCategory.PelvovanRescueHistory,
                                        Group = SoftwareDataGroup.Other,
                                        Name = itemName,
                                        Size = string.Empty,
                                        Status = string.Empty,
                                        ErrorCode = string.Empty,
                                        Description = string.Empty,
                                        LinkText = string.Empty,
                                        LinkUrl = null,
                                        Installed = time,
                                        CustomData = customData
                                    };

                                    AddHistoryItem(init, data);
                                }
                                catch
                                {
                                }

                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Adds an item to History, creating the collection on first use. When init is true or
        /// History is empty, any item with a non-empty Name is added. Otherwise the item is skipped
        /// if an entry with the same Name, Installed and Status exists. Example: "X" at the same
        /// minute with Status "" is skipped, but with Status "1" it is added. In that merge branch
        /// an item with an empty Name never counts as a duplicate, so it is added.
        /// </summary>
        private void AddHistoryItem(bool init, SoftwareData item)
        {
            if (History == null)
            {
                History = new ObservableCollection<SoftwareData>();
            }

            if (History != null)
            {
                bool found = false;
                // Add the softwareData to History collection if there is no softwaredata in the History collection.
                if (!init && History.Count != 0)
                {
                    // Check whether the software update data already existing before add it to Histroy collection.
                    foreach (SoftwareData softwareData in History)
                    {
                        if (softwareData.Name == item.Name
                            && softwareData.Installed == item.Installed
                            && softwareData.Status == item.Status
                            && !String.IsNullOrEmpty(item.Name))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        History.Add(item);
                    }
                }
                else if (!string.IsNullOrEmpty(item.Name))
                {
                    History.Add(item);
                }
            }
        }
        #endregion

        #region "AddUpdateHistory&DeleteUpdateHistroy API"
        /// <summary>
        /// Holds the shared lock for the whole file write. The success flag from the save is not
        /// passed on, so the caller cannot tell a failed write.
        /// </summary>
        internal void AddUpdateHistory(List<SoftwareData> dataCollection)
        {
            lock (_fileLocker)
            {
                SaveUpdateDataToFile(dataCollection);
            }
        }

        /// <summary>
        /// Rebuilds History from every source and returns the same instance each time after the
        /// first call. Self-heal and VU entries are sorted together; report entries are appended
        /// after that sort in newest-first file order, so they always sit after the sorted part.
        /// </summary>
        public ObservableCollection<SoftwareData> GetUpdateHistory()
        {
            if (History == null)
            {
                History = new ObservableCollection<SoftwareData>();
            }
            else
            {
                History.Clear();
            }

            // init is true on this path, so no duplicate check is made; the Clear above is what
            // prevents repeats.
            GetSelfhealHistory(true);

            GetVUHistory(true);

            List<SoftwareData> list = History.ToList();
            list.Sort();
            History.Clear();
            foreach (SoftwareData item in list)
            {
                History.Add(item);
            }

            // Take OCC report SnapShot to History Item
            GetOCCReport(true);

            GetSeagateReport(true);

            return History;
        }

        /// <summary>
        /// Logs a metric and then passes the link to Process.Start, which opens it with the
        /// system's handler. A null item or a null LinkUrl throws inside the try and gives false;
        /// the report entries built here carry no LinkUrl.
        /// </summary>
        public bool ExecuteHistoryAction(SoftwareData softwareData)
        {
            bool result = true;
            try
            {
                if (!String.IsNullOrEmpty(softwareData.LinkUrl.AbsoluteUri))
                {
                    MetricsController.LogItem("History", softwareData.Name, softwareData.LinkUrl.AbsoluteUri, "Click");

                    Process.Start(softwareData.LinkUrl.AbsoluteUri);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
        #endregion
    }

    #region "CompareFileByDate Class"
    /// <summary>
    /// Orders file paths by creation time, newest first: the arguments are passed to
    /// DateTime.Compare in reverse order. Example: if x was created after y, the result is negative
    /// and x sorts before y.
    /// </summary>
    public class CompareFileByDate : IComparer
    {
        public int Compare(object x, object y)
        {
            FileInfo fileInfoX = new FileInfo((string)x);
            FileInfo fileInfoY = new FileInfo((string)y);

            DateTime x1 = fileInfoX.CreationTime;
            DateTime y1 = fileInfoY.CreationTime;

            return DateTime.Compare(y1, x1);
        }
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Returns whatever the shared VCCommonFunc instance reports when asked to open the VC admin
    /// service.
    /// </summary>
    public class Utilities
    {
        public bool LaunchVCAdmin()
        {
            return VCCommonFunc.Instance.OpenVCAdminServic();
        }
    }
    #endregion
}
