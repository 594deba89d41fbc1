namespace NorlaLia.View
{
    using System.Collections.Concurrent;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.PubSub;
    using MiteVelToolkit.Logger;
    using MiteVelToolkit.Configuration;
    using MiteVelToolkit.Metrics;
    using AppCore = MiteVelToolkit.App.AppCore.AppCore;
    using MiteVelToolkit.Localization;
    using NorlaLia.ViewModel;

    /// <summary>
    /// The interaction logic for ConfigDetailView.xaml
    /// </summary>
    [Export(typeof(IConfigNavigationPage))]
    public partial class ConfigDetailView : UserControl, IConfigNavigationPage
    {
        #region Variables

        /// <summary>
        /// Filled by MEF property import; null until composition has run.
        /// </summary>
        private ConfigDetailViewModel _viewModel;

        #endregion


        /// <summary>
        /// Initializes a new instance of the ConfigDetailView class
        /// </summary>
        public ConfigDetailView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Gets the ConfigDetailView.
        /// For MEF.
        /// </summary>
        /// <returns>
        /// ConfigDetailView.
        /// </returns>
        public object GetView()
        {
            // The page itself is the view handed to the settings navigation host.
            return this;
        }

        /// <summary>
        /// Sets the ConfigNavigationManager
        /// </summary>
        public void SetConfigNavigationManager(IConfigNavigationManager manager)
        {
            // Valid only after composition has imported ViewModel; called earlier it throws a null
            // reference.
            this.ViewModel.SetNavigationManager(manager);
        }

        /// <summary>
        /// Gets or sets the ViewModel
        /// </summary>
        [Import]
        public ConfigDetailViewModel ViewModel
        {
            get
            {
                    return this._viewModel;
            }
            set
            {
                this._viewModel = value;
                // The imported view model becomes the DataContext, so XAML bindings on this page
                // resolve against it.
                this.DataContext = _viewModel;
            }
        }
    }
}
