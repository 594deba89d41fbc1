/*
 * Defines the event arguments for download progress, installation results, download and install
 * errors, reboot or shutdown notices and checked-state changes; each carries the mechanism type
 * and EPID from BaseEventArgs.
 */
using System;

namespace ManageMyUpdateAPI.UpdateAPI
{
    public class BaseEventArgs : EventArgs
    {
        public UpdateMechanismType mechanismType { get; set; }
        public string EPID { get; set; }
    }

    /// <summary>
    /// UpdateStatus fills these from its DownloadAmount, DownloadSize and DownloadSpeed without
    /// conversion.
    /// </summary>
    public class ProcessChangedEventArgs : BaseEventArgs
    {
        public double downloadedSize { get; set; }
        public double totalDownloadSize { get; set; }
        public double downloadSpeed { get; set; }
    }

    public class InstallCompleteEventArgs : BaseEventArgs
    {
        public string updtedSuccessfulList { get; set; }
        public string updatedFailedList { get; set; }
    }

    public class InstallUpdateEventArgs : BaseEventArgs
    {
        public uint errorCode { get; set; }
    }

    public class DownloadErrorEventArgs : BaseEventArgs
    {
        public uint Error { get; set; }
    }

    public class BaseForRebootingOrShutdownEventArgs : BaseEventArgs
    {
    }

    public class CheckedUpdateChangeEventArgs : BaseEventArgs
    {
        public string EPID { get; set; }
        public bool CheckUpdate { get; set; }
    }
}
