/*
 * Hosts a Windows Forms web browser control inside a WPF window and keeps that window laid over a
 * placement element of the main window, showing local, online or live content. GetPlacement
 * records the element and sizes the window to it; SetTargetURL picks the content type and starts
 * the first navigation, falling back from an online address to a file path when the local web
 * server folder holds no files. The navigation handlers keep the view model's address in step, and
 * for live content they check connection permission, probe whitelisted sites over HTTP and block
 * other sites behind a Yes/No prompt bar. The right-click menu is built once, after the first
 * navigation finishes, and drives back, forward and optical zoom through the control's ActiveX
 * interface. The default-browser button reads the registry to find an external browser and opens
 * the current page there. SetWhiteList has to be called before any live navigation, because the
 * whitelist check loops over that list.
 */
namespace EmbeddedWebBrowserPL.View
{
    using SHDocVw;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using System.Windows.Interop;
    using System.Windows.Media;
    using EmbeddedWebBrowserPL.Model;
    using Microsoft.Win32;
    using MiteVelToolkit.APIs;
    using MiteVelToolkit.App;
    using MiteVelToolkit.KnownPath;
    using MiteVelToolkit.Metrics;
    using MiteVelToolkit.PubSub;
    using MiteVelToolkit.ShowHelp;

    /// <summary>
    /// EmbeddedWebBrowser.xaml の相互作用ロジック
    /// </summary>
    [Export(typeof(IEmbeddedWebBrowser))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class EmbeddedWebBrowser : Window, IEmbeddedWebBrowser, IDisposable
    {
        /// <summary>
        /// Preset zoom percentages, one per submenu entry; DropDown_Opening marks an entry as
        /// selected only when the current zoom equals one of these exact values.
        /// </summary>
        private const int SEVENTY_FIVE_PER_ZOOM = 75;
        private const int ONE_HUNDRED_PER_ZOOM = 100;
        private const int ONE_HUNDRED_MORE_PER_ZOOM = 125;
        private const int ONE_HUNDRED_FIFTY_PER_ZOOM = 150;
        private const int TWO_HUNDRED_PER_ZOOM = 200;
        private const int FOUR_HUNDRED_PER_ZOOM = 400;
        /// <summary>
        /// Extra width in device-independent units, scaled by the DPI factor and taken off the
        /// address bar once DefaultButton has a measured width.
        /// </summary>
        private const double OPEN_WITH_BROWSER_MAXWIDTH = 9;
        /// <summary>
        /// GetDeviceCaps indices that return logical pixels per inch, horizontally and vertically.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// Appended to the web server root path; SetTargetURL looks for files in this folder to
        /// decide whether online content can be served or a local file must be used instead.
        /// </summary>
        private const string LocalHostFileName = "\\inetsrv\\";
        /// <summary>
        /// Joined between the Windows known path and the URL's local path to build the file path
        /// for the online-to-local fallback.
        /// </summary>
        private const string PelvovanManualFilePath = "\\Sony Corporation\\PELVOVAN Care\\BasicManual";

        /// <summary>
        /// Per-user registry key for the .html file association; GetDefaultBrowserPath reads it
        /// only when the http association key below yields no ProgId.
        /// </summary>
        private const string DefaultBrowserDataPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\.html\\UserChoice";
        /// <summary>
        /// Per-user registry key for the http URL association, read first when looking up the
        /// default browser.
        /// </summary>
        private const string HttpUserChoicePath = "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";
        /// <summary>
        /// Appended to the ProgId to form the class-root subkey whose default value holds the
        /// browser's launch command.
        /// </summary>
        private const string DefaultBrowserPath = "\\Shell\\open\\command";

        /// <summary>
        /// Marker images for the selected zoom entry, loaded by relative path each time the zoom
        /// submenu opens, so they resolve against the process's current directory.
        /// </summary>
        private const string ZOOM_SELECTED_IMAGE_PATH = "Assets\\circle.png";
        private const string ZOOM_SELECTED_HighContrastWhite_PATH = "Assets\\circleHighContrastWhite.png";
        private const string ZOOM_SELECTED_HighContrastBlack_PATH = "Assets\\circleHighContrastBlack.png";
        /// <summary>
        /// Step used by ZoomIn and ZoomOut; the result is clamped to MinZoomValue..MaxZoomValue, so
        /// from 100 one zoom-in gives 125 and one zoom-out gives 75.
        /// </summary>
        private const int ZoomInOutOnceLvl = 25;
        private const int MinZoomValue = 10;
        private const int MaxZoomValue = 1000;
        /// <summary>
        /// GetSysColor index of the selection highlight colour, used to tell white from black
        /// high-contrast themes.
        /// </summary>
        private const int COLOR_HIGHLIGHT = 13;

        /// <summary>
        /// Bound as the DataContext in the constructor; receives the address, title, status text
        /// and the button and address bar widths.
        /// </summary>
        private EmbeddedWebBrowserModel _viewModel = new EmbeddedWebBrowserModel();

        /// <summary>
        /// Address of the page currently shown; SetTargetURL, Navigating and Navigated overwrite
        /// it, and DefaultButton_Click and IsManagedSites read it.
        /// </summary>
        private string _currentURL = string.Empty;

        /// <summary>
        /// Set once InitContextMenu has run, so later navigations don't rebuild the menu or add
        /// duplicate handlers to it.
        /// </summary>
        private bool _initContextMenu = false;

        /// <summary>
        /// Address of the navigation in progress; IsManagedSites checks it first, and the prompt
        /// bar's Yes button opens it externally.
        /// </summary>
        private string _navigatingURL = string.Empty;

        /// <summary>
        /// Current zoom in percent, starting at 100; DropDown_Opening re-reads it from the document
        /// so steps start from the zoom actually shown.
        /// </summary>
        private int zoomCount = 100;

        /// <summary>
        /// Lets only the first GetPlacement call show and move the window at once; later layout
        /// changes go through the SizeChanged handler.
        /// </summary>
        private bool _firstMoveWindow = true;

        /// <summary>
        /// Filesystem path of the current page in Local mode; DefaultButton_Click checks it with
        /// File.Exists before handing the page to an external browser.
        /// </summary>
        private string _localCurrentUrl = string.Empty;

        /// <summary>
        /// Address first passed to SetTargetURL, kept as the second try when starting the default
        /// browser with the current address throws.
        /// </summary>
        private string _targetUrl = string.Empty;

        /** Singleton object **/
        [Import(typeof(ILaunchBrowser))]
        private ILaunchBrowser _launchBrowser;

        /// <summary>
        /// Element in the owner window whose position and size this window copies; it must be set
        /// before MoveWBWindow or OnSizeLocationChanged runs.
        /// </summary>
        private FrameworkElement _placementTarget;

        private WebContentsType _contentType;

        /// <summary>
        /// Entries matched by IsWhiteListMatch, either full http(s) URLs or bare host-and-path
        /// strings.
        /// </summary>
        private List<string> _whiteList;

        /// <summary>
        /// Right-click menu; Back sits at index 0 and Forward at index 1, which ContextMenu_Opening
        /// relies on.
        /// </summary>
        private ContextMenuStrip _rightContextMenuStrip;

        /// <summary>
        /// Zoom submenu: zoom-in at 0, zoom-out at 1, a separator at 2 and the six presets at 3 to
        /// 8; CleanImage and DropDown_Opening index into this layout.
        /// </summary>
        private ToolStripDropDownItem _toolStrip;

        /// <summary>
        /// Document captured on DocumentCompleted; InitContextMenu hooks its script error event
        /// only when it is already set.
        /// </summary>
        private HtmlDocument _htmlDocument;

        private Uri _currentUri;

        /// <summary>
        /// Counter that limits F1 handling in WebBrowserControl_PreviewKeyDown, traced there.
        /// </summary>
        private short f1KeyDown = 0;

        /// <summary>
        /// Prompt bar parts built by InitPromptBar for live content; the bar stays hidden until a
        /// navigation to a non-whitelisted site is blocked.
        /// </summary>
        private ToolBar toolBar1 = new ToolBar();

        private TextBox _textbox = new TextBox();

        private Button trueButton = new Button();

        private Button falseButton = new Button();

        [Import]
        private MiteVelToolkit.Localization.ILocalizationService _localizationService;

        /// <summary>
        /// Marker image loaded by DropDown_Opening and assigned to the preset entry that matches
        /// the current zoom.
        /// </summary>
        private System.Drawing.Image image;

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public EmbeddedWebBrowser()
        {
            InitializeComponent();
            this.Show(); // Webブラウザーコントロール要素を使用する前に1回は呼び出が必要

            // Rotation messages are delivered on the UI thread and refit the window over its
            // placement target.
            CrossModuleCommunication<RotateScreenXME>.Subscribe(this.RotateScreenEvent, DispatchThread.UIThread);

            this.DataContext = this._viewModel;
            // Turns off the control's own right-click menu so that the ContextMenuStrip set in
            // InitContextMenu is the one users see.
            this._webBrowser.IsWebBrowserContextMenuEnabled = false;
            this._webBrowser.ScriptErrorsSuppressed = false;

            // The main window becomes Owner; MoveWBWindow and OnSizeLocationChanged translate
            // coordinates relative to Owner and take its HwndSource, so this has to be in place
            // before placement.
            Window mainWindow = System.Windows.Application.Current.MainWindow;
            this.Owner = mainWindow;
        }
        #endregion

        #region Public

        //Interface method
        /// <summary>
        /// Display the window.
        /// </summary>
        public void VisibleWBWindow()
        {
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the window.
        /// </summary>
        public void HideWBWindow()
        {
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// (called once)グローバルTOC要素の大きさに更新する.
        /// </summary>
        /// <param name="placementTarget"></param>
        public void GetPlacement(FrameworkElement placementTarget)
        {
            this._placementTarget = placementTarget;
            // Every later size change of the target runs OnSizeLocationChanged, which keeps the
            // window laid over the element.
            this._placementTarget.SizeChanged += (sender, e) => { this.OnSizeLocationChanged(); };

            // The first call shows the window and positions it straight away instead of waiting
            // for a size change.
            if (this._firstMoveWindow)
            {
                this.Show();
                this.MoveWBWindow();
                this._firstMoveWindow = false;
            }
        }

        /// <summary>
        /// Set target URL.
        /// </summary>
        /// <param name="targetURL">target url</param>
        /// <param name="webContentsType">local, online or live</param>
        public void SetTargetURL(string targetURL, WebContentsType webContentsType)
        {
            // tempUri stays null and _currentUri keeps its earlier value when the address can't be
            // parsed, because the empty catch below swallows the UriFormatException.
            Uri tempUri = null;
            _targetUrl = targetURL;
            _contentType = webContentsType;
            _currentURL = targetURL;

            try
            {
                this._currentUri = new Uri(this._currentURL);
                tempUri = new Uri(targetURL); // Use Targeted url for navigate if _currentUri not available
            }
            catch { }

            // Runs with the newly stored content type, so a live target gets its prompt bar before
            // the first navigation.
            InitByContentsType();
            if (!string.IsNullOrEmpty(targetURL))
            {
                // For online content, an empty web server folder means nothing can be served
                // locally, so the URL's path is mapped onto the installed files instead.
                if (_contentType == WebContentsType.Online)
                {
                    var localht = new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.IISRoot);
                    var localCore = new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.Windows);
                   localht += LocalHostFileName;
                    var tempFilesDir = Directory.GetFiles(localht);
                    if (tempFilesDir.Length == 0)
                    {
                       var url=     tempUri.LocalPath;
                        url = url.Replace('/', '\\');
                        url = localCore + PelvovanManualFilePath + url;
                        // From here on the page is treated as Local, so the navigation handlers
                        // show a file path and DefaultButton_Click takes its file-based branch.
                        this._contentType = WebContentsType.Local;
                        this._localCurrentUrl = url;
                        this._webBrowser.Navigate(url);
                    }
                    else
                    {
                        this._webBrowser.Navigate(this._currentURL);
                    }
                }
                else
                {
                    this._webBrowser.Navigate(this._currentURL);
                }
            }
        }

        /// <summary>
        /// ホワイトリストをセットする。
        /// </summary>
        /// <param name="whiteList">ホワイトリスト</param>
        public void SetWhiteList(List<string> whiteList)
        {
            this._whiteList = whiteList;
        }

        /// <summary>
        /// Overrides Control.OnKeyDown.
        /// </summary>
        /// <param name="e">the event args</param>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // With Alt held, WPF reports the real key in SystemKey, so Alt+F4, Alt+Space and a
            // lone Alt are marked handled and don't reach the window's default handling.
            if (e.SystemKey == System.Windows.Input.Key.LeftAlt ||
                e.SystemKey == System.Windows.Input.Key.RightAlt ||
                e.SystemKey == System.Windows.Input.Key.Space ||
                e.SystemKey == System.Windows.Input.Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// WebContentsType
        /// </summary>
        private void InitByContentsType()
        {
            // Local and online pages hide the title box; any other type, live content in practice,
            // gets the prompt bar set up instead.
            if (this._contentType == WebContentsType.Local ||
                this._contentType == WebContentsType.Online)
            {
                this.TitleBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.InitPromptBar();
            }
        }

        /// <summary>
        /// preview keydown event.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">WebBrowserPreviewKeyDownEventArgs</param>
        private void WebBrowserControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Trace: the first F1 shows help and moves the counter from 0 to 1, then to 2 within
            // the same call; the next key event of any kind resets it to 0 without showing help,
            // so help opens at most on every other event.
            if (e.KeyCode == Keys.F1 && f1KeyDown == 0)
            {
                ILaunchHelp iLaunchHelp = AppCore.ApplicationService.GetInstanceOf<ILaunchHelp>();
                if (null != iLaunchHelp)
                {
                    iLaunchHelp.ShowHelp(30200);
                }

                ++f1KeyDown;
            }
            if (f1KeyDown == 1)
            {
                ++f1KeyDown;
            }
            else if (f1KeyDown == 2)
            {
                f1KeyDown = 0;
            }


            if (e.Control)
            {
                // Ctrl+O and Ctrl+L are flagged as input keys so the control takes them as
                // ordinary input rather than passing them on as command keys.
                if (e.KeyCode == Keys.O || e.KeyCode == Keys.L)
                {
                    e.IsInputKey = true;
                }
                else if (e.KeyCode == Keys.N)
                {
                    // Ctrl+N refreshes the current page, reloading it only if the cached copy has
                    // expired.
                    this._webBrowser.Refresh(WebBrowserRefreshOption.IfExpired);
                }
            }
        }

        /// <summary>
        /// Refreshes the page, reloading only expired content, when a manual-version reload message
        /// arrives.
        /// </summary>
        private void ReloadForUpdate(ReloadManualVersionXME obj)
        {
            this._webBrowser.Refresh(WebBrowserRefreshOption.IfExpired);
        }

        /// <summary>
        /// A screen rotation changes the target's screen position, so the window is moved and
        /// resized again.
        /// </summary>
        private void RotateScreenEvent(RotateScreenXME obj)
        {
            this.MoveWBWindow();
        }

        /// <summary>
        ///　右クリックメニューを初期化する.
        /// </summary>
        private void InitContextMenu()
        {
            this._rightContextMenuStrip = new ContextMenuStrip();

            // The MEF import may not have been satisfied, so the service is fetched from the
            // application service instead.
            if (_localizationService == null)
            {
                _localizationService = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.Localization.ILocalizationService>();
            }
            // Each label falls back to its resource key in square brackets when no localized
            // string is found, so a missing resource is visible in the menu instead of blank.
            var strZoom = (string)(_localizationService.GetLocalizedResource("", "09.02_Menu_2b") ?? String.Format("[{0}]", "09.02_Menu_2b"));
            var strGoBack = (string)(_localizationService.GetLocalizedResource("", "01.0_Tooltip_1a") ?? String.Format("[{0}]", "01.0_Tooltip_1a"));
            var strGoForward = (string)(_localizationService.GetLocalizedResource("", "01.0_Tooltip_2a") ?? String.Format("[{0}]", "01.0_Tooltip_2a"));
            var strZoomIn = (string)(_localizationService.GetLocalizedResource("", "09.02_Menu_2c") ?? String.Format("[{0}]", "09.02_Menu_2c"));
            var strZoomOut = (string)(_localizationService.GetLocalizedResource("", "09.02_Menu_2d") ?? String.Format("[{0}]", "09.02_Menu_2d"));
            var strZoom75Per = (string)(_localizationService.GetLocalizedResource("", "09.02_SubMenu_2d3") ?? String.Format("[{0}]", "09.02_SubMenu_2d3"));
            var strZoom100Per = (string)(_localizationService.GetLocalizedResource("", "09.02_SubMenu_2d4") ?? String.Format("[{0}]", "09.02_SubMenu_2d4"));
            var strZoom125Per = (string)(_localizationService.GetLocalizedResource("", "09.02_SubMenu_2d5") ?? String.Format("[{0}]", "09.02_SubMenu_2d5"));
            var strZoom150Per = (string)(_localizationService.GetLocalizedResource("", "09.02_SubMenu_2d6") ?? String.Format("[{0}]", "09.02_SubMenu_2d6"));
            var strZoom200Per = (string)(_localizationService.GetLocalizedResource("", "09.02_SubMenu_2d7") ?? String.Format("[{0}]", "09.02_SubMenu_2d7"));
            var strZoom400Per = (string)(_localizationService.GetLocalizedResource("", "09.02_SubMenu_2d8") ?? String.Format("[{0}]", "09.02_SubMenu_2d8"));

            // Back and Forward must stay the first two items, since ContextMenu_Opening enables
            // them by index 0 and 1.
            this._rightContextMenuStrip.Items.Add(strGoBack, null, new EventHandler(this.CM_GoBack));
            this._rightContextMenuStrip.Items.Add(strGoForward, null, new EventHandler(this.CM_GoForward));

            // Refresh and Stop are added only for live content, after Back and Forward, so the
            // indices above are unaffected.
            if(this._contentType == WebContentsType.Live)
            {
                this._rightContextMenuStrip.Items.Add("Refresh", null, new EventHandler(this.CM_Refresh));
                this._rightContextMenuStrip.Items.Add("Stop", null, new EventHandler(this.CM_Stop));
            }
            this._rightContextMenuStrip.Items.Add("-");
            // Adding a plain string returns a menu item that can hold a dropdown, and the cast
            // gives access to its DropDownItems.
            this._toolStrip = (ToolStripDropDownItem)this._rightContextMenuStrip.Items.Add(strZoom.ToString());
            // The order of these additions fixes the indices that DropDown_Opening and CleanImage
            // use; inserting an entry here means shifting those indices too.
            this._toolStrip.DropDownItems.Add(strZoomIn, null, new EventHandler(this.ZoomIn));
            this._toolStrip.DropDownItems.Add(strZoomOut, null, new EventHandler(this.ZoomOut));
            this._toolStrip.DropDownItems.Add("-");
            this._toolStrip.DropDownItems.Add(strZoom75Per, null, new EventHandler(this.SeventyFivePerZoom));
            this._toolStrip.DropDownItems.Add(strZoom100Per, null, new EventHandler(this.OneHundredPerZoom));
            this._toolStrip.DropDownItems.Add(strZoom125Per, null, new EventHandler(this.OneHundredMorePerZoom));
            this._toolStrip.DropDownItems.Add(strZoom150Per, null, new EventHandler(this.OneHundredHalfPerZoom));
            this._toolStrip.DropDownItems.Add(strZoom200Per, null, new EventHandler(this.TwoHundredPerZoom));
            this._toolStrip.DropDownItems.Add(strZoom400Per, null, new EventHandler(this.FourHundredPerZoom));

            this._rightContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenu_Opening);
            this._toolStrip.DropDownOpening += new EventHandler(this.DropDown_Opening);

            // If error is occurred within the self-diagnosis html, error notified is prohibited
            if (null != this._htmlDocument)
            {
                // Only the document present when the menu is built gets this handler; documents
                // loaded later are not hooked here.
                this._htmlDocument.Window.Error += new HtmlElementErrorEventHandler(this.Window_Error);
            }

            // When the OS version string compares below "6.2", the menu uses Professional render
            // mode with the custom high-contrast renderer.
            string wpfOsVer = System.Environment.OSVersion.Version.ToString();
            if (0 > string.Compare(wpfOsVer, "6.2"))
            {
                EmbeddedWebBrowserPL.Model.RendererForHighContrast rendererForHighContrast = new EmbeddedWebBrowserPL.Model.RendererForHighContrast();
                this._rightContextMenuStrip.RenderMode = ToolStripRenderMode.Professional;
                this._rightContextMenuStrip.Renderer = rendererForHighContrast;
            }

            // Set
            this._webBrowser.ContextMenuStrip = this._rightContextMenuStrip;

            // Inited
            this._initContextMenu = true;
        }

        void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            // Prohibit error dialog showing
            e.Handled = true;
        }

