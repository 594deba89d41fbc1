using Microsoft.Win32;

namespace MssPlugin
{
    /// <summary>
    /// MSS parameters used to communicate with the Security Center.
    /// </summary>
    //[NameSpace] MssPlugin
    public class ScanCallBackNotification
    {
        /// <summary>
        /// Values passed to ScanCallback; the callback returns true to keep scanning and false to
        /// abort.
        /// </summary>
        public const int SCAN_SUCCESS = 0;
        public const int SCAN_FAILED = 1;
        public const int SCAN_ABORTED = 2;
        public const int SCAN_IN_PROGRESS = 3;
        public const int SCAN_UPDATE_IN_PROGRESS = 4;
        public const int SCAN_REQUIRES_INTERNET = 5;
        public const int SCAN_UPDATE_FAILED = 6;
        public const int SCAN_REQUIRES_EULA = 7;
    }

    /// <summary>
    /// Callback used to pass scan updates from the Malware Scanning Service to the Security Center.
    /// </summary>
    /// <param name="scanCallBackNotification">Error code (see <code>ScanCallBackNotification</code> for values)</param>
    /// <returns>true to continue scanning, false to abort</returns>
    //[NameSpace] MssPlugin
    public delegate bool ScanCallback(int scanCallBackNotification);
}
