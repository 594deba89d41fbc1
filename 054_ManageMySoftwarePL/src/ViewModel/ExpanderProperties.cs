/*
 * Attached property that hides an Expander's header arrow by changing elements inside its
 * template's visual tree. The change callback applies the edit at once if the Expander is loaded,
 * and otherwise waits for Loaded, when the template's children exist.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ManageMySoftwarePL.ViewModel
{
    public class ExpanderProperties
    {
        /// <summary>
        /// The default is false, and the change callback does not read the new value, so any change
        /// runs the same collapse.
        /// </summary>
        public static readonly DependencyProperty HideExpanderArrowProperty = DependencyProperty.RegisterAttached("HideExpanderArrow", typeof(bool), typeof(ExpanderProperties), new UIPropertyMetadata(false, 
            OnHideExpanderArrowChanged));

        /// <summary>
        /// Setter for the attached property; the attribute limits designer browsing to Expander.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Expander))]
        public static void SetHideExpanderArrow(DependencyObject obj, bool value)
        {
            obj.SetValue(HideExpanderArrowProperty, value);
        }
         
        private static void OnHideExpanderArrowChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws InvalidCastException if the property is set on anything other than
            // an Expander.
            Expander expander = (Expander)o;
            if (expander.IsLoaded)
            {
                UpdateExpanderArrow(expander);
            }
            else
            {
                expander.Loaded += (x, y) =>
                {
                    UpdateExpanderArrow(expander);
                };
            }
        }

        static void UpdateExpanderArrow(Expander expander)
        {
            // Walks the first child five levels deep in the applied template; only the final level
            // is checked with the as Grid test, and every earlier level must have a child at index
            // 0.
            var right = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(expander, 0), 0), 0), 0), 0) as Grid;
            if (right != null)
            {
                // The first two grid children are collapsed, and the third is moved to column 0,
                // spans two columns and has zero margin, so it fills the freed space.
                right.Children[0].Visibility = Visibility.Collapsed;
                right.Children[1].Visibility = Visibility.Collapsed;
                right.Children[2].SetValue(FrameworkElement.MarginProperty, new Thickness(0));
                right.Children[2].SetValue(Grid.ColumnProperty, 0);
                right.Children[2].SetValue(Grid.ColumnSpanProperty, 2);
            }
        }
    }
}
