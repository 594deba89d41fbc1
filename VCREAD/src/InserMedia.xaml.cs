using System.Windows;

namespace VCREAD
{
    /// <summary>
    /// Asks for the recovery media while the reinstall runs: ShowDialog gives true once the user has
    /// inserted it and clicked OK, false on Cancel.
    /// </summary>
    public partial class InserMedia : Window
    {
        public InserMedia(int discIndex)
        {
            InitializeComponent();
            tbMessage.Text = string.Format("Insert recovery disc {0}, then click OK.", discIndex);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
