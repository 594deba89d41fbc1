/*
 * Backs a cover-flow browser of learnable software. The constructor starts LoadLearnData on a
 * background task. That task fills a static software list, builds the category and search-filter
 * collections, and creates the flow items, pushing every change to bound collections through
 * AppCore.UIDispatcher at DataBind priority. After loading, selection stays consistent across the
 * scroll value, item index, main category and sub category: each setter updates the others, and
 * three guard flags stop the cycles. Launching an application saves the navigation state, and the
 * program-finish handler restores it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Threading;
using LearnAPI;
using LearnPL.View;
using MiteVel.Utilities;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.StateManager;
using VCUtilities = MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Metrics;

namespace LearnPL.ViewModel
{
    /// <summary>
    /// MEF export. The importing constructor also assigns _softwareManager, which is an Import
    /// field as well, so composition can set it again after construction.
    /// </summary>
    [Export]
    public class CoverFlowViewModel : BaseViewModel
    {
        [Import]
        private ISoftwareManager _softwareManager = null;
        /// <summary>
        /// Lazy, so the plugin is only created when ViewSelectorIndex changes to 0.
        /// </summary>
        [Import("LearnView")]
        private Lazy<IPlugin,IPluginMetadata> _learnView = null;
        [Import]
        private INavigationManager _navigationManager = null;
        
        /// <summary>
        /// Set by the constructor's continuation once LoadLearnData ends. Before that, LearnTarget
        /// is only stored, not navigated to.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Non-null means sub-category mode: LearnItemsViewFilter hides items outside this sub
        /// category, and SelectedCategory matches items by their SubCategoryArray instead of their
        /// main category. ResetLearnItemsView clears it.
        /// </summary>
        private MiteVel.Utilities.VCUtilities.LearnCategory _currentSubCategory;
		
        /// <summary>
        /// Raised at the end of LoadLearnData on the loading task's thread, not through the
        /// dispatcher.
        /// </summary>
        public event EventHandler ShowLearnFlowEvent;
        public event EventHandler CloseLearnItemEvent;
        public event EventHandler LearnItemSelectedEvent;

        /// <summary>
        /// A target set before loading completes is picked up by the constructor's continuation.
        /// After loading, assigning it navigates at once.
        /// </summary>
        public LearnSelection LearnTarget 
        {
            get { return _learnTarget; }
            set 
            { 
                _learnTarget = value;
                if (_loaded)
                {
                    NavigateToLearnItem(value);
                }
            }
        }

        public ObservableCollection<SearchItemModel> SoftwareSearchItems { get; private set; }
        public ObservableCollection<FlowModel> LearnItems { get; private set; }
        public ObservableCollection<VCUtilities.SoftwareCategory> Categories { get; private set; }
		
        /// <summary>
        /// Starts at 1. Only a change to 0 has side effects: it logs a metric, closes any open
        /// learn item through CloseLearnItemEvent, and navigates to the learn view plugin. Setting
        /// the current value again does nothing.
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
                    if (_viewSelectorIndex == 0)
                    {
                        MetricsController.LogItem("ManageSoftware", "Learn", "ListViewClick", null);
                        if (CloseLearnItemEvent != null)
                        {
                            CloseLearnItemEvent(this, new EventArgs());
                        }

                        _learnView.Value.NavigateToView();
                    }
                }
            }
        }

        /// <summary>
        /// Works together with SelectedLearnItemIndex. Setting 3.7 raises the flag, stores 3.7 and
        /// sets the index to 3 by truncation. The index setter sees the flag and does not write 3.0
        /// back, so the scroll value stays 3.7.
        /// </summary>
        public double LearnItemScrollValue
        {
            get
            {
                return _learnItemScrollValue;
            }
            set
            {
                if (_learnItemScrollValue != value)
                {
                    _settingLearnItemScrollValue = true;
                    Set("LearnItemScrollValue", ref _learnItemScrollValue, value);
                    SelectedLearnItemIndex = (int)value;
                    _settingLearnItemScrollValue = false;
                }
            }
        }
		
        /// <summary>
        /// Has no equality check, so each assignment reselects the item. The value must be a valid
        /// position in LearnItemsView, because GetItemAt rejects indexes outside the view.
        /// _settingLearnItemIndex stops SelectLearnItem from setting the index again and makes
        /// SelectedSubCategory ignore updates. A plain assignment of 2 writes 2.0 to the scroll
        /// value, which re-enters this setter once with the scroll flag raised and stops there.
        /// </summary>
        public int SelectedLearnItemIndex
        {
            get
            {
                return _selectedLearnItemIndex;
            }
            set
            {
                _settingLearnItemIndex = true;
                Set("SelectedLearnItemIndex", ref _selectedLearnItemIndex, value);
                SelectLearnItem(LearnItemsView.GetItemAt(value) as FlowModel);

                if (!_settingLearnItemScrollValue)
                {
                    LearnItemScrollValue = (double)value;
                }

                _settingLearnItemIndex = false;
            }
        }
		
        public double ViewBoxScaleFactor
        {
            get
            {
                return _viewBoxScaleFactor;
            }
            set
            {
                if (_viewBoxScaleFactor != value)
                {
                    Set("ViewBoxScaleFactor", ref _viewBoxScaleFactor, value);
                }
            }
        }
        
        /// <summary>
        /// Any change, open or close, also leaves full screen.
        /// </summary>
        public bool IsLearnItemOpen
        {
            get
            {
                return _isLearnItemOpen;
            }
            set
            {
                if (_isLearnItemOpen != value)
                {
                    IsFullScreen = false;
                    Set("IsLearnItemOpen", ref _isLearnItemOpen, value);
                }
            }
        }

        /// <summary>
        /// Null is ignored. The "showall" sentinel added by SelectSubCategory returns to
        /// main-category mode and is never stored. Any other category becomes selected, and unless
        /// SelectLearnItem is the caller, the first LearnItems entry in it is selected too.
        /// </summary>
        public MiteVel.Utilities.VCUtilities.SoftwareCategory SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                if (value != null)
                {
                    MiteVel.Utilities.VCUtilities.SoftwareCategory category = value;

                    if (category.CategoryID == "showall")
                    {
                        ResetLearnItemsView();
                        return;
                    }
                    
                    Set("SelectedCategory", ref _selectedCategory, value);
                    
                    // SelectLearnItem raises this flag while it syncs the category to the chosen
                    // item. Without it, the lookup below would replace that item with the first
                    // one in the category.
                    if(!_settingSelectedLearnItem)
                    {
                        FlowModel item = null;
                        if(_currentSubCategory == null)
                        {
                            item = LearnItems.FirstOrDefault(i => i.SoftwareItem.MainCategory.CategoryId == category.CategoryID);
                        }
                        else
                        {
                            // In sub-category mode the only real category is the sub category, so
                            // items are matched through their SubCategoryArray. In main-category
                            // mode they are matched by main category ID.
                            item = LearnItems.FirstOrDefault(i => i.SoftwareItem.SubCategoryArray.Any(subCat => subCat.CategoryId == category.CategoryID));
                        }
                            
                        if(item != null)
                        {
                            SelectLearnItem(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns to main-category mode and shows every item. The backing field of
        /// SelectedSubCategory is cleared through Set directly, because its setter ignores null.
        /// _coverFlowMainCategories is a deferred query, so rebuilding Categories re-runs it over
        /// the current static software list. Selecting Categories[0] then selects the first item of
        /// that category.
        /// </summary>
        private void ResetLearnItemsView()
        {
            ViewSelectorIndex = 1;
            _currentSubCategory = null;
            Set("SelectedSubCategory", ref _selectedSubCategory, null);
            AppCore.UIDispatcher.Invoke((Action)(() =>
            {
                LearnItemsView.Refresh();
                Categories.Clear();
                foreach (VCUtilities.SoftwareCategory item in _coverFlowMainCategories)
                {
                    Categories.Add(item);
                }

                SelectedCategory = Categories[0];
            }), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Ignored while any of the three guard flags is raised. This keeps binding updates made
        /// during programmatic selection from switching into sub-category mode. Null, or the value
        /// already held, is ignored as well.
        /// </summary>
        public VCUtilities.LearnCategory SelectedSubCategory
        {
            get
            {
                return _selectedSubCategory;
            }
            set
            {
                if (_settingLearnItemIndex || _settingLearnItemScrollValue || _settingSelectedLearnItem)
                {
                    return;
                }

                if(value != null && value != _selectedSubCategory)
                {
                    Set("SelectedSubCategory", ref _selectedSubCategory, value);
                    SelectSubCategory(value);
                }
            }
        }
		
        /// <summary>
        /// A filtered view over LearnItems. The constructor assigns LearnItemsViewFilter, and code
        /// that changes _currentSubCategory calls Refresh so the filter is reapplied.
        /// </summary>
        public ListCollectionView LearnItemsView { get; set; }
		
        public SearchItemModel SelectedSearchItem
        {
            get
            {
                return _selectedSearchItem;
            }
            set
            {
                Set("SelectedSearchItem", ref _selectedSearchItem, value);
            }
        }
		
        /// <summary>
        /// Looked up through the localization service on every read, not cached.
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
        /// Staging list for main-category search entries. AddItemsToFilter copies it into
        /// SoftwareSearchItems, with each main entry followed by its sub-category entries from
        /// _subCategoryList.
        /// </summary>
        private readonly ObservableCollection<SearchItemModel> _mainCategoryList = new ObservableCollection<SearchItemModel>();
        /// <summary>
        /// Not bound. It records per-item search entries so AddSoftwareItemToFilter can skip
        /// category names already present.
        /// </summary>
        private readonly ObservableCollection<SearchItemModel> _softwareSearchItems = new ObservableCollection<SearchItemModel>();

        private readonly ObservableCollection<SearchItemModel> _subCategoryList = new ObservableCollection<SearchItemModel>();
        private InstallSoftwareItem _selectedFactorySoftware = new InstallSoftwareItem();
        private double _viewBoxScaleFactor = 1;

        /// <summary>
        /// LearnItems, LearnItemsView and Categories are created before the loading task starts,
        /// because LoadLearnData fills them. The two commands only toggle IsLearnItemOpen, and
        /// closing also raises CloseLearnItemEvent.
        /// </summary>
        [ImportingConstructor]
        public CoverFlowViewModel(ISoftwareManager manager, ILocalizationService localizationService)
        {
            _viewSelectorIndex = 1;
            OpenLearnItemCommand = new DelegateCommand(() => 
            {
                IsLearnItemOpen = true;
            }, LockType.None);

            CloseLearnItemCommand = new DelegateCommand(() => 
            {                
                IsLearnItemOpen = false;
                if(CloseLearnItemEvent != null)
                {
                    CloseLearnItemEvent(this, new EventArgs());
                }
            }, LockType.None);
			
            _isFullScreen = false;
            MutedVisibility = Visibility.Visible;
            UnmutedVisibility = Visibility.Collapsed;
            LearnItems = new ObservableCollection<FlowModel>();
            LearnItemsView = new ListCollectionView(LearnItems){ Filter = LearnItemsViewFilter };
            LongDescription = new FlowDocument();
            SoftwareSearchItems = new ObservableCollection<SearchItemModel>();
            Categories = new ObservableCollection<VCUtilities.SoftwareCategory>();
            _softwareManager = manager;
            _localizationService = localizationService;

            // The "all" entry is added first, so it heads SoftwareSearchItems and is selected
            // before loading. It uses -1 for both IDs and "all" as its filter value.
            SearchItemModel searchItemModel = new SearchItemModel
                                                    {
                                                        DisplayString = localizationService.GetLocalizedResource<string>(null, "10.01_Option_2a"),
                                                        CategoryFilterValue = "all",
                                                        SoftwareItem = null,
                                                        SubCategoryID = -1,
                                                        MainCategoryID = -1,
                                                        ItemVisibility = Visibility.Visible
                                                    };

            SoftwareSearchItems.Add(searchItemModel);
            SelectedSearchItem = SoftwareSearchItems[0];
            // The continuation runs once LoadLearnData has ended, whether or not it completed
            // normally. It then marks the model loaded and, on the dispatcher, navigates to any
            // LearnTarget that arrived earlier.
            Task.Factory.StartNew(LoadLearnData).ContinueWith(t =>
            {
                _loaded = true;

                if (LearnTarget != null)
                {
                    AppCore.UIDispatcher.Invoke((Action)(() => NavigateToLearnItem(LearnTarget)), DispatcherPriority.DataBind);
                }
            });
        }

        /// <summary>
        /// In main-category mode every item passes. In sub-category mode an item passes only if it
        /// is in the current sub category and is the first LearnItems entry with its software name.
        /// For two entries named "Paint" in sub category 5, only the earlier one shows. Each call
        /// scans LearnItems, so a refresh costs time quadratic in the item count.
        /// </summary>
        private bool LearnItemsViewFilter(object obj)
        {
            FlowModel item = (FlowModel)obj;
            if(_currentSubCategory == null)
            {
                return true;
            }
            else
            {
                return item.SoftwareItem.SubCategoryArray.Any(subCat => subCat.CategoryId == _currentSubCategory.CategoryId)
                    && LearnItems.Where(i => i.SoftwareItem.Name == item.SoftwareItem.Name).ToList().IndexOf(item) == 0;
            }
        }
        
        /// <summary>
        /// Builds one category per software item from its main category, sorted by CategoryID as a
        /// string, so "10" sorts before "2". Distinct removes duplicates only as far as
        /// SoftwareCategory's equality members allow. The query is deferred and is re-evaluated on
        /// every enumeration.
        /// </summary>
        private IEnumerable<VCUtilities.SoftwareCategory> GetMainCategories()
        {
            return (from softwareItem in _softwareItemList
                    select new VCUtilities.SoftwareCategory
                    {
                        CategoryID = softwareItem.MainCategory.CategoryId,
                        CategoryName = softwareItem.MainCategory.CategoryName
                    }).Distinct().OrderBy(cat => cat.CategoryID);
        }

        /// <summary>
        /// Runs on the task thread. Main categories must be computed first: AddItemsToFilter puts
        /// them into Categories, and CreateCoverFlowList then selects Categories[0].
        /// </summary>
        private void LoadLearnData()
        {
            _softwareManager.GetLearnSoftwareList(ref _softwareItemList);
            _coverFlowMainCategories = GetMainCategories();
            AddItemsToFilter();
            CreateCoverFlowList();
            if (ShowLearnFlowEvent != null)
            {
                ShowLearnFlowEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// ResetLearnItemsView first selects Categories[0], then the category whose ID matches the
        /// number's string form is selected. For an ID with no match, FirstOrDefault yields null,
        /// the setter ignores it, and the first category stays selected.
        /// </summary>
        public void SelectCategory(int categoryId)
        {
            ResetLearnItemsView();
            SelectedCategory = Categories.FirstOrDefault(cat => cat.CategoryID == categoryId.ToString());
        }
		
        /// <summary>
        /// Static, so it is shared by every instance. GetLearnSoftwareList receives it by ref and
        /// may replace it.
        /// </summary>
        private static ObservableCollection<SoftwareItem> _softwareItemList = new ObservableCollection<SoftwareItem>();

        /// <summary>
        /// Rebuilds the search-filter entries. Main categories go into Categories first, and
        /// AddCategoriesToFilter reads Categories afterwards. Returns false only when the software
        /// list is null. LoadLearnData ignores the result.
        /// </summary>
        private bool AddItemsToFilter()
        {
            _mainCategoryNameLookup = new Dictionary<int, string>();
            if (_softwareItemList != null)
            {

                AppCore.UIDispatcher.Invoke((Action)(() =>
                                    {
                                        foreach (VCUtilities.SoftwareCategory item in _coverFlowMainCategories)
                                        {
                                            Categories.Add(item);
                                        }
                                    }), DispatcherPriority.DataBind, new object[] { });

                // Each sub category is keyed by its CategoryID followed by its MainCategoryID, so
                // category "4" under main category "1" gives "41". Categories with no main ID are
                // treated as main categories and left out.
                IEnumerable<string> mainCategoryIDs = from softwareItem in _softwareItemList
                                                      from category in softwareItem.SoftwareCategory
                                                      where !string.IsNullOrEmpty(category.MainCategoryID)
                                                      select category into c
                                                      select c.CategoryID + c.MainCategoryID into id
                                                      select id;

                // For each distinct key, keeps the first category object found with that key
                // across all software items.
                VCUtilities.SoftwareCategory[] subCategoryIDs = (from id in mainCategoryIDs.Distinct()
                                                     select
                                                         (from softwareItem in _softwareItemList
                                                          from category in softwareItem.SoftwareCategory
                                                          where id == category.CategoryID + category.MainCategoryID
                                                          select category).FirstOrDefault()).ToArray();

                foreach (SoftwareItem item in _softwareItemList)
                {
                    AddSoftwareItemToFilter(item);
                }

                // AddCategoriesToFilter clears both staging lists before filling them. The merge
                // below therefore uses only what it builds from Categories and subCategoryIDs.
                AddCategoriesToFilter(Categories.ToArray(), subCategoryIDs);

                foreach (SearchItemModel item in _mainCategoryList)
                {
                    SearchItemModel mainCategoryItem = item;
                    Action mainCategoryAddAction = () => SoftwareSearchItems.Add(mainCategoryItem);
                    AppCore.UIDispatcher.Invoke(mainCategoryAddAction, DispatcherPriority.DataBind, new object[] { });

                    int currentMainCategoryID = item.MainCategoryID;
                    // Sub-category entries carry the numeric ID of their parent, and main-category
                    // entries carry their own ID, so this groups children under their main entry.
                    IEnumerable<SearchItemModel> subCategories = _subCategoryList.Where(s => s.MainCategoryID == currentMainCategoryID);

                    foreach (SearchItemModel subItem in subCategories)
                    {
                        SearchItemModel categoryItem = subItem;
                        Action subCategoryAddAction = () => SoftwareSearchItems.Add(categoryItem);
                        AppCore.UIDispatcher.Invoke(subCategoryAddAction, DispatcherPriority.DataBind, new object[] { });
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Categories without a MainCategoryID become main entries, displayed as the plain name.
        /// The others are skipped here. Every sub category becomes an entry displayed as "- name".
        /// The lists are added to through the dispatcher. An empty CategoryID is rewritten to "0"
        /// on the passed object itself.
        /// </summary>
        public void AddCategoriesToFilter(VCUtilities.SoftwareCategory[] mainCategoryList, VCUtilities.SoftwareCategory[] subCategoryList)
        {
            _mainCategoryList.Clear();
            _subCategoryList.Clear();

            foreach (VCUtilities.SoftwareCategory category in mainCategoryList)
            {
                Action action = null;
                SearchItemModel item = new SearchItemModel();
                string displayString = null;
                if (string.IsNullOrEmpty(category.MainCategoryID))
                {
                    if (category.CategoryID.Equals(""))
                    {
                        category.CategoryID = "0";
                    }

                    // A non-numeric CategoryID throws here, before the try below is reached. For a
                    // repeated ID, the first name seen is kept.
                    if (!_mainCategoryNameLookup.ContainsKey(Convert.ToInt32(category.CategoryID)))
                    {
                        _mainCategoryNameLookup.Add(Convert.ToInt32(category.CategoryID), category.CategoryName);
                    }

                    displayString = "{0}";
                    item.DisplayString = string.Format(displayString, category.CategoryName);
                    item.CategoryFilterValue = category.CategoryName;
                    item.SoftwareItem = null;
                    try
                    {
                        // A failed conversion is swallowed, leaving whatever ID values the new
                        // SearchItemModel already held.
                        item.SubCategoryID = Convert.ToInt32(category.CategoryID);
                        item.MainCategoryID = Convert.ToInt32(category.CategoryID);
                    }
                    catch { }
                    item.ItemVisibility = Visibility.Visible;
                    action = () => _mainCategoryList.Add(item);

                    Action addAction = action;

                    AppCore.UIDispatcher.Invoke(addAction, DispatcherPriority.DataBind, new object[] { });
                }
            }

            foreach (VCUtilities.SoftwareCategory subCategory in subCategoryList)
            {
                SearchItemModel item = new SearchItemModel();
              
                string displayString = null;

                displayString = "- {0}";

                item.DisplayString = string.Format(displayString, subCategory.CategoryName);
                item.CategoryFilterValue = subCategory.CategoryName;
                item.SoftwareItem = null;
                
                try
                {
                    item.SubCategoryID = Convert.ToInt32(subCategory.CategoryID);
                    item.MainCategoryID = Convert.ToInt32(subCategory.MainCategoryID);
                }
                catch { }
                
                item.ItemVisibility = Visibility.Visible;
                Action action = () => _subCategoryList.Add(item);

                Action addAction = action;

                AppCore.UIDispatcher.Invoke(addAction, DispatcherPriority.DataBind, new object[] { });
            }
        }

        /// <summary>
        /// Keeps only categories whose name matches no entry in _softwareSearchItems. With entries
        /// ["Games"], a "Games" category gives a non-matching count of 0 against an original count
        /// of 1, so it is skipped. ToList runs the check before any additions, so two same-named
        /// categories on one item both pass.
        /// </summary>
        public void AddSoftwareItemToFilter(SoftwareItem softwareItem)
        {
            if (softwareItem.SoftwareCategory != null)
            {
                int orignalCount = _softwareSearchItems.Count;

                List<VCUtilities.SoftwareCategory> catList = (from category in softwareItem.SoftwareCategory
                                                  where (_softwareSearchItems.Count(s => s.CategoryFilterValue != category.CategoryName) == orignalCount)
                                                  select category).ToList();
                
                foreach (VCUtilities.SoftwareCategory category in catList)
                {
                    Action action = null;
                    Action secondAction = null;
                    SearchItemModel item = new SearchItemModel();
                    string displayString = null;
                    // The same split as AddCategoriesToFilter, except that each entry also
                    // references its software item. Main categories go to _mainCategoryList, sub
                    // categories to _subCategoryList, and both go to _softwareSearchItems.
                    if (string.IsNullOrEmpty(category.MainCategoryID))
                    {
                        if(category.CategoryID.Equals(""))
                        {
                            category.CategoryID = "0";
                        }

                        if(!_mainCategoryNameLookup.ContainsKey(Convert.ToInt32(category.CategoryID)))
                        {
                            _mainCategoryNameLookup.Add(Convert.ToInt32(category.CategoryID), category.CategoryName);
                        }

                        displayString = "{0}";

                        item.DisplayString = string.Format(displayString, category.CategoryName);
                        item.CategoryFilterValue = category.CategoryName;
                        item.SoftwareItem = softwareItem;
                        try
                        {
                            item.SubCategoryID = Convert.ToInt32(category.CategoryID);
                            item.MainCategoryID = Convert.ToInt32(category.CategoryID);
                        }
                        catch { }
                        item.ItemVisibility = Visibility.Visible;
                        action = () => _mainCategoryList.Add(item);

                        Action addAction = action;

                        AppCore.UIDispatcher.Invoke(addAction, DispatcherPriority.DataBind, new object[] { });
                    }
                    else
                    {
                        displayString = "- {0}";

                        item.DisplayString = string.Format(displayString, category.CategoryName);
                        item.CategoryFilterValue = category.CategoryName;
                        item.SoftwareItem = softwareItem;
                        try
                        {
                            item.SubCategoryID = Convert.ToInt32(category.CategoryID);
                            item.MainCategoryID = Convert.ToInt32(category.MainCategoryID);
                        }
                        catch { }
                        item.ItemVisibility = Visibility.Visible;
                        secondAction = () => _subCategoryList.Add(item);

                        Action addAction = secondAction;

                        AppCore.UIDispatcher.Invoke(addAction, DispatcherPriority.DataBind, new object[] { });
                    }

                    Action uiAction = () => _softwareSearchItems.Add(item);

                    AppCore.UIDispatcher.Invoke(uiAction, DispatcherPriority.DataBind, new object[] { });
                }
            }
        }
        
        #region Demo and fullscreen

        /// <summary>
        /// The play and pause visibilities keep the default Visibility value, which is Visible. The
        /// constructor sets muted to visible and unmuted to collapsed.
        /// </summary>
        public Visibility PlayBtnVisibility
        {
            get
            {
                return _playBtnVisibility;
            }
            set
            {
                Set("PlayBtnVisibility", ref _playBtnVisibility, value);
            }
        }
        
        public Visibility PauseBtnVisibility
        {
            get
            {
                return _pauseBtnVisibility;
            }
            set
            {
                Set("PauseBtnVisibility", ref _pauseBtnVisibility, value);
            }
        }

        public Visibility MutedVisibility
        {
            get
            {
                return _mutedVisibility;
            }
            set
            {
                Set("MutedVisibility", ref _mutedVisibility, value);
            }
        }

        public Visibility UnmutedVisibility
        {
            get
            {
                return _unmutedVisibility;
            }
            set
            {
                Set("UnmutedVisibility", ref _unmutedVisibility, value);
            }
        }

        /// <summary>
        /// Raised only while SelectLearnItem assigns SelectedCategory. It tells that setter not to
        /// pick another item.
        /// </summary>
        private bool _settingSelectedLearnItem;

        /// <summary>
        /// Null is stored as the selection with no other effect. Otherwise the item must be visible
        /// in LearnItemsView, because its view position becomes the index unless the index or
        /// scroll setter is the caller. In main-category mode the category follows the item, then
        /// LearnItemSelectedEvent is raised.
        /// </summary>
        private void SelectLearnItem(FlowModel item)
        {
            _selectedLearnItem = item;

            if(item != null)
            {
                if(!_settingLearnItemIndex && !_settingLearnItemScrollValue)
                {
                    SelectedLearnItemIndex = LearnItemsView.IndexOf(item);
                }

                _settingSelectedLearnItem = true;
                if (_currentSubCategory == null)
                {
                    SelectedCategory = Categories.FirstOrDefault(cat => cat.CategoryID == _selectedLearnItem.SoftwareItem.MainCategory.CategoryId);
                }
                _settingSelectedLearnItem = false;

                if (LearnItemSelectedEvent != null)
                {
                    LearnItemSelectedEvent(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Read by OpenHelpFile and OpenApplication, so both require an item to have been selected.
        /// </summary>
        private FlowModel _selectedLearnItem;
        private bool _isFullScreen;

        public bool IsFullScreen
        {
            get
            {
                return _isFullScreen;
            }
            set
            {
                Set("IsFullScreen", ref _isFullScreen, value);
            }
        }

        public FlowDocument LongDescription
        {
            get { return _longDescription; }
            set
            {
                Set("LongDescription", ref _longDescription, value);
            }
        }

        public ICommand GotoNextCommand { get; set; }
        public ICommand GotoPrevCommand { get; set; }
        public ICommand PlayDemoCommand { get; set; }
        public ICommand OpenLearnItemCommand { get; set; }
        public ICommand CloseLearnItemCommand { get; set; }

        /// <summary>
        /// _coverFlowModels is a deferred query, so each enumeration creates new FlowModel objects.
        /// The Distinct loop, Count and the dispatcher loop each run it again. The SubCategoryArray
        /// change persists because it is made on the shared SoftwareItem, but the FlowModels added
        /// to LearnItems are new ones from the last enumeration. Items are ordered by main category
        /// ID string.
        /// </summary>
        private void CreateCoverFlowList()
        {
            string openDescriptionFormat = (string)_localizationService.GetLocalizedResource("LearnView", "13.00_Button_16");
            _coverFlowModels = from fs in _softwareItemList.OrderBy(item => item.MainCategory.CategoryId)
                               select new FlowModel
                               {
                                   LocalizedName = fs.Name,
                                   ScreenShot = fs.PathBackgroundImage,
                                   Category = fs.MainCategory.CategoryId,
                                   Demo = fs.PathMovie,
                                   Icon = fs.Icon,
                                   InstalledSize = fs.InstalledSize.ToString(),
                                   LastUsed = fs.InstalledOn,
                                   Version = fs.Version,
                                   LongDescription = fs.PathLongDecription,
                                   OpenAppDescription = string.Format(openDescriptionFormat, fs.Name),
                                   HelpFileLocation = fs.PathHelpFile,
                                   SoftwareItem = fs
                               };

            foreach (FlowModel item in _coverFlowModels)
            {
                item.SoftwareItem.SubCategoryArray = item.SoftwareItem.SubCategoryArray.Distinct().ToArray();
            }

            // A non-empty list means at least one software item produced a main category in
            // Categories, so Categories[0] exists.
            if (_coverFlowModels.Count() > 0)
            {
                AppCore.UIDispatcher.Invoke((Action)(() =>
                {
                    foreach (FlowModel flowItem in _coverFlowModels)
                    {
                        LearnItems.Add(flowItem);
                    }

                    SelectedCategory = Categories[0];
                }), DispatcherPriority.DataBind, new object[] { });
            }
        }

        public bool OpenHelpFile()
        {
            return _softwareManager.LaunchHelpFile(_selectedLearnItem.SoftwareItem);
        }

        /// <summary>
        /// Subscribes before launching so the finish event is not missed. State is saved before the
        /// panel is resized to cozy mode. Returns true whatever the launch did.
        /// </summary>
        public bool OpenApplication()
        {
            _softwareManager.ProgramFinishEvent += _softwareManager_ProgramFinishEvent;
            _softwareManager.LaunchApp(_selectedLearnItem.SoftwareItem);
            _navigationManager.SaveCurrentPluginState();
            _navigationManager.SetContentPanelSize(ShellState.CozyMode);
            return true;
        }

        /// <summary>
        /// Restores the saved plugin state on the dispatcher, then unsubscribes, so each
        /// subscription produces one restore.
        /// </summary>
        private void _softwareManager_ProgramFinishEvent()
        {
            Action restoreState = () => _navigationManager.RestorePluginState(); 

            Action sizeAction = restoreState;

            AppCore.UIDispatcher.Invoke(sizeAction, DispatcherPriority.DataBind, new object[] { });
            _softwareManager.ProgramFinishEvent -= _softwareManager_ProgramFinishEvent;
        }


        #endregion

        private static IEnumerable<FlowModel> _coverFlowModels;
        private IEnumerable<VCUtilities.SoftwareCategory> _coverFlowMainCategories;
        private readonly ILocalizationService _localizationService;
        private SearchItemModel _selectedSearchItem;
        /// <summary>
        /// Maps numeric category IDs to the first name seen. AddItemsToFilter recreates it on each
        /// run.
        /// </summary>
        private Dictionary<int, string> _mainCategoryNameLookup;
        private int _viewSelectorIndex;
        /// <summary>
        /// Raised while LearnItemScrollValue drives SelectedLearnItemIndex. It stops the index from
        /// writing the scroll value back.
        /// </summary>
        private bool _settingLearnItemScrollValue = false;
        private double _learnItemScrollValue;
        
        private int _selectedLearnItemIndex;

        /// <summary>
        /// Raised while SelectedLearnItemIndex selects an item. It stops SelectLearnItem from
        /// setting the index again.
        /// </summary>
        private bool _settingLearnItemIndex = false;

        private bool _isLearnItemOpen;

        private VCUtilities.SoftwareCategory _selectedCategory;

        private VCUtilities.LearnCategory _selectedSubCategory;

        private Visibility _playBtnVisibility;
        private Visibility _pauseBtnVisibility;
        private Visibility _mutedVisibility;
        private Visibility _unmutedVisibility;
        
        /// <summary>
        /// Resets to main-category mode, which selects the first category, then selects the item
        /// whose name and main category ID match. First throws InvalidOperationException when
        /// nothing matches.
        /// </summary>
        public void NavigateToLearnItem(LearnSelection item)
        {
            ResetLearnItemsView();
            SelectLearnItem(LearnItems.First(model => model.LocalizedName == item.Application && model.Category == item.Category));
        }

        private LearnSelection _learnTarget;
        private FlowDocument _longDescription;

        /// <summary>
        /// Enters sub-category mode. Categories is rebuilt as the "showall" sentinel followed by
        /// the sub category. After the view is refreshed, selecting Categories[1] picks the first
        /// matching item, and the index and scroll value are reset to 0. Index 0 requires at least
        /// one item to pass the filter. Choosing "showall" later returns to main-category mode
        /// through the SelectedCategory setter.
        /// </summary>
        public void SelectSubCategory(MiteVel.Utilities.VCUtilities.LearnCategory subCategory)
        {
            _currentSubCategory = subCategory;

            AppCore.UIDispatcher.Invoke((Action)(() =>
            {
                Categories.Clear();
                Categories.Add(new VCUtilities.SoftwareCategory { CategoryID = "showall", CategoryName = (string)_localizationService.GetLocalizedResource("LearnView", "08.00_TextLink_6c") });
                Categories.Add(new VCUtilities.SoftwareCategory { CategoryID = subCategory.CategoryId, SMID = subCategory.SMID, CategoryName = subCategory.CategoryName });
                _currentSubCategory = subCategory;
                LearnItemsView.Refresh();
                SelectedCategory = Categories[1];
                SelectedLearnItemIndex = 0;
                LearnItemScrollValue = 0;
            }), DispatcherPriority.DataBind, new object[] { });
        }
    }
}
