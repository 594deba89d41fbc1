using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using HistoryAPI;
using HistoryPL.Comparer;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;

namespace HistoryPL.ViewModel
{
    /// <summary>
    /// The history page. The full view lists every entry, grouped by category and filtered by the
    /// chosen criterion; each category shows its first FEW_ITEMS entries until More opens it. The
    /// other view lists the updates alone. Entries of a category sort by their install time, newest
    /// first, until a column's header sorts them otherwise.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryViewModel : BaseViewModel
    {
        public const int FEW_ITEMS = 3;
        private const string PLUGIN_NAME = "HistoryPL";
        private const string ALL_CRITERIA_KEY = "08.00_Filter_All";

        private readonly IUpdateHistory _updateHistory;
        private readonly ILocalizationService _localizationService;
        private readonly HashSet<HistoryCategory> _openCategories = new HashSet<HistoryCategory>();
        private IComparer _sortComparer = new CompareSoftwareInstalled(ListSortDirection.Descending);
        private bool _fullHistoryView = true;
        private string _filterText;

        [ImportingConstructor]
        public HistoryViewModel(IUpdateHistory updateHistory, ILocalizationService localizationService)
        {
            _updateHistory = updateHistory;
            _localizationService = localizationService;
            DisplayedHistory = new ObservableCollection<SoftwareData>();
            History = _updateHistory.GetUpdateHistory();
            History.CollectionChanged += (sender, e) => RefreshCollectionView();
            RefreshCollectionView();
        }

        /// <summary>Every entry, as the history reads them.</summary>
        public ObservableCollection<SoftwareData> History { get; private set; }

        /// <summary>The entries the page's grid shows.</summary>
        public ObservableCollection<SoftwareData> DisplayedHistory { get; private set; }

        /// <summary>The filter's choices: all entries, then each category the history holds.</summary>
        public List<string> SearchCriteria
        {
            get
            {
                var criteria = new List<string> { Localized(ALL_CRITERIA_KEY) };
                criteria.AddRange(History.Select(h => h.Category).Distinct().OrderBy(c => c).Select(c => Localized(c.ToString())));
                return criteria;
            }
        }

        /// <summary>The chosen filter, one of SearchCriteria; null or the first shows all.</summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                _filterText = value;
                OnPropertyChanged("FilterText");
            }
        }

        public bool FullHistoryView
        {
            get { return _fullHistoryView; }
        }

        public bool UpdatesView
        {
            get { return !_fullHistoryView; }
        }

        public void ToggleFullHistoryView()
        {
            _fullHistoryView = !_fullHistoryView;
            OnPropertyChanged("FullHistoryView");
            OnPropertyChanged("UpdatesView");
            RefreshCollectionView();
        }

        /// <summary>Fills DisplayedHistory again from History, the view, the filter and the sort.</summary>
        public void RefreshCollectionView()
        {
            IEnumerable<SoftwareData> entries = History;
            if (!_fullHistoryView)
            {
                entries = entries.Where(h => h.Category == HistoryCategory.Software || h.Category == HistoryCategory.SelfHealHistory);
            }
            else if (!string.IsNullOrEmpty(FilterText) && FilterText != Localized(ALL_CRITERIA_KEY))
            {
                entries = entries.Where(h => Localized(h.Category.ToString()) == FilterText);
            }

            var sorted = entries.ToList();
            sorted.Sort((x, y) => _sortComparer.Compare(x, y));
            var shown = new List<SoftwareData>();
            foreach (var category in sorted.GroupBy(h => h.Category))
            {
                shown.AddRange(!_fullHistoryView || _openCategories.Contains(category.Key) ? category : category.Take(FEW_ITEMS));
            }

            DisplayedHistory.Clear();
            foreach (SoftwareData entry in shown)
            {
                DisplayedHistory.Add(entry);
            }
        }

        /// <summary>Every category shows its first entries again.</summary>
        public void ResetCurrentDisplayArrays()
        {
            _openCategories.Clear();
        }

        /// <summary>Shows every entry of the category of softwareData.</summary>
        public void PerformMoreAction(SoftwareData softwareData)
        {
            _openCategories.Add(softwareData.Category);
            RefreshCollectionView();
        }

        /// <summary>Shows the first entries of the category of softwareData alone.</summary>
        public void PerformFewerAction(SoftwareData softwareData)
        {
            _openCategories.Remove(softwareData.Category);
            RefreshCollectionView();
        }

        /// <summary>
        /// Sorts by the column: by name, or by install time within each category. A second click on
        /// the same column turns the order round; the column shows the direction.
        /// </summary>
        public void ApplyColumnSort(ref DataGridColumn column)
        {
            ListSortDirection direction = column.SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            column.SortDirection = direction;
            SortBy(column.SortMemberPath, direction);
        }

        public void SortBy(string memberPath, ListSortDirection direction)
        {
            if (memberPath == "Name")
            {
                int sign = direction == ListSortDirection.Ascending ? 1 : -1;
                _sortComparer = Comparer<SoftwareData>.Create((x, y) => sign * string.Compare(x.Name, y.Name, StringComparison.CurrentCulture));
            }
            else
            {
                _sortComparer = new CompareSoftwareInstalled(direction);
            }
            RefreshCollectionView();
        }

        /// <summary>Drops the shown reports whose file is gone.</summary>
        public void DeleteTempItemFromHistory()
        {
            foreach (SoftwareData entry in History.Where(h => h.Category == HistoryCategory.VdcTemp && !File.Exists(ReportFile(h, 2))).ToList())
            {
                History.Remove(entry);
            }
        }

        /// <summary>Open: one-click care writes a care report's page and opens it; another report opens its page; any other entry its link.</summary>
        public void PerformLinkAction(SoftwareData softwareData)
        {
            string page = ReportFile(softwareData, 1);
            if (IsCareReport(softwareData))
            {
                CrossModuleCommunication<ViewReportXME>.Publish(new ViewReportXME { reportNumber = ReportNumber(softwareData), htmlFilePathForVC = page });
            }
            else if (IsReport(softwareData) && File.Exists(page))
            {
                Process.Start(page);
            }
            else
            {
                _updateHistory.ExecuteHistoryAction(softwareData);
            }
        }

        /// <summary>Export: saves a report's page where the user chooses (one-click care writes a care report's).</summary>
        public void PerformSecondLinkAction(SoftwareData softwareData)
        {
            string page = ReportFile(softwareData, 1);
            if (softwareData == null || !IsReport(softwareData) || (!IsCareReport(softwareData) && !File.Exists(page)))
            {
                return;
            }

            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = Path.GetFileName(page), Filter = "HTML|*.html" };
            if (dialog.ShowDialog() == true)
            {
                if (IsCareReport(softwareData))
                {
                    CrossModuleCommunication<ExportReportXME>.Publish(new ExportReportXME { reportNumber = ReportNumber(softwareData), htmlFilePath = dialog.FileName });
                }
                else
                {
                    File.Copy(page, dialog.FileName, true);
                }
            }
        }

        /// <summary>Delete: removes a report's files (one-click care a care report's) and its entry. Other entries stay.</summary>
        public void PerformThirdLinkAction(SoftwareData softwareData)
        {
            if (softwareData == null || !IsReport(softwareData))
            {
                return;
            }

            if (IsCareReport(softwareData))
            {
                CrossModuleCommunication<DeleteReportXME>.Publish(new DeleteReportXME { reportNumber = ReportNumber(softwareData) });
            }
            else
            {
                foreach (string file in new[] { ReportFile(softwareData, 1), ReportFile(softwareData, 2) })
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            History.Remove(softwareData);
        }

        private static bool IsReport(SoftwareData softwareData)
        {
            return softwareData.Category == HistoryCategory.OCCReport || softwareData.Category == HistoryCategory.SeagateReport ||
                   softwareData.Category == HistoryCategory.VdcTemp;
        }

        private static bool IsCareReport(SoftwareData softwareData)
        {
            return softwareData.Category == HistoryCategory.OCCReport;
        }

        private static int ReportNumber(SoftwareData softwareData)
        {
            return int.Parse(ReportFile(softwareData, 0));
        }

        /// <summary>A report keeps its number, its page and its own file in CustomData 0, 1 and 2.</summary>
        private static string ReportFile(SoftwareData softwareData, int index)
        {
            object[] customData = softwareData == null ? null : softwareData.CustomData;
            return customData != null && customData.Length > index ? customData[index] as string : null;
        }

        private string Localized(string key)
        {
            return _localizationService.GetLocalizedResource<string>(PLUGIN_NAME, key);
        }
    }
}
