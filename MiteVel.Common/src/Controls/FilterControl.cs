using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    /// <summary>The filter box of the list screens: a combo box of the criteria a screen offers.</summary>
    public class FilterControl : UserControl
    {
        public FilterControl()
        {
            FilterCombo = new ComboBox { MinWidth = 160 };
            Content = FilterCombo;
        }

        public ComboBox FilterCombo { get; private set; }
    }
}
