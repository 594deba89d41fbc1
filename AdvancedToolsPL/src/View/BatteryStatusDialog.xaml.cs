/*
 * Shows the battery health results in a window owned by the application's main window. Each health
 * value becomes text by using its enum name as the resource key.
 */
using System.Windows;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The battery test's result: the health of the extended battery, and of the main battery when
    /// that one is not OK.
    /// </summary>
    public partial class BatteryStatusDialog : Window
    {
        private const string PLUGIN_NAME = "AdvancedTools";

        public BatteryStatusDialog(BatterHealthStatusEnum extBattery, ILocalizationService localization)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Title = localization.GetLocalizedResource<string>(PLUGIN_NAME, "08.10_Label_17a");
            // Hidden here; only the two-status constructor shows the main battery line again.
            MainBatteryText.Visibility = Visibility.Collapsed;
            // Because the enum name is the key, each status value needs a matching entry in the
            // AdvancedTools resources.
            ExtBatteryText.Text = localization.GetLocalizedResource<string>(PLUGIN_NAME, extBattery.ToString());
        }

        /// <summary>
        /// Runs the one-status constructor first, then reveals the main battery line that it hid.
        /// </summary>
        public BatteryStatusDialog(BatterHealthStatusEnum extBattery, BatterHealthStatusEnum mainBattery, ILocalizationService localization)
            : this(extBattery, localization)
        {
            MainBatteryText.Visibility = Visibility.Visible;
            MainBatteryText.Text = localization.GetLocalizedResource<string>(PLUGIN_NAME, mainBattery.ToString());
        }

        void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
