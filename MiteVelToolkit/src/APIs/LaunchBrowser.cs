using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows;
using MiteVelToolkit.Localization;

namespace MiteVelToolkit.APIs
{
    /// <summary>Opens web pages in the user's browser, once the machine can reach the internet.</summary>
    public interface ILaunchBrowser
    {
        /// <summary>The window that owns the messages this part shows.</summary>
        IntPtr ParentWindowHandel { get; set; }

        void LaunchBrowser(string url);

        /// <summary>
        /// True when a network connection is up. When it isn't, and showMessage is set, the user
        /// is told so.
        /// </summary>
        bool IsConnectionAllowed(bool showMessage, bool checkConnection);

        /// <summary>Tells the user whether the internet can be reached.</summary>
        void ForPopupInternetConnectionDialog(bool isConnected);
    }

    [Export(typeof(ILaunchBrowser))]
    public class BrowserLauncher : ILaunchBrowser
    {
        [Import(AllowDefault = true)]
        private ILocalizationService _localization;

        public IntPtr ParentWindowHandel { get; set; }

        public void LaunchBrowser(string url)
        {
            if (!string.IsNullOrEmpty(url) && IsConnectionAllowed(true, true))
            {
                Process.Start(url);
            }
        }

        public bool IsConnectionAllowed(bool showMessage, bool checkConnection)
        {
            if (!checkConnection || NetworkInterface.GetIsNetworkAvailable())
            {
                return true;
            }
            if (showMessage)
            {
                ForPopupInternetConnectionDialog(false);
            }
            return false;
        }

        /// <summary>
        /// The texts are the host's tooltips of its internet indicator: connected (4a) and not
        /// connected (4c).
        /// </summary>
        public void ForPopupInternetConnectionDialog(bool isConnected)
        {
            string key = isConnected ? "01.1_Tooltip_4a" : "01.1_Tooltip_4c";
            string text = _localization != null ? _localization.GetLocalizedResource<string>(null, key) : key;
            string title = _localization != null ? _localization.GetLocalizedResource<string>(null, "02.00_Logo_A") : string.Empty;
            MessageBox.Show(text, title, MessageBoxButton.OK, isConnected ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }
    }
}
