/*
 * Shows the tips and tricks page as a child plugin that shares the message view model, with a new
 * instance built for each import from the injected navigation and localization services. When the
 * page becomes visible, it writes its own localized title into the view model's FilterPluginTitle.
 * Every hyperlink URI is handed to the view model's OnLinkNav on the dispatcher. NavigateToView
 * records a metrics item and then asks the navigation manager to show this page.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MessagePL.ViewModel;
using MiteVel.Common.API;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;

namespace MessagePL.View
{
    [PluginExport("TipsAndTricksView", "09.03_PageTitle_C", null, PluginType.Child, "TipsAndTricks", 30, "TipsAndTricks", "", "")]
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TipsAndTricksView : Page, IPlugin
    {
        private readonly INavigationManager _navigationManager;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private PlugInFilter _filter;
        private MessageViewModel _viewModel;
        private readonly ILocalizationService _localizationService;

        [Import]
        public MessageViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }

        [ImportingConstructor]
        public TipsAndTricksView(INavigationManager navigationManager, ILocalizationService localizationService)
        {
            InitializeComponent();

            _navigationManager = navigationManager;
            _localizationService = localizationService;

            IsVisibleChanged += PluginVisibleChanged;
        }

        private void PluginVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Only a MessageViewModel DataContext is updated; any other context makes the
                // visibility change do nothing.
                var msgVM = DataContext as MessageViewModel;
                if (msgVM != null)
                    msgVM.FilterPluginTitle = this.GetTitle();
            }
        }

        public void OnHyperlinkClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // A source that is not a Hyperlink makes the cast throw. A null NavigateUri returns
            // without marking the event handled.
            Uri uri = ((System.Windows.Documents.Hyperlink)e.OriginalSource).NavigateUri;

            if (uri == null)
                return;

            string navigateTo = uri.ToString();
            // Unlike the main message page, no URI gets special handling here, so every link goes
            // to the view model.
            HandleClick(uri.ToString());

            e.Handled = true;
        }

        private void HandleClick(string Uri)
        {
            var vm = DataContext as MessageViewModel;
            if (vm != null)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    vm.OnLinkNav(Uri);
                }), null);
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("Message", "09.03_PageTitle_C");
        }

        public NavItem GetParent()
        {
            if (_parentPlugin != null)
            {
                // Reading Value creates the parent plugin on first use. Parent is not assigned
                // here, so the NavItem keeps whatever default Parent it was built with.
                var parentNav = new NavItem();
                parentNav.ViewTitle = _parentPlugin.Value.GetTitle();
                parentNav.ParentPlugin = _parentPlugin;
                return parentNav;
            }
            else
            {
                // Root case
                return null;
            }
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void SetData(object data)
        {

        }

        public void NavigateToView()
        {
            // The metric is logged before navigation starts, so it is recorded even if NavigateTo
            // then throws.
            MetricsController.LogItem("AboutPELVOVAN", "HotTopics", "Click");
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Maximized; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_5"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 30400; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
    }
}
