using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MiteVel.Common.DataGridUtilities
{
    /// <summary>
    /// Helpers of the list screens whose grid rows open a details area when selected.
    /// </summary>
    public static class DataGridAids
    {
        /// <summary>
        /// The index of the row that holds element, or -1 when it lies in no row of dataGrid.
        /// </summary>
        public static int FindRowIndexOfClickedElement(DataGrid dataGrid, DependencyObject element)
        {
            while (element != null && !(element is DataGridRow))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            var row = element as DataGridRow;
            return row == null ? -1 : dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// A click on the row that is already selected closes its details: the row is unselected
        /// and the click goes no further.
        /// </summary>
        public static void CloseDetailsWindow(DataGrid dataGrid, object sender, MouseButtonEventArgs e)
        {
            int index = FindRowIndexOfClickedElement(dataGrid, sender as DependencyObject);
            if (index != -1 && index == dataGrid.SelectedIndex)
            {
                dataGrid.SelectedIndex = -1;
                e.Handled = true;
            }
        }
    }
}
