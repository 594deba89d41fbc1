/*
 * Hosts an embedded web browser as a full-shell navigation page for the manual menu entry. The URL
 * is assigned through the URL property. SetData then works out the web content type and the view
 * model's grid height from it, and NavigateToView shows the browser before navigating the shell
 * here. On the first Page_Loaded the browser is placed over WebBorder and given the URL and
 * content type, so URL and SetData must run before that first load. VisibleWindow and HideWindow
 * toggle that same browser and do nothing until it has been fetched.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using System.Windows;
using System.CodeDom.Compiler;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.App.AppCore;

namespace ContactAndSupportPL.View
{
    [Export]
	[PluginExportAttribute("PELVOVANManualView","09.H_NavBar_A","01.3.1_MenuOption_3", PluginType.View, "PELVOVANManualView", 100, "ABOUT_PELVOVAN", "", "")]
	[PartCreationPolicy(CreationPolicy.Shared)]
    public partial class PELVOVANManualView : Page, IPlugin, IWebBrowserControl
    {
        #region Fields and Props
        /// <summary>
        /// SetData checks the URL for this text after lowercasing it, so the match ignores case.
        /// </summary>
        private const string LOCALHOST = "localhost";
        private readonly ILocalizationService _localizationService;
        private readonly INavigationManager _navigationManager;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private string _url = string.Empty;
        /// <summary>
        /// Created with the page and set as DataContext in the constructor, so SetData's grid
        /// height writes go to the bound view model.
        /// </summary>
        private PELVOVANManualViewModel _vmViewModel = new PELVOVANManualViewModel();

        /// <summary>
        /// Starts as online content; SetData may switch it to local-host content, and no shown code
        /// switches it back.
        /// </summary>
        private WebContentsType _webContentType = WebContentsType.OnlineWebContents;
        private IEmbeddedWebBrowser _embeddedWB = null;

        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Set by the first Page_Loaded, so later Loaded events neither re-place the browser nor
        /// give it the URL again.
        /// </summary>
        private bool _hasLoaded = false;
        #endregion

        #region Constructor
        [ImportingConstructor]
        public PELVOVANManualView(INavigationManager navigationManager, ILocalizationService localizationService)
        {
            this.InitializeComponent();
            _navigationManager = navigationManager;
            _localizationService = localizationService;
            this.DataContext = _vmViewModel;
        }
        #endregion

        #region implement IPlugine
        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("PELVOVANManualView", "01.3.1_MenuOption_3");
        }

        /// <summary>
        /// Returns null until SetParent has supplied a parent; reading Value on the Lazy creates
        /// the parent plugin on first access so its title can be read.
        /// </summary>
        public NavItem GetParent()
        {
            if (this._parentPlugin != null)
            {
                return new NavItem()
                {
                    ViewTitle = this._parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = this._parentPlugin,
                };
            }

            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// The argument is ignored and the work is based on _url. For example, a URL containing
        /// "LocalHost" switches to local-host content, and since that is not DataTravelFmin content
        /// the grid height becomes 36.
        /// </summary>
        public void SetData(object data)
        {
            if (_url.ToLowerInvariant().Contains(LOCALHOST))
            {
                _webContentType = WebContentsType.LocalHostWebContents;
            }

            if (_webContentType == WebContentsType.DataTravelFminWebContents)
            {
                _vmViewModel.dGridHeight = 66;
            }
            else
            {
                _vmViewModel.dGridHeight = 36;
            }
        }

        /// <summary>
        /// Fetches _embeddedWB if the page has not loaded yet; Page_Loaded keeps that instance.
        /// </summary>
        public void NavigateToView()
        {
            if (null == _embeddedWB)
            {
                _embeddedWB = ApplicationService.GetInstanceOf<IEmbeddedWebBrowser>();
            }

            //Show the window first to make
            _embeddedWB.VisibleWBWindow();
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.FullShell; }
        }

        public string HubKey { get { return "02.00_MenuItem_5"; } }
        public string HelpFilePath { get { return string.Empty; } }
        public int HelpFileIndex { get { return 30200; } }
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        #endregion

        #region Extensibility
        /// <summary>
        /// Does nothing until NavigateToView or Page_Loaded has fetched the browser.
        /// </summary>
        public void VisibleWindow()
        {
            if (null != _embeddedWB)
            {
                _embeddedWB.VisibleWBWindow();
            }
        }

        public void HideWindow()
        {
            if (null != _embeddedWB)
            {
                _embeddedWB.HideWBWindow();
            }
        }
        #endregion

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //Ensure page does not get loaded as generated from code
            //only when page is physically loaded
            if (!_hasLoaded)
            {
                if (null == _embeddedWB)
                {
                    _embeddedWB = ApplicationService.GetInstanceOf<IEmbeddedWebBrowser>();
                }
                
                // The browser is placed against WebBorder and then given the URL and content type
                // as they stand at this first load.
                _embeddedWB.GetPlacement((FrameworkElement)WebBorder);
                _embeddedWB.SetTargetURL(_url, _webContentType);
                _hasLoaded = true;
            }
        }
    }
}