        /// <summary>
        /// Call back for sub menu of context menu. Set zoom level to browser view.
        /// </summary>
        /// <param name="zoom">zoom level</param>
        private void Zoom(int zoom)
        {
            // Zoom is applied through the ActiveX IWebBrowser2 interface, because the managed
            // wrapper has no zoom setting.
            IWebBrowser2 browser2 = (IWebBrowser2)this.WebBrowserControl.ActiveXInstance;
            // ExecWB takes its arguments as ref object, so the percentage is boxed and a zero
            // pointer is passed as the output argument.
            object intZoomValue = zoom;
            object objZoomParam = IntPtr.Zero;

            // Optical zoom with the don't-prompt option applies the percentage directly without
            // showing a dialog.
            browser2.ExecWB(OLECMDID.OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref intZoomValue, ref objZoomParam);
        }

        private void ZoomIn(object sender, EventArgs e)
        {
            // Example: 990 plus 25 gives 1015, which is clamped to 1000. When zoomCount is 0, as
            // GetCurrentZoom leaves it when no document exists, no step is applied and 0 is passed
            // on.
            if (0 < this.zoomCount)
            {
                this.zoomCount += ZoomInOutOnceLvl;
                if (this.zoomCount > MaxZoomValue)
                {
                    this.zoomCount = MaxZoomValue;
                }
            }

            this.Zoom(this.zoomCount);
        }

