/*
 * A Grid whose ContentSize dependency property, 300 by default, also serves as its width and
 * announces each change through a bubbling ContentSizeChanged routed event.
 */
namespace NorlaLia.Core.Controls {
  using System.Windows;
  using System.Windows.Controls;

  public class GridEx : Grid {

    #region Events
    public static readonly RoutedEvent ContentSizeChangedEvent =
      EventManager.RegisterRoutedEvent(
      "ContentSizeChanged",
      RoutingStrategy.Bubble,
      typeof(RoutedEvent),
      typeof(GridEx));
    #endregion

    #region Dependancy properties
    public static readonly DependencyProperty ContentSizeProperty =
      DependencyProperty.Register("ContentSize", typeof(double), typeof(GridEx), new PropertyMetadata(300d));

    public double ContentSize {
      get {
        return (double)GetValue(ContentSizeProperty);
      }

      // Width is synced and the event is raised only in this CLR setter. A value set through
      // SetValue, a binding or a style changes ContentSize without changing Width or raising the
      // event.
      set {
        SetValue(ContentSizeProperty, value);
        this.Width = value;
        RaiseEvent(new RoutedEventArgs(GridEx.ContentSizeChangedEvent));
      }
    }

    public event RoutedEventHandler ContentSizeChanged {
      add {
        this.AddHandler(GridEx.ContentSizeChangedEvent, value);
      }

      remove {
        this.RemoveHandler(GridEx.ContentSizeChangedEvent, value);
      }
    }
    #endregion
  }
}
