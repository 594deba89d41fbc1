using System.Windows;

namespace VCSystemTray.View
{
    /// <summary>
    /// The window of one toast, placed by LayoutHelper above the notification area; the tray
    /// creates one per toast and closes it when the toast ends.
    /// </summary>
    public partial class NotifyMainWindow : Window
    {
        public NotifyMainWindow()
        {
            InitializeComponent();
            // A closed window lets go of the tray's toast, so that the next window can hold it.
            Closed += (sender, e) => DataContext = null;
        }

        public void SetDataContext(object dataContext)
        {
            DataContext = dataContext;
        }
    }
}
