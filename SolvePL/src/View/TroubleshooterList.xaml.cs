using System.Windows.Controls;

namespace SolvePL.View
{
    /// <summary>
    /// The list of the troubleshooter pages, shown under their filter box.
    /// </summary>
    public partial class TroubleshooterList : UserControl
    {
        public TroubleshooterList()
        {
            InitializeComponent();
        }
    }
}
