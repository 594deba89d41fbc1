namespace EmbeddedWebBrowserPL.View
{
    /// <summary>The busy indicator shown until the page has loaded, as the browser's XAML names it.</summary>
    public class CircularProgressBar : MiteVel.Common.Controls.CircularProgressBar
    {
    }
}
