using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// The busy indicator the screens show while their content loads. A screen's XAML names it in
    /// its own namespace, where a class of that name derives from this one.
    /// </summary>
    public class CircularProgressBar : ProgressBar
    {
        public CircularProgressBar()
        {
            IsIndeterminate = true;
            Width = 48;
            Height = 8;
        }
    }
}
