/*
 * Hosts one category's troubleshooter list as a navigable shell page. The base class builds the
 * content from a filter box above the list, binds it to the category's view model and answers the
 * shell's plug-in questions. Each subclass only exports the page and names the view model that
 * composition injects through its constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVel.Common.Controls;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using SolvePL.ViewModel;

namespace SolvePL.View
{
    /// <summary>
    /// A page of the troubleshooter hub that lists the troubleshooters of one category, under
    /// the page's head.
    /// </summary>
    public abstract class TroubleshooterListPage : Page, IPlugin
    {
        /// <summary>
        /// Set by composition after the constructor runs, so NavigateToView works only on an
        /// instance the container created; a page built with new has a null manager here.
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        protected TroubleshooterListPage(TroubleshooterListViewModel viewModel)
        {
            // Both children inherit this page's DataContext, so FilterControl and
            // TroubleshooterList bind to the view model assigned on the next line.
            Content = new StackPanel { Children = { new FilterControl(), new TroubleshooterList() } };
            DataContext = viewModel;
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Relies on the DataContext set by the constructor; assigning one of another type
            // makes this cast throw InvalidCastException.
            return ((TroubleshooterListViewModel)DataContext).FilterPluginTitle;
        }

        public NavItem GetParent()
        {
            return null;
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
            get { return ShellState.Medium; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_7"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 50000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
    }

    /// <summary>The network and wireless troubleshooters; other plug-ins link to it by name.</summary>
    [Export("NetworkListView", typeof(IPlugin))]
    public class NetworkListView : TroubleshooterListPage
    {
        /// <summary>
        /// The container supplies NetworkListViewModel, so this page always lists the Network
        /// category and takes its title from that model.
        /// </summary>
        [ImportingConstructor]
        public NetworkListView(NetworkListViewModel viewModel)
            : base(viewModel)
        {
        }
    }

    /// <summary>The troubleshooters of external devices (the Input category).</summary>
    [Export]
    public class ExternalDeviceListView : TroubleshooterListPage
    {
        /// <summary>
        /// Receives ExternalDeviceListViewModel, whose category is "Input".
        /// </summary>
        [ImportingConstructor]
        public ExternalDeviceListView(ExternalDeviceListViewModel viewModel)
            : base(viewModel)
        {
        }
    }
}
