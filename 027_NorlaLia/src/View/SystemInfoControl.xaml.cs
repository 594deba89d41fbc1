/*
 * Displays system information by resolving SystemInfoPaneViewModel from the application service
 * locator and binding it as DataContext right after the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.App.AppCore;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for SystemInfoControl.xaml
    /// </summary>
    public partial class SystemInfoControl : UserControl
    {
        public SystemInfoControl()
        {
            InitializeComponent();
            DataContext = ApplicationService.GetInstanceOf<SystemInfoPaneViewModel>();
        }

    }




}
