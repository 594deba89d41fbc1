/*
 * Shows the program optimizer's wizard as a shell page. MEF builds the page with its view model,
 * which becomes its DataContext, and the shell reads its key, size, title and help values through
 * IPlugin. Its parent is whatever SetParent last received, which is the premium tools page when
 * that page opens it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using PremiumToolsPL.ViewModel;

namespace PremiumToolsPL.View
{
    /// <summary>The program optimizer's page: the wizard of ProgramOptimizerViewModel.</summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [PluginExport("ProgramOptimizerView", "02.00_MenuItem_8", "08.53_NavBar_A", PluginType.EmbeddedPlugin, "PremiumTools", 20, "PremiumTools", "", "")]
    public partial class ProgramOptimizerView : Page, IPlugin
    {
        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private INavigationManager _navigationManager;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        /// <summary>
        /// The view model comes in through the constructor, so the DataContext is set right after
        /// InitializeComponent loads the XAML.
        /// </summary>
        [ImportingConstructor]
        public ProgramOptimizerView(ProgramOptimizerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_8"; }
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Free; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 60403; }
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // The title is read under its own key rather than the HubKey.
            return _localizationService.GetLocalizedResource("PremiumTools", "08.53_NavBar_A");
        }

        /// <summary>
        /// Null while no parent has been set; otherwise a breadcrumb entry titled with the parent's
        /// title.
        /// </summary>
        public NavItem GetParent()
        {
            return _parentPlugin == null ? null
                : new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin };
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
    }
}
