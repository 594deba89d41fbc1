using System.Collections.Generic;

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// To manage media associated with software, like icon, video, splashscreen and screenshot
    /// </summary>
    public interface IMediaManager
    {
        /// <summary>
        /// Look-ups keyed by entry id, except GetScreenshotLocationbyName, which takes the display
        /// name.
        /// </summary>
        string GetIconLocation(string id);
        List<string> GetScreenshotLocation(string id);
        List<string> GetScreenshotLocationbyName(string name);
        string GetSplashscreenLocation(string id);
        string GetVideoLocation(string id);
    }
}
