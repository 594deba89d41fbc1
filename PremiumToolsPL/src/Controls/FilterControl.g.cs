#pragma warning disable 1591

namespace PremiumToolsPL.Controls {
    
    
    /// <summary>
    /// FilterControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class FilterControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 12 "..\..\..\Controls\FilterControl.xaml"
        internal PremiumToolsPL.Controls.FilterControl root;
        
        #line default
        #line hidden
        
        
        #line 72 "..\..\..\Controls\FilterControl.xaml"
        internal System.Windows.Controls.ComboBox FilterComboBox;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\Controls\FilterControl.xaml"
        internal System.Windows.Controls.TextBlock PluginTitleText;
        
        #line default
        #line hidden
        
        
        #line 85 "..\..\..\Controls\FilterControl.xaml"
        internal System.Windows.Controls.TextBlock FilterPluginDescriptionText;
        
        #line default
        #line hidden
        
        
        #line 93 "..\..\..\Controls\FilterControl.xaml"
        internal System.Windows.Controls.ContentControl OptionalContent;
        
        #line default
        #line hidden
        
        
        #line 99 "..\..\..\Controls\FilterControl.xaml"
        internal System.Windows.Controls.CheckBox FilterListGridButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// FilterCombo Property
        /// </summary>
        public System.Windows.Controls.ComboBox FilterCombo
        {
            get
            {
                return this.FilterComboBox;
            }
        }
        
        /// <summary>
        /// ListGridButton Property
        /// </summary>
        public System.Windows.Controls.CheckBox ListGridButton
        {
            get
            {
                return this.FilterListGridButton;
            }
        }
        
        /// <summary>
        /// OptionalButton Property
        /// </summary>
        public System.Windows.Controls.Button OptionalButton
        {
            get
            {
                return ((System.Windows.Controls.Button)(this.GetValue(OptionalButtonProperty)));
            }
            set
            {
                this.SetValue(OptionalButtonProperty, value);
            }
        }
        
        public string ShowSonyContentControl
        {
            get
            {
                return ((string)(this.GetValue(ShowSonyContentControlProperty)));
            }
            set
            {
                this.SetValue(ShowSonyContentControlProperty, value);
            }
        }
        
        public FilterControl()
        {
            this.InitializeComponent();
            FilterComboBox.IsEnabled = false;
            FilterListGridButton.Visibility = System.Windows.Visibility.Hidden;
            Loaded += new System.Windows.RoutedEventHandler(this.FilterControl_Loaded);
        }
        
        private void FilterControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (FilterPluginDescriptionText.Text.Length == 0)
            {
                this.FilterPluginDescriptionText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        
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
            System.Uri resourceLocater = new System.Uri("/PremiumToolsPL;component/controls/filtercontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\FilterControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.root = ((PremiumToolsPL.Controls.FilterControl)(target));
            return;
            case 2:
            this.FilterComboBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 3:
            this.PluginTitleText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.FilterPluginDescriptionText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.OptionalContent = ((System.Windows.Controls.ContentControl)(target));
            return;
            case 6:
            this.FilterListGridButton = ((System.Windows.Controls.CheckBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        public static readonly System.Windows.DependencyProperty OptionalButtonProperty = System.Windows.DependencyProperty.Register("OptionalButton", typeof(System.Windows.Controls.Button), typeof(PremiumToolsPL.Controls.FilterControl));
        public static readonly System.Windows.DependencyProperty ShowSonyContentControlProperty = System.Windows.DependencyProperty.Register("ShowSonyContentControl", typeof(bool), typeof(PremiumToolsPL.Controls.FilterControl), new System.Windows.UIPropertyMetadata(true));
    }
}

#pragma warning restore 1591
