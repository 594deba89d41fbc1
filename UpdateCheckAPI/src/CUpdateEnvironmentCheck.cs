using System.Net.NetworkInformation;

namespace UpdateCheckAPI
{
    /// <summary>
    /// Checks of the computer's state before an update or an online step.
    /// </summary>
    public static class CUpdateEnvironmentCheck
    {
        /// <summary>True when a network connection is up.</summary>
        public static bool IsInternetAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
