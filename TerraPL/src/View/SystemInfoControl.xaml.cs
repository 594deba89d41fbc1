using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TerraPL.ViewModel;
using MiteVelToolkit.App.AppCore;

namespace TerraPL.View
{
    /// <summary>
    /// Interaction logic for SystemInfoControl.xaml
    /// </summary>
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class SystemInfoControl : UserControl
    {
        public SystemInfoControl()
        {
            InitializeComponent();
            DataContext = ApplicationService.GetInstanceOf<SystemInfoControlModel>();
        }
        
    }
}
