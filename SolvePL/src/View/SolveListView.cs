/*
 * Provides a hub-only Solve panel as a plugin. A parameterless constructor builds the control, and
 * MEF imports then supply the localization service and the SolveViewModel, whose write-only setter
 * only assigns DataContext. The parent, data and navigation calls do nothing, and both help
 * members throw.
 */
namespace SolvePL.View
{
    using SolvePL.ViewModel;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using MiteVelToolkit;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Plugins;

    public partial class SolveListView:
        UserControl,
        IPlugin
    {
        [Import]
        private ILocalizationService _localizationService;

        public SolveListView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This import is write-only and keeps no field, so the DataContext is the control's only
        /// reference to the view model.
        /// </summary>
        [Import]
        private SolveViewModel _viewModel
        {
            set
            {
                this.DataContext = value;
            }
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Reads the imported localization service, so calling this before the imports are
            // satisfied throws a NullReferenceException.
            return this._localizationService.GetLocalizedResource("", "07.00_PageTitle_C");
        }

        public NavItem GetParent()
        {
            NavItem navItem = null;
            return navItem;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
        }

        public ShellState RequestedSize
        {
            get
            {
                // Requests only the hub area, not the maximised layout that the program list page
                // uses.
                return ShellState.HubOnly;
            }
        }

        public string HubKey
        {
            get
            {
                return "02.00_MenuItem_7";
            }
        }

        public string HelpFilePath
        {
            get
            {
                // Callers must not read the help values for this control, because both help
                // members throw NotSupportedException.
                throw new NotSupportedException();
            }
        }

        public int HelpFileIndex
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get
            {
                return true;
            }
        }
    }
}
