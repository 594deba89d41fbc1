using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;
using System.Collections.ObjectModel;
using Res = NorlaLia.Core.Resources;
using NorlaLia.Core.Layout;

namespace NorlaLia.Core
{
    /// <summary>
    /// Navigation Manager to handle the navigation of the plugins and management of the breadcrumb
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(INavigationManager))]
    public class UINavigationManager : INavigationManager
    {
        #region TYPED_EVENTHANDLERS

        /// <summary>
        /// Type Event handler for OnQueryCancelNavigation
        /// </summary>
        /// <param name="content">Content we are navigated to.</param>
        /// <param name="mode">Navigation mode i.e. forward/ back. </param>
        /// <returns>Boolean value, true means cancelling the navigation, false means navigation is ok</returns>
        public Func<object, NavigationMode, bool> QueryCancelNavigationDelegate { get; set; }
        #endregion // TYPED_EVENTHANDLERS
        #region EVENTS

        /// <summary>
        /// Event for ChangeOfContentPanelRequest
        /// </summary>
        public event EventHandler OnContentPanelResized;
        /// <summary>
        /// This event raised when navigation data is arrived.
        /// </summary>
        public event Action<NavItem> OnNavigated2;

        /// <summary>
        /// Event to notify the caller module that the plugin has navigated to a new view.
        /// </summary>
        public event Action<ObservableCollection<BreadcrumbActionItem>> OnNavigated;

        /// <summary>
        /// Event to notify shell to navigate back.
        /// </summary>
        public event EventHandler AltNavigateBack;
        #endregion // EVENTS

        /// <summary>
        /// Hub category plugins, keyed by their category key.
        /// </summary>
        private readonly Dictionary<string, Lazy<IPlugin,IPluginMetadata>> _hubCategories;

        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IPlugin, IPluginMetadata>> _initHubCategories;
        private bool _bHubCategoriesPopluated;

        /// <summary>
        /// The Navigation Frame instance.
        /// </summary>
        private Frame _navigationFrame;

        /// <summary>
        /// The logger instance.
        /// </summary>
        [Import]
        private ILogger _logger;

        /// <summary>
        /// Layout Helper reference
        /// </summary>
        [Import]
        private LayoutHelper _layoutHelper;

        /// <summary>
        /// Localization service instance.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Indicates whether breadcrumb updation is in process or not.
        /// </summary>
        private bool _bBreadcrumbsInProgress;

        /// <summary>
        /// Plugin instance reference for pending transitions store.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _navigationPlugin;

        /// <summary>
        /// Navigation Item instance reference for pending transitions store.
        /// </summary>
        private NavItem _navigationItem;

        /// <summary>
        /// Data Store for the binding of our breadcrumb
        /// </summary>
        private ObservableCollection<BreadcrumbActionItem> _breadcrumbList;

        /// <summary>
        /// The saved view for navigation.
        /// </summary>
        private UIElement _savedView;

        /// <summary>
        /// The view size to be restored.
        /// </summary>
        private ShellState _shellstate;

        /// <summary>
        /// Reference to the current active plugin
        /// </summary>
        private IPlugin _currentPlugin;

        /// <summary>
        /// Reference to the current active view
        /// </summary>
        private UIElement _currentView;

        /// <summary>
        /// Property for the breadcrumb list for data binding.
        /// Default BreadCrumbItems.
        /// </summary>
        public ObservableCollection<BreadcrumbActionItem> BreadcrumbList
        {
            get { return _breadcrumbList; }
            set { _breadcrumbList = value; }
        }

        /// <summary>
        /// Constructor for the navigation manager
        /// </summary>
        public UINavigationManager()
        {
            _hubCategories = new Dictionary<string, Lazy<IPlugin, IPluginMetadata>>();
            _breadcrumbList = new ObservableCollection<BreadcrumbActionItem>();
        }

        /// <summary>
        /// To prepare the DataStore to start processing into the view
        /// </summary>
        public void Initialize()
        {
            _navigationFrame = _layoutHelper.GetPluginPresenter();
            _navigationFrame.Navigating += Navigating;
            _navigationFrame.Navigated += UpdateBreadcrumbs;
            // Every completed frame navigation notifies listeners that the panel size may have
            // changed.
            _navigationFrame.Navigated += (obj, args) =>
            {
                OnContentPanelResized?.Invoke(this, null);
            } ;
           
        }

        /// <summary>
        /// The delegate may veto the navigation. The content panel is laid out only for navigations
        /// that go ahead.
        /// </summary>
        private void Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (QueryCancelNavigationDelegate != null)
                e.Cancel = QueryCancelNavigationDelegate(e.Content, e.NavigationMode);
            
            if (!e.Cancel)
            {
                _layoutHelper.LayoutContentPanel(sender, e);
            }
        }

        /// <summary>
        /// Method that is called once the breadcrumb need to be updated with the default BreadCrumb Items.
        /// This is called only once to populate the Breadcrumb with the Hub Category Items.
        /// </summary>>
        private void PopluateHubCategories()
        {
            // Runs once. Hub plugins recomposed into _initHubCategories afterwards are not added
            // to _hubCategories.
            if (!_bHubCategoriesPopluated)
            {
                foreach (Lazy<IPlugin, IPluginMetadata> plugin in _initHubCategories)
                {
                    AddHubPlugin(plugin.Metadata.CategoryKey, plugin);
                }
                _bHubCategoriesPopluated = true;
            }
        }

        /// <summary>
        /// Method to add a Hub plugin to the navigation
        /// </summary>
        /// <param name="categoryKey">The active categoryKey for which the plugin has to be added. For Example "Hub1" where Hub1 is the root element in the breadcrumb</param>
        /// <param name="plugin">The IPlugin instance which needs to be passed</param>
        public void AddHubPlugin(string categoryKey, Lazy<IPlugin,IPluginMetadata> plugin)
        {
            // The first plugin registered for a category key wins, and later duplicates are
            // ignored.
            if (!_hubCategories.ContainsKey(categoryKey))
            {
                _hubCategories.Add(categoryKey, plugin);
            }
        }

        /// <summary>
        /// Method to set the content pannel size to the given shell state.
        /// </summary>
        /// <param name="panelSize">Panel size enum</param>
        public void SetContentPanelSize(ShellState panelSize)
        {
            AnimateToContentWidth(panelSize);
            OnContentPanelResized?.Invoke(this, null);
        }

        /// <summary>
        /// Method to check weather the content pannel visible state.
        /// </summary>
        /// <returns>True if visible else False</returns>
        public bool IsContentPanelVisible()
        {
            // The panel counts as visible only while its width is above zero.
            return _layoutHelper.ContentWindowSize > 0f;
        }

        /// <summary>
        /// Method to set the position of mainwindow to the previously saved position.
        /// </summary>
        public void SetDefaultWindowLocation()
        {
            _layoutHelper.SetMainWindowLocation();
        }

        /// <summary>
        /// Event called once the navigation is updated. This function will update the breadcrumb based on the navigation item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateBreadcrumbs(object sender, NavigationEventArgs e)
        {
            var plugin = e.Content as IPlugin;
            if (plugin != null)
            {
                // While anyone subscribes to AltNavigateBack, frame navigations to a plugin hand
                // control to the shell. Breadcrumbs are not rebuilt and _currentView is not
                // updated.
                if (AltNavigateBack != null)
                {
                    AltNavigateBack(this, e);
                    return;
                }
                CreateBreadcrumbs(plugin);
                // Frame-driven navigations, such as back and forward, update the current view here
                // rather than in NavigateToView.
                _currentView = plugin.GetUIView();
            }
        }

        /// <summary>
        /// Events to handle the switching of the actual plugin in navigation
        /// </summary>
        /// <param name="plugin"></param>
        public void NavigateTo(Lazy<IPlugin> plugin)
        {
            try
            {   
                // Close the current window in the plugin if it is open
                IWebBrowserControl web = _currentPlugin as IWebBrowserControl;
                if (web != null)
                    web.HideWindow();

                // _currentPlugin is assigned after NavigateToView so that the comparison there
                // still sees the outgoing plugin. If GetUIView throws, the current plugin is left
                // unchanged.
                NavigateToView(plugin.Value.GetUIView());
                _currentPlugin = plugin.Value;
            }
            catch (Exception ex)
            {
                _logger.Log("Failed to get plugin instance", Category.Exception, Priority.High);
                _logger.Log(ex.Message, Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Events to handle generic OfferService Events in navigation
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="data"></param>
        public void NavigateTo(IPlugin plugin, object data = null)
        {
            try
            {
                // Close the current window in the plugin if it is open
                if (_currentPlugin != null)
                {
                    IWebBrowserControl web = _currentPlugin as IWebBrowserControl;
                    if (web != null)
                        web.HideWindow();
                }

                // Set plugin data
                plugin.SetData(data);
                // set Navigation width
                AnimateToContentWidth(plugin.RequestedSize);
                // Navigate to Plugin
                NavigateToView(plugin.GetUIView());
                // Add breadcrumbs
                CreateBreadcrumbs(plugin);
            }
            catch (Exception ex)
            {
                _logger.Log("Failed to get plugin instance", Category.Exception, Priority.High);
                _logger.Log(ex.Message, Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Stores the plugin and item, then navigates at once. The navItem is kept in
        /// _navigationItem only.
        /// </summary>
        public void NavigateTo(Lazy<IPlugin, IPluginMetadata> plugin, NavItem navItem)
        {
            //store the plugin and data
            _navigationPlugin = plugin;
            _navigationItem = navItem;

            PostAnimationNavigation();
        }

        private void PostAnimationNavigation()
        {
            // Navigate to Plugin using navigation frame
            NavigateTo(_navigationPlugin);
        }

        /// <summary>
        ///  Function to get the breadcrumbs and return the navigation item
        /// </summary>
        /// <param name="plugin"></param>
        /// <returns></returns>
        private NavItem GetBreadcrumbs(IPlugin plugin)
        {
            NavItem navigation = new NavItem();
            var resource = (string)_localizationService.GetLocalizedResource(Res.ResourceFileName, plugin.GetTitle());

            // A lookup result that still contains the raw title is treated as a missing
            // translation, and the raw title is shown instead.
            if (resource.Contains(plugin.GetTitle()))
                resource = plugin.GetTitle();
            navigation.ViewTitle = resource;
            navigation.PluginValue = plugin;
         
                // Level 3 here and below
                if (plugin.GetParent() != null)
                {
                    // Set parent
                    navigation.ParentPlugin = plugin.GetParent().ParentPlugin;

                    // Get parent navItems
                    NavItem parentItem = GetBreadcrumbs(navigation.ParentPlugin.Value);

                    // Assign navigation view
                    parentItem.PluginValue = navigation.ParentPlugin.Value;

                    // Assign parent
                    navigation.Parent = parentItem;
                }
                // Level 2
                else if (plugin.HubKey != null && _hubCategories.ContainsKey(plugin.HubKey)) 
                {
                    navigation.ParentPlugin = _hubCategories[plugin.HubKey];

                    //Hub1 -> Hub1 should not be added
                    if (!navigation.ParentPlugin.Value.Equals(plugin))
                    {
                        NavItem hubCatNav = new NavItem();
                        hubCatNav.ViewTitle = (string)_localizationService.GetLocalizedResource(Resources.ResourceFileName, navigation.ParentPlugin.Metadata.CategoryKey);

                        //To handle duplication of Root BreadCrumb
                        if (!hubCatNav.ViewTitle.Equals(navigation.ViewTitle))
                        {
                            navigation.Parent = hubCatNav;
                            hubCatNav.PluginValue = navigation.ParentPlugin.Value;

                            var breadcrumbParent = new BreadcrumbActionItem();
                            breadcrumbParent.BreadCrumbItem = hubCatNav;
                            // The hub entry is added before the leaf entry below, which keeps
                            // root-first order at level 2.
                            _breadcrumbList.Add(breadcrumbParent);
                        }
                            
                    }
                }

            
            BreadcrumbActionItem breadcrumbItem = new BreadcrumbActionItem();
            breadcrumbItem.BreadCrumbItem = navigation;
            _breadcrumbList.Add(breadcrumbItem);

            return navigation;
        }

        /// <summary>
        /// Function to create breadcrumbs
        /// </summary>
        /// <param name="plugin"></param>
        private void CreateBreadcrumbs(IPlugin plugin)
        {
            // Re-entrancy guard. Hiding or showing a browser window below can raise another
            // navigation that calls back in here, and that nested call is ignored until the flag
            // is cleared at the end.
            if (_bBreadcrumbsInProgress)
                return;
            _bBreadcrumbsInProgress = true;
            try
            {
            // Populate categories if not populated
            PopluateHubCategories();
            // Clear datastore
            _breadcrumbList.Clear();

            // Update breadcrumbs
            GetBreadcrumbs(plugin);

            // The last crumb is marked as the current page, and the first has no leading
            // separator. A single crumb gets both.
            if (_breadcrumbList.Count >= 1)
            {
                _breadcrumbList[_breadcrumbList.Count - 1].IsLastItem = true;
                _breadcrumbList[0].ShowSeparator = false;
            }

            // Event trigger
            if (OnNavigated != null)
                OnNavigated(_breadcrumbList);

            // Close the current window in the plugin if it is open
            if (_currentPlugin != null)
            {
                IWebBrowserControl web = _currentPlugin as IWebBrowserControl;
                if (web != null)
                    web.HideWindow();
            }

            // Check for plugin switching will occur on possible supporting plugin
            if (plugin.SwitchPluginOnCreateBreadcrumb)
                _currentPlugin = plugin;

            // Open the window of the plugin is switched to it
            if (_currentPlugin != null)
            {
                IWebBrowserControl web = _currentPlugin as IWebBrowserControl;
                if (web != null)
                    web.VisibleWindow();
            }
            }
            finally
            {
                _bBreadcrumbsInProgress = false;
            }
        }

        /// <summary>
        /// Function to navigate to the view passed in parameter. Navigate internally handle new view instanse
        /// </summary>
        /// <param name="view"></param>
        public void NavigateToView(UIElement view)
        {
            bool navigate = false;
            
            // With no current plugin there is nothing to compare against, so the first view always
            // navigates.
            if (_currentPlugin == null)
            {
                navigate = true;
            }
            else
            {
                var currentPage = _currentPlugin as Page;
                var newPage = view as Page;
                var frameCurrentPage = _currentView as Page;

                // Pages are compared by title, then by type string, then against the page actually
                // shown in the frame. Any difference navigates, and the frame check catches a
                // frame moved by back or forward.
                if (currentPage != null && newPage != null)
                {
                    //if both pages have titles and the titles differ
                    if (currentPage.Title != null && newPage.Title != null && !newPage.Title.Equals(currentPage.Title))
                        navigate = true;
                    //if the view has changed
                    else if (!currentPage.ToString().Equals(newPage.ToString()))
                        navigate = true;
                    //if the frame page has changed
                    else if (frameCurrentPage != null && !frameCurrentPage.ToString().Equals(newPage.ToString()))
                        navigate = true;
                }
                //if the plugin view has already changed, navigate to the new plugin view
                else
                {
                    var currentPlugin = _currentPlugin;
                    var newPlugin = view as IPlugin;
                    if (currentPlugin != null && newPlugin != null)
                    {
                        if (!currentPlugin.GetTitle().Equals(newPlugin.GetTitle()))
                            navigate = true;
                        else if (!currentPlugin.ToString().Equals(newPlugin.ToString()))
                            navigate = true;
                    }
                }
            }
            
            if (navigate)
            {
                _navigationFrame.Navigate(view);
                _currentView = view;
            }
            else
            {
                // Same view already shown, so the frame is not reloaded and only the panel width
                // is reset.
                AnimateToContentWidth(_currentPlugin.RequestedSize);
            }

            // Event trigger
            OnContentPanelResized?.Invoke(this, null);
        }

        public IPlugin GetCurrentPlugin()
        {
            return _currentPlugin;
        }

        public UIElement GetCurrentView()
        {
            return _currentView;
        }

        public void SaveCurrentPluginState()
        {
            // Hides the browser window before saving, so it does not float over whatever is shown
            // while the state is saved.
            if (_currentView != null)
            {
                // Close the current window in the plugin if it is open
                IWebBrowserControl web = _currentPlugin as IWebBrowserControl;
                if (web != null)
                    web.HideWindow();
            }

            // Set the variables as saved
            _savedView = _currentView;
            IPlugin plugin = _currentView as IPlugin;
            // A current view that is not an IPlugin is restored at Mini size.
            _shellstate = (plugin != null) ? plugin.RequestedSize : ShellState.Mini;
        }

        public void RestorePluginState()
        {
            // Verify if it is set or not
            if (_savedView != null)
            {
                // Returns before the reset below, so a saved view that is no longer the current
                // view stays saved until a later restore finds it current again.
                if (_currentView != _savedView)
                    return;
                // Open the window of the plugin is switched to it
                IWebBrowserControl web = _savedView as IWebBrowserControl;
                if (web != null)
                    web.VisibleWindow();
            
                AnimateToContentWidth(_shellstate);

                // Event trigger
                OnContentPanelResized?.Invoke(this, null);
            }

            // Reset the saved variables
            _savedView = null;
        }

        #region Animation
        /// <summary>
        /// Animates the Width of the Content Panel to the given state.
        /// </summary>
        /// <param name="state">The FullSize required for the Content Panel.</param>
        private void AnimateToContentWidth(ShellState state)
        {
            _layoutHelper.AnimateToContentWidth(state);
        }
        #endregion // Animation

        #region Navigation

        public bool CanNavigateBack()
        {
            // False before Initialize has set up the frame.
            return _navigationFrame != null && _navigationFrame.CanGoBack;
        }

        public bool CanNavigateForward()
        {
            return _navigationFrame != null && _navigationFrame.CanGoForward;
        }

        public void NavigateBack()
        {
            // The caller should check CanNavigateBack first; this calls the frame without
            // checking.
            _navigationFrame.GoBack();
        }

        public void NavigateForward()
        {
            _navigationFrame.GoForward();
        }

        #endregion // Navigation
        /// <summary>
        /// Returns the live dictionary, so changes made by the caller affect breadcrumb lookup.
        /// </summary>
        public Dictionary<string, Lazy<IPlugin,IPluginMetadata>> GetHubPlugins()
        {
            return _hubCategories;
        }
    }
}
