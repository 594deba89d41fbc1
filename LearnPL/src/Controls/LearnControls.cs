using System.Windows.Media.Media3D;

namespace LearnPL.Controls
{
    /// <summary>The filter box of the Learn pages, as their XAML names it.</summary>
    public class FilterControl : MiteVel.Common.Controls.FilterControl
    {
    }

    /// <summary>The busy indicator of the cover flow, as its XAML names it.</summary>
    public class CircularProgressBar : MiteVel.Common.Controls.CircularProgressBar
    {
    }

    /// <summary>Where a card of the cover flow goes: turned by Angle about Axis, moved to X, Y, Z.</summary>
    public class Motion
    {
        public double Angle { get; set; }
        public Vector3D Axis { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
