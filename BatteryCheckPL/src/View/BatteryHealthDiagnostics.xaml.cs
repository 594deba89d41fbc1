using System.Windows;
using System.Windows.Controls;
using BatteryCheckPL.ViewModel;

namespace BatteryCheckPL.View
{
    /// <summary>
    /// The battery health diagnostics page: its Check button reads the batteries' health and hands
    /// the model to changePage, which shows the check page.
    /// </summary>
    public partial class BatteryHealthDiagnostics : UserControl
    {
        public ChangePage changePage;

        public BatteryHealthDiagnostics()
        {
            InitializeComponent();
            TitleText.Text = LocalizationService.GetString("Title");
            DescriptionText.Text = LocalizationService.GetString("Description");
            CheckButton.Content = LocalizationService.GetString("Check");
        }

        /// <summary>Tells the user that there is no battery to check.</summary>
        public void ShowMessage()
        {
            MessageBox.Show(LocalizationService.GetString("NoBattery"), LocalizationService.GetString("Title"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            BatteryCheckModel model = new BatteryCheckModel();
            model.RefreshBatteryHealthDiagnostics();
            if (changePage != null)
            {
                changePage(model);
            }
        }
    }
}
