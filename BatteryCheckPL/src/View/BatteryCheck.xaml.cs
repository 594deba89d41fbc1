/*
 * Shows the check page with its localized title. Assigning ViewModel also makes the model the
 * page's DataContext, which is what the page's bindings read the batteries from.
 */
using System.Windows.Controls;
using BatteryCheckPL.ViewModel;

namespace BatteryCheckPL.View
{
    /// <summary>The check page: each battery with its health, from its model.</summary>
    public partial class BatteryCheck : UserControl
    {
        private BatteryCheckModel _viewModel;

        public BatteryCheck()
        {
            InitializeComponent();
            TitleText.Text = LocalizationService.GetString("Title");
        }

        public BatteryCheckModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }
    }
}