        private void ZoomOut(object sender, EventArgs e)
        {
            // Example: 25 minus 25 gives 0, which is raised to 10; 10 minus 25 gives -15, which
            // also ends at 10.
            if (0 < this.zoomCount )
            {
                this.zoomCount -= ZoomInOutOnceLvl;
                if (this.zoomCount < MinZoomValue)
                {
                    this.zoomCount = MinZoomValue;
                }
            }

            this.Zoom(this.zoomCount);
        }

        /// <summary>
        /// Call back for sub menu of context menu. 75% zoom.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void SeventyFivePerZoom(object sender, EventArgs e)
        {
            this.zoomCount = SEVENTY_FIVE_PER_ZOOM;
            this.Zoom(this.zoomCount);
        }

        /// <summary>
        /// Call back for sub menu of context menu. 100% zoom.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void OneHundredPerZoom(object sender, EventArgs e)
        {
            this.zoomCount = ONE_HUNDRED_PER_ZOOM;
            this.Zoom(this.zoomCount);
        }

        /// <summary>
        /// Call back for sub menu of context menu. 125% zoom.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void OneHundredMorePerZoom(object sender, EventArgs e)
        {
            this.zoomCount = ONE_HUNDRED_MORE_PER_ZOOM;
            this.Zoom(this.zoomCount);
        }

