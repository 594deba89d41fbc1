using System.Windows;
using System.Windows.Controls;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for SystemInfoPane.xaml
    /// </summary>
    public partial class SystemInfoPane : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemInfoPane"/> class.
        /// </summary>
        public SystemInfoPane()
        {
            InitializeComponent();

            // The view model comes from the application service locator rather than MEF import,
            // because this pane is not exported.
            this.DataContext = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<SystemInfoPaneViewModel>();
        }
    }
}
