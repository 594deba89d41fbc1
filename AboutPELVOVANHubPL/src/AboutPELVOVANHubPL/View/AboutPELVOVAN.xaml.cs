/*
 * Modal About window that binds to itself. The constructor fetches the system information, and the
 * button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.APIs;
using System.ComponentModel.Composition;

namespace AboutPELVOVANHubPL.View
{
    /// <summary>
    /// Interaction logic for AboutPELVOVAN.xaml
    /// </summary>
    public partial class AboutPELVOVAN : Window
    {
        public SystemInfomation SysInfoDetails
        {
            get;
            set;
        }
        public AboutPELVOVAN(ISystemInfomation si)
        {
            // The fetch is synchronous, so the constructor, and ShowDialog after it, wait for it
            // to return.
            SysInfoDetails = si.GetSystemInformation();
            // Setting DataContext and the data before InitializeComponent means the bindings find
            // SysInfoDetails already filled, even though it raises no change notice.
            this.DataContext = this;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