        /// <summary>
        /// Call back for sub menu of context menu. 150% zoom.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void OneHundredHalfPerZoom(object sender, EventArgs e)
        {
            this.zoomCount = ONE_HUNDRED_FIFTY_PER_ZOOM;
            this.Zoom(this.zoomCount);
        }

        /// <summary>
        /// Call back for sub menu of context menu. 200% zoom.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void TwoHundredPerZoom(object sender, EventArgs e)
        {
            this.zoomCount = TWO_HUNDRED_PER_ZOOM;
            this.Zoom(this.zoomCount);
        }

        /// <summary>
        /// Call back for sub menu of context menu. 400 zoom.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void FourHundredPerZoom(object sender, EventArgs e)
        {
            this.zoomCount = FOUR_HUNDRED_PER_ZOOM;
            this.Zoom(this.zoomCount);
        }

        /// <summary>
        /// Call back for GoBack.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void CM_GoBack(object sender, EventArgs e)
        {
            this._webBrowser.GoBack();
        }

        /// <summary>
        /// Call back for GoForward.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void CM_GoForward(object sender, EventArgs e)
        {
            this._webBrowser.GoForward();
        }

        /// <summary>
        /// Call back for Refresh.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void CM_Refresh(object sender, EventArgs e)
        {
            this._webBrowser.Refresh();
        }

        /// <summary>
        /// Call back for Stop.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void CM_Stop(object sender, EventArgs e)
        {
            this._webBrowser.Stop();
        }

        /// <summary>
        /// Call back for ContextMenu Opening.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back and Forward are enabled or greyed out to match the control's history each time
            // the menu opens.
            if (this._webBrowser.CanGoBack)
            {
                this._rightContextMenuStrip.Items[0].Enabled = true;
            }
            else
            {
                this._rightContextMenuStrip.Items[0].Enabled = false;
            }

            if (this._webBrowser.CanGoForward)
            {
                this._rightContextMenuStrip.Items[1].Enabled = true;
            }
            else
            {
                this._rightContextMenuStrip.Items[1].Enabled = false;
            }

