/*
 * Draws a small black triangle near the right edge of the adorned element to show a sort
 * direction. The direction is fixed at construction, and OnRender picks a downward-pointing
 * triangle for Ascending and an upward one for Descending.
 */
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;

namespace VCREAD
{
    public class SortAdorner : Adorner
    {
        private static Geometry _AscGeometry =
            Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");

        private static Geometry _DescGeometry =
            Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 pixels get no arrow.
            if (this.AdornedElement.RenderSize.Width < 20)
                return;

            // Width 100 and height 25 give an offset of (85, 10), so the 10-by-5 triangle spans x
            // 85 to 95 and is centred vertically.
            drawingContext.PushTransform(
              new TranslateTransform(
                  this.AdornedElement.RenderSize.Width - 15,
                  (this.AdornedElement.RenderSize.Height - 5) / 2));

            drawingContext.DrawGeometry(Brushes.Black, null,
              this.Direction == ListSortDirection.Ascending ?
                  _AscGeometry : _DescGeometry);
            
            drawingContext.Pop();
        }
    }
}
