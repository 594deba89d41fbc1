using System.Windows;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The message the diagnostics page shows when a test ends or can't start.
    /// </summary>
    public partial class DiagnosticMessegeDialog : Window
    {
        public DiagnosticMessegeDialog()
        {
            InitializeComponent();
        }

        public string Messege
        {
            get { return MessegeText.Text; }
            set { MessegeText.Text = value; }
        }

        void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
