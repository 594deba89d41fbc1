namespace ContactAndSupportPL.View
{
    /// <summary>The busy indicator of the manual page, as its XAML names it.</summary>
    public class CircularProgressBar : MiteVel.Common.Controls.CircularProgressBar
    {
    }
}
