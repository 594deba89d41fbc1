using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using MiteVelToolkit;
using MiteVelToolkit.Localization;
using PremiumToolsPL.ViewModel;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Plugins;

namespace PremiumToolsPL.View
{
    /// <summary>
    /// Memory Optimizer Page code behind
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [PluginExportAttribute("MemoryOptimizerView", "02.00_MenuItem_8", "08.53_NavBar_A", PluginType.EmbeddedPlugin, "PremiumTools", 10, "PremiumTools", "", "")]
    public partial class MemoryOptimizerView : System.Windows.Controls.Page, IPlugin
    {
        #region PRIVATE AND PROTECTED MEMBER VARIABLES
        #region MANAGED
        #region IMPORTS
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        INavigationManager _navigationManager;
        #region _viewModel
        [Import]
        private MemoryOptimizerViewModel ViewModel { set { this.DataContext = value; } }
        #endregion
        #endregion
        #endregion
        #region UNMANAGED
        /// <summary>
        /// A reference to the plugin that owns you
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        #endregion
        #endregion
        [ImportingConstructor]
        public MemoryOptimizerView(ILocalizationService localizationService)
        {   
            this.InitializeComponent();
            ILocalizationSupport localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
            if (localizationSupport != null)
                this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(localizationSupport.GetCurrentCultureName());
        }
        #region Custom methods
        /// <summary>
        /// This method is used to set the view presenter instance in XAML
        /// </summary>
        /// <returns>Returns the xaml page instance</returns>
        public UIElement GetUIView()
        {
            return this;
        }
        #region IPLUGIN
        /// <summary>
        /// This method is used to provide the title for the view that
        /// appears at the top of the window
        /// </summary>
        /// <returns>Returns the title</returns>
        public string GetTitle()
        {
                return (string)_localizationService.GetLocalizedResource("PluginTitle", "08.56_PageTitle_C");
        }
        //*-------------------------------------------------------------------
        //* GetParent Function
        //*-------------------------------------------------------------------
        /// <summary>
        /// This function acts as a proxy around the actual _parent object
        /// so that _parent can be instantiated lazily while still appearing
        /// as a variable to all callers
        /// </summary>
        /// <returns> NavItem for the parent plugin </returns>
        //*-------------------------------------------------------------------
        public NavItem GetParent()
        {
            if (_parentPlugin != null)
            {
                NavItem nav = new NavItem()
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
                return nav;
            }
            else
                return null;
        }
        //*-------------------------------------------------------------------
        //* SetParent Property
        //*-------------------------------------------------------------------
        /// <summary>
        /// Sets the parent plugin from which this Congfiguration View is
        /// drilled into.
        /// </summary>
        //*-------------------------------------------------------------------
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }
        //Not used by this view
        public void SetData(object data) { }
        /// <summary>
        /// All views navigate to other indirectly through the navigator.
        /// </summary>
        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }
        /// <summary>
        /// Storage for how big you would like to be
        /// </summary>
        public MiteVelToolkit.BaseClasses.ShellState RequestedSize
        {
            get { return MiteVelToolkit.BaseClasses.ShellState.Free; }
        }
        public string HubKey
        {
            get
            {
                return "02.00_MenuItem_8";
            }
        }
        public string HelpFilePath
        {
            get
            {
                return string.Empty;
            }
        }
        public int HelpFileIndex
        {
            get
            {
                return 60403;
            }
        }
        /// <summary>
        /// This property is used by the UI shell for determining which plugin's view to show when a link is clicked
        /// in the bread crumb bar. Views specify whether they can be switched in when bread crumb is clicked or not.
        /// This should be specified as true for all views that show non-plugin data, e.g view for hub, view for change history etc.
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            get
            {
                return true;
            }
        }
        #endregion
        #endregion
    }
}
