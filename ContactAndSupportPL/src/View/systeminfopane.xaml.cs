/*
 * Code-behind for a pane whose data context is the SystemInfoPaneViewModel, resolved from
 * ApplicationService when the pane is constructed.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit.App.AppCore;

namespace ContactAndSupportPL.View
{
    public partial class SystemInfoPane
    {
        public SystemInfoPane()
        {
            this.InitializeComponent();
            this.DataContext = ApplicationService.GetInstanceOf<SystemInfoPaneViewModel>();
        }
    }
}
