using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// The head of a plug-in's page: its title and description, from the page's view model
    /// (FilterPluginTitle, FilterPluginDescription).
    /// </summary>
    public partial class FilterControl : UserControl
    {
        public FilterControl()
        {
            InitializeComponent();
        }
    }
}
