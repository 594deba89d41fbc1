using System.Windows;

namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// What the embedded browser shows: pages of the local web server or files (Local), online
    /// pages (Online), or online pages checked against a list of the maker's sites (Live).
    /// </summary>
    public enum WebContentsType
    {
        Online,
        OnlineWebContents = Online,
        Local,
        LocalHostWebContents = Local,
        Live,
        DataTravelFminWebContents = Live
    }

    /// <summary>A browser window kept over an element of the main window.</summary>
    public interface IEmbeddedWebBrowser
    {
        void VisibleWBWindow();
        void HideWBWindow();

        /// <summary>The element the browser covers; it follows its size and place.</summary>
        void GetPlacement(FrameworkElement placementTarget);

        void SetTargetURL(string targetURL, WebContentsType webContentsType);
    }
}
