#pragma warning disable 1591

namespace NorlaLia.View {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.Shared)]
    public partial class MainWindow : global::System.Windows.Window, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector {
        
        
        #line hidden
        
        internal NorlaLia.View.MainWindow wndMain;
        
        internal global::System.Windows.Controls.GridSplitter ContentSlider;
        
        internal global::System.Windows.Controls.Grid ContentGrid;
        
        internal global::System.Windows.Controls.Canvas ContentPanel;
        
        internal global::System.Windows.Controls.Frame PluginPresenter;
        
        internal global::System.Windows.Controls.Border Sidebar;
        
        internal global::System.Windows.Controls.Grid ControlDockPanel;
        
        internal MiteVel.Controls.TouchPushButton MinimizeButton;
        
        internal MiteVel.Controls.TouchPushButton CloseButton;
        
        internal global::System.Windows.Controls.Menu HelpMenu;
        
        internal global::System.Windows.Controls.MenuItem HelpMenuHeader;
        
        internal MiteVel.Controls.TouchPushButton SettingsButton;
        
        internal MiteVel.Controls.TouchPushButton InternetIconButton;
        
        internal global::System.Windows.Controls.TextBox SearchTextBox;
        
        internal global::System.Windows.Controls.Grid Grid1;
        
        internal global::System.Windows.Controls.ContentControl MainNavViewTiles;
        
        internal global::System.Windows.Controls.ContentControl MainNavViewList;
        
        internal global::System.Windows.Controls.ProgressBar VCProgressBar;
        
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/NorlaLia;component/view/mainwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\View\MainWindow.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 23 "..\..\..\View\MainWindow.xaml"
            this.wndMain = ((NorlaLia.View.MainWindow)(target));
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 29 "..\..\..\View\MainWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.NavigateBack);
            
            #line default
            #line hidden
            
            #line 29 "..\..\..\View\MainWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanNavigateBack);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 32 "..\..\..\View\MainWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.NavigateForward);
            
            #line default
            #line hidden
            
            #line 32 "..\..\..\View\MainWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanNavigateForward);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 55 "..\..\..\View\MainWindow.xaml"
            this.ContentSlider = ((System.Windows.Controls.GridSplitter)(target));
            
            #line default
            #line hidden
            return;
            case 7:
            this.ContentGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 8:
            this.ContentPanel = ((System.Windows.Controls.Canvas)(target));
            return;
            case 9:
            this.PluginPresenter = ((System.Windows.Controls.Frame)(target));
            return;
            case 10:
            this.Sidebar = ((System.Windows.Controls.Border)(target));
            return;
            case 11:
            this.ControlDockPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 12:
            this.MinimizeButton = ((MiteVel.Controls.TouchPushButton)(target));
            return;
            case 13:
            this.CloseButton = ((MiteVel.Controls.TouchPushButton)(target));
            return;
            case 14:
            this.HelpMenu = ((System.Windows.Controls.Menu)(target));
            return;
            case 15:
            this.HelpMenuHeader = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 16:
            this.SettingsButton = ((MiteVel.Controls.TouchPushButton)(target));
            return;
            case 17:
            this.InternetIconButton = ((MiteVel.Controls.TouchPushButton)(target));
            return;
            case 18:
            this.SearchTextBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 125 "..\..\..\View\MainWindow.xaml"
            this.SearchTextBox.GotFocus += new System.Windows.RoutedEventHandler(this.SearchTextBoxGotFocus);
            
            #line default
            #line hidden
            
            #line 126 "..\..\..\View\MainWindow.xaml"
            this.SearchTextBox.LostFocus += new System.Windows.RoutedEventHandler(this.SearchTextBoxLostFocus);
            
            #line default
            #line hidden
            
            #line 127 "..\..\..\View\MainWindow.xaml"
            this.SearchTextBox.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.SearchTextBoxLostFocus);
            
            #line default
            #line hidden
            
            #line 128 "..\..\..\View\MainWindow.xaml"
            this.SearchTextBox.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.SearchTextBoxGotFocus);
            
            #line default
            #line hidden
            return;
            case 19:
            this.Grid1 = ((System.Windows.Controls.Grid)(target));
            return;
            case 20:
            this.MainNavViewTiles = ((System.Windows.Controls.ContentControl)(target));
            return;
            case 21:
            this.MainNavViewList = ((System.Windows.Controls.ContentControl)(target));
            return;
            case 22:
            this.VCProgressBar = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 23:
            
            #line 234 "..\..\..\View\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).PreviewTouchDown += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.btnCancelProgress_PreviewTouchDown);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 4:
            
            #line 41 "..\..\..\View\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ParentButtonClick);
            
            #line default
            #line hidden
            break;
            case 5:
            
            #line 44 "..\..\..\View\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ParentButtonClick2);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
