namespace ManageMySoftwarePL.View.Hub
{
    /// <summary>The busy indicator of the tile, as its XAML names it.</summary>
    public class CircularProgressBar : MiteVel.Common.Controls.CircularProgressBar
    {
    }
}