            // The menu always opens; nothing in this handler cancels it.
            e.Cancel = false;
        }

        /// <summary>
        /// ハイコントラストの白黒画面のスイッチを判定
        /// </summary>
        /// <returns></returns>
        private bool IsInHighContrastWhiteMode()
        {
            bool isInHighContrastWhiteMode = false;

            // GetSysColor returns a COLORREF, and FromArgb(int) reads it with an alpha of 0, so
            // pure black becomes ARGB 0,0,0,0 and matches objWhite. Any other highlight colour
            // returns false.
            uint highlightedForegroundCode = EmbeddedWebBrowser.GetSysColor(COLOR_HIGHLIGHT);
            System.Drawing.Color objWhite = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            System.Drawing.Color objTempClr = System.Drawing.Color.FromArgb((int)highlightedForegroundCode);

            if (objWhite == objTempClr)
            {
                isInHighContrastWhiteMode = true;
            }

            return isInHighContrastWhiteMode;
        }

        /// <summary>
        /// Call back for DropDownItem Opening.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void DropDown_Opening(object sender, EventArgs e)
        {
            try
            {
                string wpfOsVer = System.Environment.OSVersion.Version.ToString();
                // In high contrast on an OS version string below "6.2", the marker matches the
                // theme: the white-theme image when the highlight colour is black, otherwise the
                // black-theme image.
                if (SystemInformation.HighContrast && (0 > string.Compare(wpfOsVer, "6.2")))
                {
                    if (IsInHighContrastWhiteMode())
                    {
                        // The file is read fresh on every opening; a missing or unreadable file
                        // throws into the empty catch at the end, so the submenu opens with no
                        // marker.
                        image = System.Drawing.Image.FromFile(ZOOM_SELECTED_HighContrastWhite_PATH);
                    }
                    else
                    {
                        image = System.Drawing.Image.FromFile(ZOOM_SELECTED_HighContrastBlack_PATH);
                    }
                }
                else
                {
                    /* Set the selected image */
                    image = System.Drawing.Image.FromFile(ZOOM_SELECTED_IMAGE_PATH);
                }

                // All old markers are cleared first, so at most one preset shows as selected.
                this.CleanImage();

                int tmpZoomCount = 0;
                // zoomCount is resynced from the document so that ZoomIn and ZoomOut step from the
                // zoom actually shown, not from the last menu choice.
                this.GetCurrentZoom(out tmpZoomCount);
                this.zoomCount = tmpZoomCount;

                if (null != image)
                {
                    // Only exact preset values get a marker. Example: a document DPI of 120 gives
                    // 125 and marks index 5, while 175 marks nothing.
                    switch (this.zoomCount)
                    {
                        case SEVENTY_FIVE_PER_ZOOM:
                            this._toolStrip.DropDownItems[3].Image = this.image;
                            break;

                        case ONE_HUNDRED_PER_ZOOM:
                            this._toolStrip.DropDownItems[4].Image = this.image;
                            break;

                        case ONE_HUNDRED_MORE_PER_ZOOM:
                            this._toolStrip.DropDownItems[5].Image = this.image;
                            break;

                        case ONE_HUNDRED_FIFTY_PER_ZOOM:
                            this._toolStrip.DropDownItems[6].Image = this.image;
                            break;

                        case TWO_HUNDRED_PER_ZOOM:
                            this._toolStrip.DropDownItems[7].Image = this.image;
                            break;

                        case FOUR_HUNDRED_PER_ZOOM:
                            this._toolStrip.DropDownItems[8].Image = this.image;
                            break;
                    }
                }
            }

            catch
            {
            }
        }

        /// <summary>
        /// Clean the selected image
        /// </summary>
        private void CleanImage()
        {
            // Starts at index 3, which skips zoom-in, zoom-out and the separator and clears the
            // six presets.
            int toolcount = this._toolStrip.DropDownItems.Count;
            for (int currentIndex = 3; currentIndex < toolcount; currentIndex++)
            {
                this._toolStrip.DropDownItems[currentIndex].Image = null;
            }
        }

        /// <summary>
        ///　現在表示されているZoomRateを取得する.
        /// </summary>
        /// <param name="zoomValue"> out zoomRate by current display</param>
        private void GetCurrentZoom(out int zoomValue)
        {
            // Returns 0 when there is no document, window or screen object, and callers then treat
            // 0 as the zoom.
            int currentState = 0;
            if (null != this._webBrowser.Document)
            {
                mshtml.IHTMLWindow2 windows2 = (mshtml.IHTMLWindow2)this._webBrowser.Document.Window.DomWindow;
                if (null != windows2)
                {
                    mshtml.IHTMLScreen2 screen2 = (mshtml.IHTMLScreen2)windows2.screen;
                    if (null != screen2)
                    {
                        // 96 DPI counts as 100 percent, and integer division truncates. Example:
                        // 144 * 100 / 96 = 150; 100 * 100 / 96 = 104.
                        currentState = screen2.deviceXDPI * ONE_HUNDRED_PER_ZOOM / 96;
                    }
                }
            }

            zoomValue = currentState;
        }

        /// <summary>
        /// Prompt bar.
        /// </summary>
        private void InitPromptBar()
        {
            // Fixed pixel positions and a fixed text width; the bar is docked at the top of the
            // browser control and starts hidden.
            this.toolBar1.AutoSize = true;
            this.toolBar1.Dock = DockStyle.Top;
            this._textbox.Text = "name";
            this._textbox.Height = 20;
            this._textbox.Width = 850;
            this._textbox.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            System.Drawing.Point textPoint = new System.Drawing.Point(10, 15);
            System.Drawing.Point trueButtonPoint = new System.Drawing.Point(920, 10);
            System.Drawing.Point falseButtomPoint = new System.Drawing.Point(1020, 10);
            this._textbox.Location = textPoint;
            this._textbox.ReadOnly = true;
            this._textbox.BorderStyle = BorderStyle.None;
            this.trueButton.Location = trueButtonPoint;
            this.falseButton.Location = falseButtomPoint;
            this.trueButton.Text = "Yes";
            this.falseButton.Text = "No";
            this.trueButton.FlatStyle = FlatStyle.System;
            this.falseButton.FlatStyle = FlatStyle.System;
            this.trueButton.Click += TrueButton_Click;
            this.falseButton.Click += FalseButton_Click;
            this.toolBar1.Controls.Add(this._textbox);
            this.toolBar1.Controls.Add(this.trueButton);
            this.toolBar1.Controls.Add(this.falseButton);
            // The bar is a child of the browser control, so it sits over the top of the page
            // instead of taking space in the WPF layout.
            this._webBrowser.Controls.Add(this.toolBar1);
            this.toolBar1.Visible = false;
        }

        /// <summary>
        ///　Prompt bar TrueButton click.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void TrueButton_Click(object sender, EventArgs e)
        {
            // The MEF import may be null, so the launcher is fetched from the application service
            // before use.
            if (null == _launchBrowser)
            {
                _launchBrowser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
            }

            // The page opens externally only when a connection is allowed and the address is
            // absolute http or https, so Process.Start is never given a file path or another
            // scheme from here.
            if (_launchBrowser.IsConnectionAllowed(true, true))
            {
                try
                {
                    if (IsWebUrl(this._navigatingURL))
                    {
                        System.Diagnostics.Process.Start(this._navigatingURL);
                    }
                }
                catch (Exception)
                {
                }
            }
            // The bar is hidden whether or not the page opened, and launch failures are swallowed.
            this.toolBar1.Visible = false;
        }

        /// <summary>
        ///　Prompt bar FalseButton click.
        /// </summary>
        /// <param name="sender">The object reference of the event source.</param>
        /// <param name="e">EventArgs</param>
        private void FalseButton_Click(object sender, EventArgs e)
        {
            this.toolBar1.Visible = false;
        }

        /// <summary>
        ///　WebBrowserコントロールを、TOCのビデオ再生エリアの位置へ移動する.
        /// </summary>
        private void MoveWBWindow()
        {
            // Target origin and size in the owner's device-independent units. Example: at 1.5
            // scaling, a target at (100, 50) of 800x600 becomes (150, 75) and 1200x900 device
            // pixels after the transform below.
            System.Windows.Point tocPos = this._placementTarget.TranslatePoint(new System.Windows.Point(), this.Owner);
            System.Windows.Point tocSize = new System.Windows.Point(_placementTarget.ActualWidth, this._placementTarget.ActualHeight);
            HwndSource hWndSource = (HwndSource)HwndSource.FromVisual(this.Owner);
            CompositionTarget HWndTarget = hWndSource.CompositionTarget;

            tocPos = HWndTarget.TransformToDevice.Transform(tocPos);
            tocSize = HWndTarget.TransformToDevice.Transform(tocSize);

            // The device-pixel position is passed with the owner's handle to
            // LocationPoint.ClientToScreen, and the updated point becomes the window's position.
            LocationPoint.POINT point = new LocationPoint.POINT(tocPos);
            LocationPoint.ClientToScreen(hWndSource.Handle, ref point);
            LocationPoint.POINT size = new LocationPoint.POINT(tocSize);

            IntPtr windowHwnd = new WindowInteropHelper(this).Handle;

            // The view model widths are recomputed from the new width before the window moves, so
            // the address bar fits the new size.
            this.GetWidthByDiffDpi(size.X);

            bool isPainted = false; // set to false to draw entire window   

            LocationPoint.MoveWindow(
                windowHwnd,

                point.X,
                point.Y,
                size.X,
                size.Y,
                isPainted);
        }

        /// <summary>
        /// Splits the window width between the default-browser button and the address bar,
        /// converting device pixels back to WPF units.
        /// </summary>
        private void GetWidthByDiffDpi(int screenSizeX)
        {
            // Marks the process DPI-aware so GetDeviceCaps reports the real DPI instead of a
            // virtualized 96.
            SetProcessDPIAware();
            IntPtr dc = GetDC(IntPtr.Zero);
            int dpiX = GetDeviceCaps(dc, LOGPIXELSX);
            int dpiY = GetDeviceCaps(dc, LOGPIXELSY);
            // The screen DC from GetDC must be released with ReleaseDC, or a device context leaks
            // on every resize.
            ReleaseDC(IntPtr.Zero, dc);
            double wpfSystem96DpiSizeX = dpiX / 96.0;
            double wpfSystem96DpiSizeY = dpiY / 96.0;

            // Example at 144 DPI (factor 1.5), with screenSizeX 1200 and a measured button of 150:
            // 1200 / 1.5 - 150 - 9 * 1.5 = 636.5.
            if (this.DefaultButton.ActualWidth > 0)
            {
                this._viewModel.DefaultButtonWidth = this.DefaultButton.ActualWidth;
                this._viewModel.AddressBarWidth = screenSizeX / wpfSystem96DpiSizeX - this._viewModel.DefaultButtonWidth - OPEN_WITH_BROWSER_MAXWIDTH * wpfSystem96DpiSizeX;
            }
            else
            {
                // Before the button is laid out, its width is estimated as 200 scaled by DPI, 300
                // at 1.5, leaving 1200 / 1.5 - 300 = 500 for the address bar.
                this._viewModel.DefaultButtonWidth = 200 * wpfSystem96DpiSizeX;
                this._viewModel.AddressBarWidth = screenSizeX / wpfSystem96DpiSizeX - this._viewModel.DefaultButtonWidth;
            }
        }

        /// <summary>
        ///　Event that Owner window size or location changes.
        /// </summary>
        private void OnSizeLocationChanged()
        {
            // Same steps as MoveWBWindow, run from the placement target's SizeChanged handler; a
            // change to one should be made to both.
            System.Windows.Point tocPos = this._placementTarget.TranslatePoint(new System.Windows.Point(), this.Owner);
            System.Windows.Point tocSize = new System.Windows.Point(_placementTarget.ActualWidth, this._placementTarget.ActualHeight);
            HwndSource hWndSource = (HwndSource)HwndSource.FromVisual(this.Owner);
            CompositionTarget HWndTarget = hWndSource.CompositionTarget;

            tocPos = HWndTarget.TransformToDevice.Transform(tocPos);
            tocSize = HWndTarget.TransformToDevice.Transform(tocSize);

            LocationPoint.POINT point = new LocationPoint.POINT(tocPos);
            LocationPoint.ClientToScreen(hWndSource.Handle, ref point);
            LocationPoint.POINT size = new LocationPoint.POINT(tocSize);

            IntPtr windowHwnd = new WindowInteropHelper(this).Handle;

            this.GetWidthByDiffDpi(size.X);

            bool isPainted = false; // set to false to draw entire window   

            LocationPoint.MoveWindow(
                windowHwnd,

                point.X,
                point.Y,
                size.X,
                size.Y,
                isPainted);
        }
        #endregion Public

        #region Private
        private void WebBrowserControl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The document is stored before the menu is built, so InitContextMenu can hook its
            // script error event.
            this._htmlDocument = this._webBrowser.Document;
            if (!this._initContextMenu)
            {
                this.InitContextMenu();
            }

            // The browser is shown and the progress indicator hidden once the page is at least
            // interactive; Navigating and Navigated make the same check.
            if (this._webBrowser.ReadyState >= WebBrowserReadyState.Interactive)
            {
                this.WebBrowserHost.Visibility = Visibility.Visible;
                this.ProgressIndicator.Visibility = Visibility.Hidden;
            }
        }

        private void WebBrowserControl_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // The current address is updated before any check below, so it already points at the
            // new page even if this navigation is later cancelled.
            this._currentUri = e.Url;
            this._currentURL = e.Url.ToString();
            string stringUrl = String.Empty;

            if (this._contentType != WebContentsType.Local)
            {
                this._viewModel.Address = e.Url.ToString();
            }
            else
            {
                stringUrl = e.Url.LocalPath;
                this._localCurrentUrl = e.Url.LocalPath;

                if (!string.IsNullOrEmpty(stringUrl))
                {
                    this._viewModel.Address = stringUrl;
                }
            }

            if (this._contentType == WebContentsType.Live)
            {
                if (null == _launchBrowser)
                {
                    _launchBrowser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
                }

                // Live navigation is cancelled when the launcher reports that no connection is
                // allowed.
                if (!_launchBrowser.IsConnectionAllowed(true, true))
                {
                    e.Cancel = true;
                }

                // Set before IsManagedSites, which reads this field first.
                this._navigatingURL = e.Url.ToString();
                // For whitelisted sites, a blocking HTTP request on the UI thread checks that the
                // server answers; the response is closed at once, since only success or failure
                // matters.
                if (!e.Cancel && this.IsManagedSites())
                {
                    try
                    {
                        // HTTPステータスの確認。
                        HttpWebRequest req = HttpWebRequest.Create(this._currentURL) as HttpWebRequest;
                        HttpWebResponse res = req.GetResponse() as HttpWebResponse;
                        res.Close();
                    }
                    catch (WebException webExp)
                    {
                        // Protocol errors and failed connections show the exception message and
                        // cancel, except for a 407 proxy authentication response, which lets
                        // navigation go on.
                        if (webExp.Status == WebExceptionStatus.ProtocolError || webExp.Status == WebExceptionStatus.ConnectFailure)
                        {
                            HttpWebResponse result = webExp.Response as HttpWebResponse;
                            if (null == result || result.StatusCode != HttpStatusCode.ProxyAuthenticationRequired)
                            {
                            // サーバエラー。エラーメッセージを表示する
                            System.Windows.Forms.MessageBox.Show(webExp.Message);
                                e.Cancel = true;
                            }
                        }
                        // The error response is closed so its connection is released.
                        if (webExp.Response != null)
                            webExp.Response.Close();
                    }
                }
            }

            // if isn't in white list, popup prompt bar
            this._navigatingURL = e.Url.ToString();
            // Live navigation to a site that matches no whitelist entry is always cancelled, and
            // the prompt bar offers to open the address in the default browser.
            if (this._contentType == WebContentsType.Live)
            {
                if (!this.IsManagedSites())
                {
                    e.Cancel = true;
                    this._textbox.Text = "URL: " + this._navigatingURL + " is not Sony managed site, would you like open with default browser?";
                    this.toolBar1.Visible = true;
                }
            }

            if (this._webBrowser.ReadyState >= WebBrowserReadyState.Interactive)
            {
                this.WebBrowserHost.Visibility = Visibility.Visible;
                this.ProgressIndicator.Visibility = Visibility.Hidden;
            }
        }

        private void WebBrowserControl_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Each completed navigation refits the window over the placement target.
            this.MoveWBWindow();

            string stringUrl = string.Empty;

            this._currentUri = e.Url;
            this._currentURL = e.Url.ToString();

            // Also builds the menu here, because Navigated can fire before DocumentCompleted.
            if (!this._initContextMenu)
            {
                this.InitContextMenu();
            }

            // Local pages keep the filesystem path in the address bar, the same as in Navigating.
            if (this._contentType == WebContentsType.Local)
            {
                stringUrl = e.Url.LocalPath;
                this._localCurrentUrl = e.Url.LocalPath;
                this._viewModel.Address = stringUrl;
            }
            else
            {
                this._viewModel.Address = this._currentURL;
            }

            if (this._webBrowser.ReadyState >= WebBrowserReadyState.Interactive)
            {
                this.WebBrowserHost.Visibility = Visibility.Visible;
                this.ProgressIndicator.Visibility = Visibility.Hidden;
            }
        }

        private void WebBrowserControl_StatusTextChanged(object sender, EventArgs e)
        {
            // Mirrors the control's status text into the view model for display.
            this._viewModel.Status = this._webBrowser.StatusText;
        }

        private bool IsManagedURL(string strUrl)
        {
            string pattern = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?";
            Regex regex = new Regex(pattern);

            bool ret = false;
            if (regex.IsMatch(strUrl))
            {
                ret = true;
            }

            return ret;
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Returns false when the entry is empty or the URL is not absolute.
        /// </summary>
        private static bool IsWhiteListMatch(string url, string itemUrl)
        {
            Uri uri;
            if (string.IsNullOrEmpty(itemUrl) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }

            Uri itemUri;
            if (IsWebUrl(itemUrl) && Uri.TryCreate(itemUrl, UriKind.Absolute, out itemUri))
            {
                return uri.Scheme == itemUri.Scheme &&
                    string.Equals(uri.Host, itemUri.Host, StringComparison.OrdinalIgnoreCase) &&
                    uri.AbsolutePath.StartsWith(itemUri.AbsolutePath, StringComparison.OrdinalIgnoreCase);
            }

            // Bare entries split at the first slash; leading dots are trimmed, and a missing path
            // becomes "/". Example: .h.example/doc matches h.example/doc/x and
            // sub.h.example/doc/x, for any scheme.
            int slash = itemUrl.IndexOf('/');
            string host = (slash < 0 ? itemUrl : itemUrl.Substring(0, slash)).TrimStart('.');
            string path = slash < 0 ? "/" : itemUrl.Substring(slash);
            // An entry that trims to an empty host, such as ".", never matches.
            return host.Length > 0 &&
                (string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase) ||
                 uri.Host.EndsWith("." + host, StringComparison.OrdinalIgnoreCase)) &&
                uri.AbsolutePath.StartsWith(path, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsManagedSites()
        {
            bool f = false;
            // The address in progress wins; the current address is checked only when none is in
            // progress, and both empty gives false.
            if (!string.IsNullOrEmpty(this._navigatingURL))
            {
                // Every entry is tested even after a match; true means at least one entry matched.
                // The whitelist must be set, since foreach over null throws.
                foreach (string itemUrl in this._whiteList)
                {
                    if (IsWhiteListMatch(this._navigatingURL, itemUrl))
                    {
                        f = true;
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this._currentURL))
                {
                    foreach (string itemUrl in this._whiteList)
                    {
                        if (IsWhiteListMatch(this._currentURL, itemUrl))
                        {
                            f = true;
                        }
                    }
                }
            }

            return f;
        }

        /// <summary>
        /// デフォルトブラウザの実行ファイルのフルパス名を返す
        /// 取得失敗の場合は空文字を返す
        /// </summary>
        /// <returns></returns>
        private string GetDefaultBrowserPath()
        {
            bool f = false;
            string defbrowser = string.Empty;
            string dfbkey = string.Empty;
            RegistryKey regkey;
            try
            {
                // A missing key makes OpenSubKey return null, and the following call throws into
                // the catch, which sets the failure flag.
                regkey = Registry.CurrentUser.OpenSubKey(HttpUserChoicePath);
                dfbkey = regkey.GetValue("Progid").ToString();
                regkey.Close();
            }
            catch
            {
                f = true;
            }

            // The .html file association is tried only when the http association failed or had no
            // ProgId.
            if (f || string.IsNullOrEmpty(dfbkey))
            {
                // もし失敗したら、以下の手続きでデフォルトブラウザの実行ファイルのフルパスを取得してみる
                try
                {
                    f = false;
                    regkey = Registry.CurrentUser.OpenSubKey(DefaultBrowserDataPath);
                    dfbkey = regkey.GetValue("Progid").ToString();
                    regkey.Close();
                }
                catch
                {
                    f = true;
                }
            }

            try
            {
                // Fer Win7/IE8
                if (!f)
                {
                    // With a ProgId, the command is read from <ProgId>\Shell\open\command; the
                    // first quoted string becomes the result. Example: "C:\B\b.exe" -- "%1" gives
                    // C:\B\b.exe.
                    if (!string.IsNullOrEmpty(dfbkey))
                    {
                        dfbkey += DefaultBrowserPath;
                        regkey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(dfbkey);

                        string tempStrFullName = (string)regkey.GetValue(string.Empty);
                        Regex regext = new Regex("\"([^\"]+)\"");

                        MatchCollection mc = regext.Matches(tempStrFullName);
                        // A command with no quotes gives no match, and the result stays empty.
                        if (0 < mc.Count)
                        {
                            defbrowser = mc[0].Groups[1].Value;
                        }

                        regkey.Close();
                    }
                }
                else
                {
                    // Fer win8/IE10
                    try
                    {
                        // Used only when both user-choice lookups failed; the same
                        // first-quoted-string rule applies to the class-root http command.
                        regkey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command");
                        string tempStrFullName = regkey.GetValue(string.Empty).ToString();
                        Regex regext = new Regex("\"([^\"]+)\"");

                        MatchCollection mc = regext.Matches(tempStrFullName);
                        if (0 < mc.Count)
                        {
                            defbrowser = mc[0].Groups[1].Value;
                        }

                        regkey.Close();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // 失敗（未対処）
            }

            // Empty means no browser was found; DefaultButton_Click then starts nothing in Local
            // mode.
            return defbrowser;
        }

        /// <summary>
        /// Try to find the default browser.
        /// Retrieve the result.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // A usage metric is logged before anything else, even if no browser opens later.
            MetricsController.LogItem("AboutYourPELVOVAN", "PELVOVANManual", "OpenWithBrowser", "Click");

            this._webBrowser.Refresh(WebBrowserRefreshOption.IfExpired);

            string defBrowser = this.GetDefaultBrowserPath();
            bool fl = true;

            if (this._contentType == WebContentsType.Local)
            {
                if (!string.IsNullOrEmpty(this._currentURL))
                {
                    string s = this._currentURL;

                    // When the local path is not an existing file, only addresses containing
                    // SEARCH in any case can still be opened; anything else shows a localized
                    // message and stops.
                    if (false == System.IO.File.Exists(_localCurrentUrl))
                    {
                        if (_localCurrentUrl.ToUpperInvariant().Contains("SEARCH"))
                        {
                            // The encoded query mark is turned back into "?". "%3F" is replaced
                            // first; otherwise replacing "%3" would leave "?F". Example:
                            // a.html%3Fq=x becomes a.html?q=x.
                            s = this._currentUri.AbsoluteUri;
                            s = s.Replace("%3F", "?");
                            s = s.Replace("%3", "?");
                        }
                        else
                        {
                            MiteVelToolkit.Localization.ILocalizationService localizationService = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.Localization.ILocalizationService>();
                            if (null != localizationService)
                            {
                                string sText = localizationService.GetLocalizedResource<string>(null, "05.00_Message_12");
                                string sCaption = localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                                System.Windows.MessageBox.Show(this.Owner, sText, sCaption);
                            }
                            return;
                        }
                    }

                    try
                    {
                        if (false == string.IsNullOrEmpty(defBrowser))
                        {
                            // Quotes inside the address become %22 and the whole address is
                            // wrapped in quotes, so it reaches the browser as one argument even
                            // with spaces.
                            string str = "\"" + s.Replace("\"", "%22") + "\"";
                            Process.Start(defBrowser, str);
                        }
                    }
                    catch
                    {
                        fl = false;
                    }

                    // When launching with the current address throws, the address first passed to
                    // SetTargetURL is tried once, with failures ignored.
                    if (!fl)
                    {
                        try
                        {
                            string str = "\"" + _targetUrl.Replace("\"", "%22") + "\"";
                            Process.Start(defBrowser, str);
                        }
                        catch { }
                    }
                }
            }
            else if (this._contentType == WebContentsType.Online)
            {
                // Online pages open through the shell's http handler, and only for absolute http
                // or https addresses.
                if (!string.IsNullOrEmpty(this._currentURL) && IsWebUrl(this._currentURL))
                {
                    try
                    {
                        Process.Start(this._currentURL);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                if (null == _launchBrowser)
                {
                    _launchBrowser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
                }

                // Live pages open externally only when the launcher allows a connection, the same
                // rule the prompt bar's Yes button uses.
                if (_launchBrowser.IsConnectionAllowed(true, true))
                {
                    if (!string.IsNullOrEmpty(this._currentURL) && IsWebUrl(this._currentURL))
                    {
                        try
                        {
                            Process.Start(this._currentURL);
                        }
                        catch { }
                    }
                }
            }
        }

        private void WebBrowserControl_DocumentTitleChanged(object sender, EventArgs e)
        {
            // Keeps the view model title in step with the loaded page.
            this._viewModel.Title = this._webBrowser.DocumentTitle;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible shows the progress indicator, and the navigation handlers hide it
            // again once the page is interactive.
            bool val = (bool)e.NewValue;
            if (val)
            {
                this.ProgressIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                this.ProgressIndicator.Visibility = Visibility.Hidden;
            }
        }

        #endregion Private

        #region Property

        /// <summary>
        /// The hosted web browser control
        /// </summary>
        private WebBrowser _webBrowser
        {
            get
            {
                // Gives a shorter name for the control declared in XAML as WebBrowserControl.
                return this.WebBrowserControl;
            }
        }
        #endregion Property

        #region Dispose
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">true as be disposing, otherwise false</param>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion Dispose

        /// <summary>
        /// Passing a null window handle returns the device context of the whole screen, which must
        /// be released with ReleaseDC.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, long lpInitData);

        /// <summary>
        /// Used with LOGPIXELSX and LOGPIXELSY to read the screen DPI.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Called before each DPI read so the reported values are not virtualized.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool SetProcessDPIAware();

        /// <summary>
        /// Returns the system colour as a COLORREF, which IsInHighContrastWhiteMode converts and
        /// compares.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern uint GetSysColor(int nIndex);
    }
}
