using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace LearnPL.Controls
{
    /// <summary>
    /// The cover flow: every item is a card in a 3D scene, drawn with the ItemTemplate (or its
    /// text). CoverFlowLayout moves the cards when the selection changes: the selected one to the
    /// middle, the others leaning away on both sides. The camera looks down the Z axis without
    /// perspective, so Z only orders the cards.
    /// </summary>
    public class ElementFlow : Selector
    {
        private static readonly Duration MoveDuration = new Duration(TimeSpan.FromMilliseconds(400));
        private static readonly Size NaturalSize = new Size(800, 300);

        private readonly ModelVisual3D _cards = new ModelVisual3D();
        private readonly List<Viewport2DVisual3D> _containers = new List<Viewport2DVisual3D>();
        private readonly CoverFlowLayout _layout;

        public ElementFlow()
        {
            // The cards are the only visual: no template.
            Template = null;
            IsSynchronizedWithCurrentItem = true;
            TiltAngle = 60;
            ItemGap = 0.6;
            FrontItemGap = 1.6;
            FrontItemGapWhenOpen = 2.4;

            Viewport = new Viewport3D
            {
                Camera = new OrthographicCamera(new Point3D(0, 0, 1000), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 8)
                {
                    FarPlaneDistance = double.PositiveInfinity
                }
            };
            Viewport.Children.Add(new ModelVisual3D { Content = new AmbientLight(Colors.White) });
            Viewport.Children.Add(_cards);
            AddVisualChild(Viewport);

            _layout = new CoverFlowLayout { Owner = this };
        }

        /// <summary>The scene the card animations run in.</summary>
        public Viewport3D Viewport { get; private set; }

        public int ContainerCount
        {
            get { return _containers.Count; }
        }

        /// <summary>While an item is open the cards beside it keep FrontItemGapWhenOpen from it.</summary>
        public bool LearnItemOpen { get; set; }

        /// <summary>How far left of the middle the selected card stands while no item is open.</summary>
        public double CenterOffset { get; set; }

        public double TiltAngle { get; set; }

        /// <summary>The distance between two cards of one side (a card is 2 wide).</summary>
        public double ItemGap { get; set; }

        /// <summary>The distance between the selected card and the first card of each side.</summary>
        public double FrontItemGap { get; set; }

        public double FrontItemGapWhenOpen { get; set; }

        /// <summary>
        /// A storyboard that moves card index: a Rotation3DAnimation (its To an
        /// AxisAngleRotation3D), then the X, Y and Z DoubleAnimations, as CoverFlowLayout fills
        /// them in.
        /// </summary>
        public Storyboard PrepareTemplateStoryboard(int index)
        {
            Viewport2DVisual3D card = _containers[index];
            var storyboard = new Storyboard();
            var rotation = new Rotation3DAnimation { To = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0), Duration = MoveDuration };
            Storyboard.SetTarget(rotation, card);
            Storyboard.SetTargetProperty(rotation, new PropertyPath("(0).(1)[0].(2)",
                Visual3D.TransformProperty, Transform3DGroup.ChildrenProperty, RotateTransform3D.RotationProperty));
            storyboard.Children.Add(rotation);
            foreach (DependencyProperty offset in new[] { TranslateTransform3D.OffsetXProperty, TranslateTransform3D.OffsetYProperty, TranslateTransform3D.OffsetZProperty })
            {
                var move = new DoubleAnimation { Duration = MoveDuration };
                Storyboard.SetTarget(move, card);
                Storyboard.SetTargetProperty(move, new PropertyPath("(0).(1)[1].(2)",
                    Visual3D.TransformProperty, Transform3DGroup.ChildrenProperty, offset));
                storyboard.Children.Add(move);
            }
            return storyboard;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            _cards.Children.Clear();
            _containers.Clear();
            foreach (object item in Items)
            {
                var card = CreateCard(item);
                _containers.Add(card);
                _cards.Children.Add(card);
            }
            if (_containers.Count > 0)
            {
                _layout.SelectElement(Math.Max(0, Math.Min(SelectedIndex, _containers.Count - 1)));
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedIndex >= 0 && SelectedIndex < _containers.Count)
            {
                _layout.SelectElement(SelectedIndex);
            }
        }

        private Viewport2DVisual3D CreateCard(object item)
        {
            var material = new DiffuseMaterial(Brushes.White);
            Viewport2DVisual3D.SetIsVisualHostMaterial(material, true);
            var transform = new Transform3DGroup();
            transform.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0)));
            transform.Children.Add(new TranslateTransform3D());
            var content = new ContentPresenter { Content = item, ContentTemplate = ItemTemplate, Width = 400, Height = 300 };
            var index = _containers.Count;
            content.MouseLeftButtonUp += (sender, e) => SelectedIndex = index;
            return new Viewport2DVisual3D
            {
                Geometry = new MeshGeometry3D
                {
                    Positions = new Point3DCollection { new Point3D(-1, 0.75, 0), new Point3D(-1, -0.75, 0), new Point3D(1, -0.75, 0), new Point3D(1, 0.75, 0) },
                    TextureCoordinates = new PointCollection { new Point(0, 0), new Point(0, 1), new Point(1, 1), new Point(1, 0) },
                    TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
                },
                Material = material,
                Transform = transform,
                Visual = content
            };
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return Viewport;
        }

        /// <summary>In a Viewbox the room is endless: the flow then takes its natural size.</summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var size = new Size(double.IsInfinity(availableSize.Width) ? NaturalSize.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? NaturalSize.Height : availableSize.Height);
            Viewport.Measure(size);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Viewport.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
