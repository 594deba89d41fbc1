namespace ManageMySoftwarePL.ViewModel
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Attached property for an Expander. Setting it collapses the arrow and the header so that
    /// only the content presenter is shown.
    /// </summary>
    public class ExpanderProperties
    {
        // Using a DependencyProperty as the backing store for HideExpanderArrow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HideExpanderArrowProperty =
            DependencyProperty.RegisterAttached(
                "HideExpanderArrow",
                typeof(bool),
                typeof(ExpanderProperties),
                new UIPropertyMetadata(false, OnHideExpanderArrowChanged));

        [AttachedPropertyBrowsableForType(typeof(Expander))]
        public static void SetHideExpanderArrow(DependencyObject obj, bool value)
        {
            obj.SetValue(HideExpanderArrowProperty, value);
        }

        private static void OnHideExpanderArrowChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The property must be attached to an Expander. On any other element this cast throws
            // InvalidCastException.
            Expander expander = (Expander)o;

            // The following part is a bit tricky, because the Expander's template is not necessarily
            //  loaded when this method is called. If it isn't, we have to wait until it's loaded
            //  before getting the ToggleButton. This is not optimal, but there isn't any other
            //  way as far as I know. Normally, the template should already be loaded, so the
            //  ToggleButton should be available at this time.

            if (expander.IsLoaded)
            {
                UpdateExpanderArrow(expander);
            }
            else
            {
                // This handler is never removed, so the arrow is hidden again on every later
                // Loaded event of the same Expander.
                expander.Loaded += delegate { UpdateExpanderArrow(expander); };
            }
        }

        private static void UpdateExpanderArrow(Expander expander)
        {
            // This walks five first-child steps into the applied template. If the template has
            // another shape, the `as` yields null and nothing changes. If a level has no child,
            // GetChild throws ArgumentOutOfRangeException.
            Grid grid = VisualTreeHelper.GetChild(
                            VisualTreeHelper.GetChild(
                                VisualTreeHelper.GetChild(
                                    VisualTreeHelper.GetChild(
                                        VisualTreeHelper.GetChild(expander, 0), 0), 0), 0), 0) as Grid;
            if (grid != null)
            {
                // Hide the Grid containing the arrow and the header
                grid.Children[0].Visibility = Visibility.Collapsed;
                // The found Grid must have at least three children, or the indexing throws.
                grid.Children[1].Visibility = Visibility.Collapsed;

                // Make the presenter take the entire space
                grid.Children[2].SetValue(FrameworkElement.MarginProperty, new Thickness(0));
                // Column 0 with a span of 2 lets the presenter cover the column the arrow used as
                // well.
                grid.Children[2].SetValue(Grid.ColumnProperty, 0);
                grid.Children[2].SetValue(Grid.ColumnSpanProperty, 2);
            }
        }
    }
}
