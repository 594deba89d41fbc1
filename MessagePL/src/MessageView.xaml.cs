/*
 * Shows the main message page in the navigation shell, with a new instance built for each import
 * from the injected navigation and localization services. When the page becomes visible, it writes
 * its localized title into the view model's FilterPluginTitle. A hyperlink click either opens the
 * tips page or hands the link's URI text to the view model's OnLinkNav on the dispatcher. The
 * Loaded and SizeChanged handlers fit the third grid column into the width left by the first two.
 * The resize path also passes that width to the view model's TBWidth.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MessagePL.ViewModel;
using MiteVel.Common;
using MiteVel.Common.API;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;

namespace MessagePL.View
{
    [PluginExport("MessageContentView", "04.00_NavBar_A", null, PluginType.Main, "Message", 10, "Messages", "", "")]
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MessageView : Page, IPlugin
    {
        private readonly INavigationManager _navigationManager;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private PlugInFilter _filter;
        private MessageViewModel _viewModel;
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// Makes Page_SizeChanged skip its first call and act only on later resizes.
        /// </summary>
        private bool IsFirstLoad = true;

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
        public MessageView(INavigationManager navigationManager, ILocalizationService localizationService)
        {
            InitializeComponent();

            _navigationManager = navigationManager;
            _localizationService = localizationService;

            IsVisibleChanged += PluginVisibleChanged;

            Loaded += MessageViewLoaded;
        }

        void MessageViewLoaded(object sender, RoutedEventArgs e)
        {
            // The cap leaves a 10-unit margin. With a grid 800 wide and first columns of 200 and
            // 150, surplus is 450 and the third column's MaxWidth becomes 440. If surplus is 10 or
            // less, no cap is set.
            double surplus = msgGrid.ActualWidth;

            surplus -= msgGrid.Columns[0].ActualWidth;
            surplus -= msgGrid.Columns[1].ActualWidth;

            if(surplus - 10 > 0)
                msgGrid.Columns[2].MaxWidth = surplus - 10;
        }

        private void PluginVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Only a MessageViewModel DataContext receives the title; a null or other context
                // is ignored.
                var msgVM = DataContext as MessageViewModel;
                if (msgVM != null)
                    msgVM.FilterPluginTitle = this.GetTitle();
            }
        }

        public void OnHyperlinkClicked(object sender, RoutedEventArgs e)
        {
            // The cast assumes the event came from a Hyperlink and throws InvalidCastException
            // otherwise. A link without a NavigateUri returns early and is left unhandled.
            Uri uri = ((Hyperlink)e.OriginalSource).NavigateUri;

            if (uri == null)
                return;

            string navigateTo = uri.ToString();

            // Only the exact text TipsAndTricks opens the tips page; every other URI is passed to
            // the view model.
            switch (navigateTo)
            {
                case "TipsAndTricks":
                    // Request the Tips And Tricks Page be loaded
                    MessageModule.ShowPage<TipsAndTricksView>();
                    break;

                default:
                    HandleClick(uri.ToString());
                    break;
            }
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
            return (string)_localizationService.GetLocalizedResource("Message", "04.00_PageTitle_C");
        }

        public NavItem GetParent()
        {
            // Reading Value creates the parent plugin if it does not exist yet. With no parent
            // set, the page is treated as a root and returns null.
            if (_parentPlugin != null)
            {
                var parentNav = new NavItem();
                parentNav.ViewTitle = _parentPlugin.Value.GetTitle();
                parentNav.Parent = null;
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
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Maximized; }
        }

        public string HubKey
        {
            get { return "04.00_NavBar_A"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 20100; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsFirstLoad)
            {
                // Unlike the Loaded handler, this sets Width itself. A grid 600 wide with columns
                // of 200 and 150 gives surplus 250, so Width and TBWidth both become 240. A
                // surplus of 10 or less is used as is, without the margin.
                double surplus = msgGrid.ActualWidth;

                surplus -= msgGrid.Columns[0].ActualWidth;
                surplus -= msgGrid.Columns[1].ActualWidth;

                if (surplus - 10 > 0)
                    msgGrid.Columns[2].Width = (surplus - 10);
                else
                    msgGrid.Columns[2].Width = surplus;

                _viewModel.TBWidth = msgGrid.Columns[2].Width.Value;
            }

            IsFirstLoad = false;
        }
    }
}
