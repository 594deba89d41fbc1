using System;
using System.Windows.Input;

namespace MiteVelToolkit.APIs.VirusScanner
{
    /// <summary>
    /// The virus scanner of the security suite: its licence (full, trial, activated, expired), a scan
    /// with its results, the update of its signature files, and the protection states Windows
    /// reports for the firewall, antivirus and antispyware.
    /// </summary>
    public interface IVirusScanner
    {
        event VirusScanStatusEventHandler VirusScanStatus;

        ParseResults Results { get; }
        string UpsaleURL { get; }

        bool IsFullProductInstalled();
        bool RequiresInternetConnection();
        bool IsActivated();
        bool IsExpired();
        bool IsUpToDate();
        bool IsTrial();

        ICommand UpsaleCommand();
        ICommand RenewCommand();
        ICommand ActivateCommand();

        bool UpdateDataFiles();

        ProtectionState GetFirewallState();
        ProtectionState GetGeneralAntivirusState();
        ProtectionState GetPartnerAntivirusState();
        ProtectionState GetAntispywareState();

        /// <summary>Scans, and returns when the scan has ended; VirusScanStatus tells each step.</summary>
        void StartVirusScan();
        void CancelScan();
        void ParseScanResults();
        int ShowRetryDialog(string caption, string message);
    }

    public delegate void VirusScanStatusEventHandler(object sender, VirusScanEventArgs e);

    public class VirusScanEventArgs : EventArgs
    {
        public VirusScanEventArgs(ScanState state)
        {
            State = state;
        }

        public ScanState State { get; private set; }
    }

    /// <summary>The steps of a scan, in their order.</summary>
    public enum ScanState
    {
        Staring,
        InProgress,
        Canceled,
        Error,
        Done
    }

    public enum ProtectionState
    {
        On,
        Off,
        Error
    }

    /// <summary>What the last scan found: the count, the command that fixes it, and the text that tells it.</summary>
    public class ParseResults
    {
        public int VirusCount { get; set; }
        public ICommand FixItemCommand { get; set; }
        public string LocalizedMessage { get; set; }
    }
}
