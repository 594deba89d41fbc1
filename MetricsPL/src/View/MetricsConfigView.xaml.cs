/*
 * Configuration page that the host finds through ConfigExport and drives through IConfig. When MEF
 * sets ViewModel, that view model also becomes the DataContext, so XAML bindings read its
 * ConfigSettings. GetConfigView returns null when the current region is "US" and the control
 * itself otherwise. Save, restore and cancel all delegate to the view model's setting manager.
 */
using System.Windows;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Configuration;
using MiteVelToolkit.Localization;
using MetricsAPI;
using System.ComponentModel.Composition;
using MetricsPL.ViewModel;

namespace MetricsPL.View
{
    /// <summary>
    /// Interaction logic for MetricsConfigView.xaml
    /// </summary>
    [ConfigExport("01.5.9_SubMenuOption_1", "01.5.9_SubMenuOption_1", "Metrics", 70, "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MetricsConfigView : System.Windows.Controls.UserControl, IConfig
    {
        private MetricsPL.ViewModel.MetricsConfigViewModel _viewModel;
        [Import]
        public MetricsPL.ViewModel.MetricsConfigViewModel ViewModel
        {
            get { return this._viewModel; }
            // MEF sets property imports after the constructor runs, so bindings resolve only once
            // this setter assigns DataContext.
            set
            {
                this._viewModel = value;
                this.DataContext = value;
            }
        }

        public MetricsConfigView()
        {
            InitializeComponent();
            Utilities.LogInformation("MetricsPL.View.MetricsConfigView.MetricsConfigView", "Loaded");
        }

        public UIElement GetConfigView()
        {
            Utilities.LogInformation("MetricsPL.View.MetricsConfigView.GetConfigView", string.Format("IsInUSRegion={0}", IsInUSRegion()));
            // For example, region "US" gives null, while any other region string gives this
            // control.
            return IsInUSRegion() ? null : this;
        }

        private bool IsInUSRegion()
        {
            // The localization support is looked up on every call, so GetConfigView queries the
            // region twice.
            ILocalizationSupport localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
            return (localizationSupport.GetCurrentRegion() == "US");
        }

        public void SaveConfigView(System.Windows.Window configurationWindow)
        {
            this.ViewModel.ConfigSettingManager.SaveConfigSetting(this.ViewModel.ConfigSettings);            
        }

        public void RestoreConfigView()
        {
            // Replacing ConfigSettings goes through the view model setter, which raises
            // PropertyChanged so bindings refresh; Cancel below works the same way.
            this.ViewModel.ConfigSettings = this.ViewModel.ConfigSettingManager.RestoreConfigSetting();
        }

        public void Cancel()
        {
            this.ViewModel.ConfigSettings = this.ViewModel.ConfigSettingManager.Cancel();
        }

        public string HelpFilePath
        {
            get { return null; }
        }

        public int HelpFileIndex
        {
            get { return 10205; }
        }

        public bool RequiresAdminPrivileges
        {
            get { return false; }
        }

        public System.Windows.Window ParentWindow
        {
            get; set;
        }        
    }
}
