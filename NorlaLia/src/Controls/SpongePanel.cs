using System.Windows;
using System.Windows.Controls;

namespace NorlaLia.Controls
{
    /// <summary>
    /// Stacks children top to bottom at full width; children marked Sponge take the height left
    /// over after every child gets its desired height.
    /// </summary>
    public class SpongePanel : Panel
    {
        // sets dependency properties
        public static void SetSponge(DependencyObject element, bool value)
        {
            element.SetValue(SpongeProperty, value);
        }

        public static bool GetSponge(DependencyObject element)
        {
            return (bool)element.GetValue(SpongeProperty);
        }

        public static readonly DependencyProperty SpongeProperty =
          DependencyProperty.RegisterAttached("Sponge", typeof(bool),
          typeof(SpongePanel), null);

        //-------------------------------------------------
        //
        //  Method:  MeasureOverride(availableSize)
        //
        //-------------------------------------------------

        protected override Size MeasureOverride(Size availableSize)
        {
            // If the children together overflow the height, only the last ScrollViewer child is
            // measured again, shrunk by the overflow.
            double totalMeasuredHeight = 0;
            ScrollViewer scrollViewer = null;

            // Tell each child to measure, and accumulate
            // their heights.
            foreach (UIElement child in this.Children)
            {
                // First measure the child with the full available size.

                child.Measure(new Size(availableSize.Width, availableSize.Height));
                Size measuredChildSize = child.DesiredSize;
                totalMeasuredHeight += measuredChildSize.Height;

                if (child is ScrollViewer)
                {
                    scrollViewer = (ScrollViewer)child;
                }
            }

            // check if available height passed
            double heightOverhead = totalMeasuredHeight - availableSize.Height;

            if (heightOverhead > 0)
            {
                //if we have an instance and it exceeds the panel boundaries, adjust
                double dynamicWidgetAvailableHeight = 0;

                if (scrollViewer != null)
                {
                    // Example: children want 700 in total, 600 is available, and the ScrollViewer
                    // wants 300, so it is measured again at 200.
                    dynamicWidgetAvailableHeight = scrollViewer.DesiredSize.Height - heightOverhead;

                    //check if available height is negative and adjust if necessary
                    if (dynamicWidgetAvailableHeight < 0)
                    {
                        // Clamped at zero so an overflow bigger than the ScrollViewer never gives
                        // a negative measure height.
                        dynamicWidgetAvailableHeight = 0;
                    }

                    //remeasure and adjust
                    scrollViewer.Measure(new System.Windows.Size(availableSize.Width, dynamicWidgetAvailableHeight));
                }
            }

            // Report the whole available size as our desired size.
            //
            return new Size(availableSize.Width, availableSize.Height);
        }

        //-------------------------------------------------
        //
        //  Method:  ArrangeOverride(finalSize)
        //
        //-------------------------------------------------

        protected override Size ArrangeOverride(Size finalSize)
        {
            // This pass reads DesiredSize again, so a ScrollViewer shrunk in MeasureOverride is
            // laid out at its reduced height.
            double x = 0;
            double y = 0;
            double totalChildrenHeight = 0;
            double availableHeight = 0;

            // Determine the total height required by all of the child
            // controls
            foreach (UIElement child in this.Children)
            {
                totalChildrenHeight += child.DesiredSize.Height;
            }

            // determine if aditional height is required/ available
            availableHeight = finalSize.Height - totalChildrenHeight;

            // When the children overflow, sponge children get no extra height and keep their
            // desired height.
            if (availableHeight < 0)
            {
                availableHeight = 0;
            }

            // Position each of the controls starting from the top of the
            // panel.   For those with the Sponge property, we will
            // adjust the height by the remaining room.
            foreach (UIElement child in this.Children)
            {
                double width = 0;
                double height = 0;

                //initialize outer variables
                width = finalSize.Width;
                height = child.DesiredSize.Height;

                // Every sponge child gets the whole leftover height, so two sponge children
                // together take twice the spare room.
                if (GetSponge(child))
                {
                    height += availableHeight;
                }
                else
                {
                    height = child.DesiredSize.Height;
                    width = finalSize.Width;
                }

                Rect spongeRect = new Rect(x, y, width, height);

                // Have the child actually position itself where we want it.
                child.Arrange(spongeRect);

                // Update our running y coordinate to place the next item
                y += spongeRect.Height;
            }

            return new Size(finalSize.Width, finalSize.Height);
        }
    }
}
