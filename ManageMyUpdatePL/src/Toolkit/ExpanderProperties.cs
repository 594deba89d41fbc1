/*
 * Defines an attached bool property that, when set on an Expander, reaches into its template to
 * hide the toggle arrow and lets the header content take the freed space. The change is applied at
 * once if the Expander is already loaded, otherwise when its Loaded event fires.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ManageMyUpdatePL.Toolkit
{
    public class ExpanderProperties
    {
        public static readonly DependencyProperty HideExpanderArrowProperty =
                                DependencyProperty.RegisterAttached("HideExpanderArrow", typeof(bool),
                                typeof(ExpanderProperties), new UIPropertyMetadata(false, OnHideExpanderArrowChanged));
        [AttachedPropertyBrowsableForType(typeof(Expander))]
        public static void SetHideExpanderArrow(DependencyObject obj, bool value)
        {
            obj.SetValue(ExpanderProperties.HideExpanderArrowProperty, value);
        }

        private static void OnHideExpanderArrowChanged(DependencyObject o,
                                                       DependencyPropertyChangedEventArgs e)
        {

            Expander expander = o as Expander;
            if (expander.IsLoaded)
            {
                UpdateExpanderArrow(expander);
            }
            else
            {
                // The template's visual tree exists only after loading, so the update waits; this
                // handler stays attached and runs again on every later Loaded.
                expander.Loaded += (x, y) => UpdateExpanderArrow(expander);
            }
        }

        private static void UpdateExpanderArrow(Expander expander)
        {
            Grid expGrid = null;
            try
            {
                // Walks five levels of first children down to the header Grid. With a different
                // template, a GetChild call throws or the cast gives null, and nothing is changed.
                expGrid = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(expander, 0), 0), 0), 0), 0) as Grid;
            }
            catch
            { }
            if (expGrid != null)
            {
                // The first two children are collapsed, and the third moves to column 0, spans two
                // columns and loses its margin to fill their place.
                expGrid.Children[0].Visibility = Visibility.Collapsed;
                expGrid.Children[1].Visibility = Visibility.Collapsed;
                expGrid.Children[2].SetValue(Grid.MarginProperty, new Thickness(0.0));
                expGrid.Children[2].SetValue(Grid.ColumnProperty, 0);
                expGrid.Children[2].SetValue(Grid.ColumnSpanProperty, 2);
            }
        }
    }
}
