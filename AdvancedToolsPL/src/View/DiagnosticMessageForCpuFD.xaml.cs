using System.Windows;
using System.Windows.Documents;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The fan test's result with the link to the support page for the fan's level.
    /// </summary>
    public partial class DiagnosticMessageForCpuFD : Window
    {
        private readonly string _url;

        public DiagnosticMessageForCpuFD(string message, string url)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            MessageText.Text = message;
            SupportLink.Inlines.Add(new Run(url));
            _url = url;
        }

        void SupportClick(object sender, RoutedEventArgs e)
        {
            // The browser launcher asks for a connection before it opens the page.
            ILaunchBrowser browser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
            if (browser != null)
            {
                browser.LaunchBrowser(_url);
            }
            Close();
        }

        void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
