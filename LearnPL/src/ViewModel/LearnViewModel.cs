/*
 * Builds the Learn screen's state. A background thread loads the software list from the software
 * manager. It then builds the category filter list from the categories each software item carries,
 * and creates a grouped, filtered collection view on the UI thread. The filter list holds an "all"
 * entry first, then each main category followed by its sub categories. The selected entry drives
 * LearnCategoryFilter, which accepts or rejects each software row and also toggles the visibility
 * of matching filter entries. Work done off the UI thread reaches bound collections through
 * AppCore.UIDispatcher.Invoke at DataBind priority.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Linq;
using System.Windows.Data;
using LearnPL.View;
using LearnAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit;
using App = MiteVelToolkit.App.AppCore; // App.AppCore is the framework's AppCore class
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.StateManager;
using HM = MiteVelToolkit.Metrics.MetricsController;

namespace LearnPL.ViewModel
{
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// Exported to MEF and built through the importing constructor, which starts a loading thread.
    /// Every new instance therefore reloads the shared static software list.
    /// </summary>
    [Export]
    public class LearnViewModel : BaseViewModel
    {
        /// <summary>
        /// The filter list shown to the user, also exposed as SearchCriteria. Index 0 is the "all"
        /// entry made in the constructor, and ClearCurrentFilter relies on that position.
        /// </summary>
        public ObservableCollection<SearchItemModel> SoftwareSearchItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised by DoLearnWork on the worker thread, so handlers run off the UI thread.
        /// </summary>
        public event EventHandler ForceRefreshScreen;

        /// <summary>
        /// Main category entries, rebuilt by AddCategoriesToFilter. LearnCategoryFilter checks
        /// membership here to tell a main-category selection from a sub-category one.
        /// </summary>
        private readonly ObservableCollection<SearchItemModel> _mainCategoryList = new ObservableCollection<SearchItemModel>();
        /// <summary>
        /// Every category entry created by AddSoftwareItemToFilter. It serves as that method's
        /// name-based duplicate guard. It is only ever added to, so the guard spans every
        /// AddItemsToFilter run.
        /// </summary>
        private readonly ObservableCollection<SearchItemModel> _softwareSearchItems = new ObservableCollection<SearchItemModel>();
        private readonly ObservableCollection<SearchItemModel> _subCategoryList = new ObservableCollection<SearchItemModel>();
        private InstallSoftwareItem _selectedFactorySoftware = new InstallSoftwareItem();
        private ObservableCollection<SoftwareContainer> _softwareContainerList = new ObservableCollection<SoftwareContainer>();
        private ObservableCollection<SoftwareContainer> _softwareContainerOriginalList = new ObservableCollection<SoftwareContainer>();
        private ObservableCollection<SoftwareItem> _softwareItemOriginalList = new ObservableCollection<SoftwareItem>();
        /// <summary>
        /// Groups by the nested property path MainCategory.CategoryName. Together with SubGroup it
        /// gives two grouping levels in GroupedSoftware.
        /// </summary>
        private PropertyGroupDescription MainGroup = new PropertyGroupDescription("MainCategory.CategoryName");
        private PropertyGroupDescription SubGroup = new PropertyGroupDescription("SubCategory");

        [ImportingConstructor]
        public LearnViewModel(ISoftwareManager manager, ILocalizationService localizationService)
        {
            // Index 0 is the list view. Only index 1 triggers navigation in the ViewSelectorIndex
            // setter.
            _viewSelectorIndex = 0;
            SoftwareSearchItems = new ObservableCollection<SearchItemModel>();

            _softwareManager = manager;
            _softwareManager2 = manager;
            _localizationService = localizationService;

            ClearFilter = new DelegateCommand(ClearCurrentFilter, LockType.None);

            var item = new SearchItemModel();

            // LearnCategoryFilter looks up this same resource and treats any selection whose text
            // contains it, ignoring case, as "show all".
            item.DisplayString = _localizationService.GetLocalizedResource<string>(null, "10.01_Option_2a");

            item.CategoryFilterValue = "all";
            item.SoftwareItem = null;
            // The -1 ids mark this entry as not being a category. Real category entries get ids
            // parsed from their CategoryID strings.
            item.SubCategoryID = -1;
            item.MainCategoryID = -1;
            item.ItemVisibility = Visibility.Visible;

            SoftwareSearchItems.Add(item);

            SelectedSearchItem = SoftwareSearchItems[0];

            // fire LearnViewModel worker thread
            var learnThread = new Thread(DoLearnWork) {IsBackground = true, Name = "Learn view model worker thread", Priority = ThreadPriority.Normal};
            // IsBackground keeps this thread from holding the process open at exit. The thread
            // loads data and builds the filter, then creates the view through the UI dispatcher.
            learnThread.Start();
        }

        /// <summary>
        /// Created in UpdateSoftware on the UI thread and announced with a property change. It
        /// stays null until the worker thread finishes.
        /// </summary>
        public ICollectionView GroupedSoftware
        {
            get;
            private set;
        }
        public ICommand ClearFilter
        {
            get;
            set;
        }

        public ObservableCollection<SearchItemModel> SearchCriteria
        {
            get { return SoftwareSearchItems; }
        }

        public ObservableCollection<SoftwareItem> Software
        {
            get { return _softwareItemList; }
        }

        /// <summary>
        /// Setting a new value stores it and notifies the binding. Switching to 1 also logs a
        /// metric and navigates to the cover flow plugin. Reassigning the current value does
        /// nothing.
        /// </summary>
        public int ViewSelectorIndex
        {
            get
            {
                return _viewSelectorIndex;
            }
            set
            {
                if (_viewSelectorIndex != value)
                {
                    Set("ViewSelectorIndex", ref _viewSelectorIndex, value);
                    if (_viewSelectorIndex == 1)
                    {
                        HM.LogItem("ManageSoftware", "Learn", "CoverFlowViewClick");
                        // Reading Lazy.Value creates the imported plugin on first use.
                        _coverFlowView.Value.NavigateToView();
                    }
                }
            }
        }

        public SearchItemModel SelectedSearchItem
        {
            get
            {
                return _selectedSearchItem;
            }

            // Raises a change notice on every assignment, even when the value is unchanged.
            set
            {
                _selectedSearchItem = value;
                OnPropertyChanged("SelectedSearchItem");
            }
        }

        public string FilterText
        {
            get
            {
                return _filterText;
            }

            set
            {
                _filterText = value;
                OnPropertyChanged("FilterText");
            }
        }

        public InstallSoftwareItem SelectedSoftwareItem
        {
            get { return _selectedFactorySoftware; }
            set
            {
                _selectedFactorySoftware = value;
                OnPropertyChanged("SelectedSoftwareItem");
            }
        }

        /// <summary>
        /// Read from the localization service on each get, so the text follows the current
        /// resources.
        /// </summary>
        public string FilterPluginTitle
        {
            get
            {
                return _localizationService.GetLocalizedResource<string>(null, "12.00_PageTitle_C");
            }
        }

        public string FilterPluginDescription
        {
            get
            {
                return _localizationService.GetLocalizedResource<string>(null, "12.00_InstructionalText_C1");
            }
        }

        /// <summary>
        /// Keeps the "all" entry, then drops every category entry and appends a fresh set from
        /// AddItemsToFilter. The command runs on the UI thread, where the dispatcher Invoke calls
        /// inside run inline.
        /// </summary>
        private void ClearCurrentFilter()
        {
            // Clear Filter
            var allItem = SoftwareSearchItems[0];
            SoftwareSearchItems.Clear();
            SoftwareSearchItems.Add(allItem);

            AddItemsToFilter();

            // The "all" entry is added again before the rebuild, so index 0 is the "all" entry.
            SelectedSearchItem = SoftwareSearchItems[0];
        }

        /// <summary>
        /// Runs on the worker thread. It fills the static list by ref through the manager, so the
        /// manager may swap in a new collection instance. It then builds the filter and view, and
        /// finally signals subscribers.
        /// </summary>
        private void DoLearnWork()
        {
            _softwareManager2.GetLearnSoftwareListForListView(ref _softwareItemList);

            UpdateSoftware();

            if (ForceRefreshScreen != null)
            {
                ForceRefreshScreen(this, EventArgs.Empty);
            }
        }
       
        /// <summary>
        /// Builds the view only when AddItemsToFilter found a non-null list. The view is created
        /// through the UI dispatcher because a collection view belongs to the thread that creates
        /// it.
        /// </summary>
        private void UpdateSoftware()
        {
            if (AddItemsToFilter())
            {
                App.AppCore.UIDispatcher.Invoke(new Action(() =>
                {
                    // now we can set the data source
                    GroupedSoftware = new ListCollectionView(_softwareItemList);   
                    // Main is added before sub, giving groups of main categories with sub-category
                    // groups nested inside.
                    GroupedSoftware.GroupDescriptions.Add(MainGroup);
                    GroupedSoftware.GroupDescriptions.Add(SubGroup);
                    // Assigning Filter refreshes the view, so LearnCategoryFilter runs for every
                    // item here. Filter entries have their visibility toggled during this pass.
                    GroupedSoftware.Filter = LearnCategoryFilter;
                    OnPropertyChanged("GroupedSoftware");
                }), DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Called by the view for each software row. It returns true to show the row. As a side
        /// effect it sets ItemVisibility on filter entries whose CategoryFilterValue matches one of
        /// the row's category names. Because every row passes through here, an entry's final
        /// visibility comes from the last row evaluated that carries its name.
        /// </summary>
        private bool LearnCategoryFilter(Object sender)
        {
            // ALL THE FILTERS ARE ALLOW
            if (SelectedSearchItem.DisplayString.Equals(_localizationService.GetLocalizedResource<string>("LearnView", "12.03_NarrowDownList_2")))
                return true;

            // The "all" test below uses this text and is case-insensitive, with substring
            // matching.
            var searchAllItem = _localizationService.GetLocalizedResource<string>(null, "10.01_Option_2a");

            // SHOW ALL SEARCH ITEM 
            if (SelectedSearchItem.DisplayString.ToLowerInvariant().Contains(searchAllItem.ToLowerInvariant()))
            {
                var softwareItem = sender as SoftwareItem;
                ShowSoftwareItemFromFilterList(softwareItem);
                return true;
            }

            var subCategoryID = SelectedSearchItem.SubCategoryID;
            var item = sender as SoftwareItem;

            // SEARCH ITEM IS EQUAL TO MAIN CATEGORY
            if (_mainCategoryList.Contains(SelectedSearchItem))
            {
                // Empty CategoryIDs were rewritten to "0" when main entries were built, so id 0 is
                // mapped back to "". For example, selecting main id 0 shows items whose
                // MainCategory.CategoryId is "", and selecting id 5 shows items with "5".
                if (item.MainCategory.CategoryId.Equals(subCategoryID == 0 ? "" : subCategoryID.ToString()))
                {
                    ShowSoftwareItemFromFilterList(item);
                    return true;
                }

                HideSoftwareItemFromFilterList(item);
            }
            else // SEARCH ITEM IS EQUAL TO SUB CATEGORY
            {
                // A sub entry matches only if the item has a category with the entry's sub id and
                // its main category has the entry's parent id. For example, SubCategoryID 7 and
                // MainCategoryID 2 need a category "7" and a MainCategory.CategoryId of "2".
                var mainCategoryID = SelectedSearchItem.MainCategoryID;
                foreach (var category in item.SoftwareCategory)
                {
                    if (category.CategoryID.Equals(subCategoryID.ToString()) && item.MainCategory.CategoryId.Equals(mainCategoryID.ToString()))
                    {
                        ShowSoftwareItemFromFilterList(item);
                        return true;
                    }
                }

                HideSoftwareItemFromFilterList(item);
            }
            return false;
        }

        /// <summary>
        /// Collapses every filter entry whose CategoryFilterValue equals one of the item's category
        /// names. It joins the filter list against the item's categories and materializes the
        /// matches before changing them.
        /// </summary>
        public void HideSoftwareItemFromFilterList(SoftwareItem softwareItem)
        {
            var items = from filter in SoftwareSearchItems
                        from category in softwareItem.SoftwareCategory
                        where filter.CategoryFilterValue == category.CategoryName
                        select filter;
            var itemsArray = items.ToArray();
            foreach (var searchItemModel in itemsArray)
            {
                searchItemModel.ItemVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The mirror of HideSoftwareItemFromFilterList. It makes the same name matches visible.
        /// </summary>
        public void ShowSoftwareItemFromFilterList(SoftwareItem softwareItem)
        {
            var items = from filter in SoftwareSearchItems
                        from category in softwareItem.SoftwareCategory
                        where filter.CategoryFilterValue == category.CategoryName
                        select filter;
            var itemsArray = items.ToArray();
            foreach (var searchItemModel in itemsArray)
            {
                searchItemModel.ItemVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Resets the main-category lookup, then builds filter entries from the categories of every
        /// loaded item. It returns false, changing nothing else, when the list is null. Main and
        /// sub entries are appended to SoftwareSearchItems in display order: each main category
        /// followed by the sub categories whose MainCategoryID equals its own.
        /// </summary>
        private bool AddItemsToFilter()
        {
            _mainCategoryNameLookup = new Dictionary<int, string>();
            if (_softwareItemList != null)
            {
                // A category with an empty MainCategoryID is a main category. Distinct ids keep
                // one entry per main category across all items.
                var mainIDs = (from softwareItem in _softwareItemList
                               from category in softwareItem.SoftwareCategory
                               where string.IsNullOrEmpty(category.MainCategoryID)
                               select category.CategoryID).Distinct();
                // For each distinct id, takes the first category object that carries it, so its
                // name is used for display.
                var mainDisplayList = (from id in mainIDs
                                       select (from softwareItem in _softwareItemList
                                               from category in softwareItem.SoftwareCategory
                                               where id == category.CategoryID
                                               select category).FirstOrDefault()).ToArray();
                // Sub categories are keyed by CategoryID joined to MainCategoryID as strings. For
                // example, "3" under "1" becomes "31", so one sub id under different parents
                // yields separate entries.
                var subIDs = (from softwareItem in _softwareItemList
                              from category in softwareItem.SoftwareCategory
                              where !string.IsNullOrEmpty(category.MainCategoryID)
                              select category.CategoryID + category.MainCategoryID).Distinct();
                var subDisplayList = (from id in subIDs
                                      select (from softwareItem in _softwareItemList
                                              from category in softwareItem.SoftwareCategory
                                              where id == category.CategoryID + category.MainCategoryID
                                              select category).FirstOrDefault()).ToArray();

                // This also records names in the lookup and grows _softwareSearchItems. The main
                // and sub lists it fills are cleared again by AddCategoriesToFilter right after,
                // so those lists end up holding only the distinct categories.
                foreach (var softwareItem in _softwareItemList)
                {
                    AddSoftwareItemToFilter(softwareItem);
                }

                AddCategoriesToFilter(mainDisplayList, subDisplayList);
                foreach (SearchItemModel searchItem in _mainCategoryList)
                {
                    // Invoke is synchronous, so entries reach the bound list in loop order even
                    // from the worker thread.
                    App.AppCore.UIDispatcher.Invoke(new Action(() => SoftwareSearchItems.Add(searchItem)), DispatcherPriority.DataBind);
                    var iMainCategoryID = searchItem.MainCategoryID;
                    // Captured as a local so the query compares against this entry's id. The query
                    // runs lazily when the inner loop enumerates it.
                    var query = _subCategoryList.Where(s => s.MainCategoryID == iMainCategoryID);

                    foreach (SearchItemModel categoryItem in query)
                    {
                        App.AppCore.UIDispatcher.Invoke(new Action(() => SoftwareSearchItems.Add(categoryItem)), DispatcherPriority.DataBind);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces both category lists with one entry per given category. Main entries use the
        /// plain name, and sub entries use a "- " prefix so they read as children. These entries
        /// have no SoftwareItem because they stand for a category, not a program.
        /// </summary>
        public void AddCategoriesToFilter(SoftwareCategory[] mainCategoryList, SoftwareCategory[] subCategoryList)
        {
            _mainCategoryList.Clear();
            _subCategoryList.Clear();
            foreach (SoftwareCategory mainCategory in mainCategoryList)
            {
                Action displayItemsMain = null;
                var searchItem = new SearchItemModel();
                string tempStr = null;
                if (String.IsNullOrEmpty(mainCategory.MainCategoryID))
                {
                    if (mainCategory.CategoryID.Equals(""))
                    {
                        // This changes the shared category object itself, so later comparisons
                        // against this category see "0" instead of "".
                        mainCategory.CategoryID = "0"; // by default, the main category will have id 0, this will solve the issue when the id of every software is not specified
                    }
                    // Convert.ToInt32 here sits outside the try below. A non-numeric CategoryID
                    // throws out of this method.
                    if (!_mainCategoryNameLookup.ContainsKey(Convert.ToInt32(mainCategory.CategoryID)))
                    {
                        _mainCategoryNameLookup.Add(Convert.ToInt32(mainCategory.CategoryID), mainCategory.CategoryName);
                    }
                    tempStr = "{0}";
                    searchItem.DisplayString = String.Format(tempStr, mainCategory.CategoryName);
                    searchItem.CategoryFilterValue = mainCategory.CategoryName;
                    searchItem.SoftwareItem = null;
                    try
                    {
                        // A main entry carries its own id in both fields. LearnCategoryFilter
                        // reads SubCategoryID to match items by main category.
                        searchItem.SubCategoryID = Convert.ToInt32(mainCategory.CategoryID);
                        searchItem.MainCategoryID = Convert.ToInt32(mainCategory.CategoryID);
                    }
                    catch
                    {
                        // this is to catch as categoryID might be empty
                    }
                    searchItem.ItemVisibility = Visibility.Visible;

                    if (displayItemsMain == null) displayItemsMain = new Action(() => _mainCategoryList.Add(searchItem));
                    App.AppCore.UIDispatcher.Invoke(displayItemsMain, DispatcherPriority.DataBind);
                }
            }
            foreach (SoftwareCategory subCategory in subCategoryList)
            {
                var searchItem = new SearchItemModel();
                string tempStr = null;
                tempStr = "- {0}";
                searchItem.DisplayString = String.Format(tempStr, subCategory.CategoryName);
                searchItem.CategoryFilterValue = subCategory.CategoryName;
                searchItem.SoftwareItem = null;
                try
                {
                    searchItem.SubCategoryID = Convert.ToInt32(subCategory.CategoryID);
                    // If CategoryID is empty, the FormatException raised before either assignment
                    // is swallowed, so neither id field is set for this entry.
                    searchItem.MainCategoryID = Convert.ToInt32(subCategory.MainCategoryID);
                }
                catch
                {
                    // this is to catch as categoryID might be empty
                }
                searchItem.ItemVisibility = Visibility.Visible;

                var tDisplayItems = new Action(() => _subCategoryList.Add(searchItem));
                App.AppCore.UIDispatcher.Invoke(tDisplayItems, DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Makes one filter entry per category of the item whose name does not match any entry
        /// already in _softwareSearchItems. Each entry is linked to this item. Items with a null
        /// category list are skipped.
        /// </summary>
        public void AddSoftwareItemToFilter(SoftwareItem softwareItem)
        {
            if (softwareItem.SoftwareCategory != null)
            {
                int orignalCount = _softwareSearchItems.Count;

                // A category passes when every existing entry differs in name from it, so the
                // non-matching count equals the total. ToList evaluates this before any add, so
                // two same-named categories on one item both pass.
                List<SoftwareCategory> flitered = (from i in softwareItem.SoftwareCategory
                                                   where _softwareSearchItems.Count(s => s.CategoryFilterValue != i.CategoryName) == orignalCount    // prevent adding duplicated item
                                                   select i).ToList();

                foreach (SoftwareCategory s in flitered)
                {
                    Action displayItemsMain = null;
                    Action displayItemsSub = null;

                    var searchItem = new SearchItemModel();
                    string tempStr = null;
                    if (string.IsNullOrEmpty(s.MainCategoryID))
                    {
                        if (s.CategoryID.Equals(""))
                        {
                            s.CategoryID = "0"; // by default, the main category will have id 0, this will solve the issue when the id of every software is not specified
                        }
                        if (!_mainCategoryNameLookup.ContainsKey(Convert.ToInt32(s.CategoryID)))
                        {
                            _mainCategoryNameLookup.Add(Convert.ToInt32(s.CategoryID), s.CategoryName);
                        }
                        tempStr = "{0}";
                        searchItem.DisplayString = String.Format(tempStr, s.CategoryName);
                        searchItem.CategoryFilterValue = s.CategoryName;
                        // Unlike AddCategoriesToFilter, these entries keep a reference to the item
                        // that introduced the category.
                        searchItem.SoftwareItem = softwareItem;
                        try
                        {
                            searchItem.SubCategoryID = Convert.ToInt32(s.CategoryID);
                            searchItem.MainCategoryID = Convert.ToInt32(s.CategoryID);
                        }
                        catch
                        {
                            // this is to catch as categoryID might be empty
                        }
                        searchItem.ItemVisibility = Visibility.Visible;

                        if (displayItemsMain == null) displayItemsMain = new Action(() => _mainCategoryList.Add(searchItem));
                        App.AppCore.UIDispatcher.Invoke(displayItemsMain, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        tempStr = "- {0}";
                        searchItem.DisplayString = String.Format(tempStr, s.CategoryName);
                        searchItem.CategoryFilterValue = s.CategoryName;
                        searchItem.SoftwareItem = softwareItem;
                        try
                        {
                            searchItem.SubCategoryID = Convert.ToInt32(s.CategoryID);
                            // Sub entries record their parent's id, which AddItemsToFilter uses to
                            // place them under their main category.
                            searchItem.MainCategoryID = Convert.ToInt32(s.MainCategoryID);
                        }
                        catch
                        {
                            // this is to catch as categoryID might be empty
                        }
                        searchItem.ItemVisibility = Visibility.Visible;

                        if (displayItemsSub == null) displayItemsSub = new Action(() => _subCategoryList.Add(searchItem));
                        App.AppCore.UIDispatcher.Invoke(displayItemsSub, DispatcherPriority.DataBind);
                    }
                    // Recorded last, so later items and later runs see this name and skip it.
                    var displayItems = new Action(() => _softwareSearchItems.Add(searchItem));
                    App.AppCore.UIDispatcher.Invoke(displayItems, DispatcherPriority.DataBind);
                }
            }
        }

        /// <summary>
        /// Opens the cover flow view, passing the chosen program's name and main category id in a
        /// LearnSelection. The selected item must be a SoftwareItem with a MainCategory.
        /// </summary>
        public void GotoCoverFlowView(ICollectionView items, Object selectedItem)
        {
            var item = selectedItem as SoftwareItem;

            _nav.NavigateTo(App.AppCore.ApplicationService.GetInstanceOf<CoverFlowView>(),
                 new LearnSelection { Application = item.Name, Category = item.MainCategory.CategoryId });
        }

        #region Import

        /// <summary>
        /// Static, so it is shared by every instance. The constructor also assigns it, and
        /// DoLearnWork reads it on the worker thread.
        /// </summary>
        [Import]
        static ISoftwareManager _softwareManager2;

        /// <summary>
        /// Resolved by contract name "CoverFlowView" with plugin metadata. The plugin is created on
        /// first Value access.
        /// </summary>
        [Import("CoverFlowView")]
        private Lazy<IPlugin, IPluginMetadata> _coverFlowView;

        /// <summary>
        /// Set by the constructor and used by GetSoftwareLists.
        /// </summary>
        [Import]
        private ISoftwareManager _softwareManager;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        // The localization service
        private readonly ILocalizationService _localizationService;

        #endregion

        #region Variables

        // This variable will contain the current CurrentActiveView
        private int _viewSelectorIndex;

        //This variable contains the list of all rows in program data table
        private static ObservableCollection<SoftwareItem> _softwareItemList = new ObservableCollection<SoftwareItem>();

        private string _filterText;

        /// <summary>
        /// Maps numeric main category ids to names. AddItemsToFilter replaces it on each run, and
        /// only the first name seen for an id is kept.
        /// </summary>
        private Dictionary<int, string> _mainCategoryNameLookup;

        #endregion

        /// <summary>
        /// Reloads the shared list through the non-list-view call and notifies bindings of
        /// Software. Unlike DoLearnWork, it rebuilds neither the filter nor the grouped view.
        /// </summary>
        private void GetSoftwareLists()
        {
            _softwareManager.GetLearnSoftwareList(ref _softwareItemList);
            OnPropertyChanged("Software");
        }

        private SearchItemModel _selectedSearchItem;
    }
}
