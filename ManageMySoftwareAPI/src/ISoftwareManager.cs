using System;
using System.Collections.ObjectModel;

namespace ManageMySoftwareAPI
{
    public interface ISoftwareManager : ManageMySoftwareAPI.IEvents
    {
        /// <summary>
        /// Software and SoftwareOriginal are kept as separate collections, so code that changes one
        /// does not change the other by itself.
        /// </summary>
        ObservableCollection<SoftwareItem> Software
        {
            get;
            set;
        }
        ObservableCollection<SoftwareItem> SoftwareOriginal
        {
            get;
            set;
        }

        /// <summary>
        /// The collection is passed by ref, so the implementation may replace the caller's
        /// collection instead of filling the one passed in.
        /// </summary>
        void GetSoftwareList(ref ObservableCollection<SoftwareItem> softCollection);

        /// <summary>
        /// By ref, so the caller's item reference may be replaced; the result comes through the
        /// callback, not a return value.
        /// </summary>
        void InstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> CheckInstallComplete);

        /// <summary>
        /// To Restore selected software
        /// </summary>
        void RestoreSoftwareItem(ref SoftwareItem softwareItem, Action<bool> CheckRestoreComplete);

        /// <summary>
        /// To uninstall the selected software item
        /// </summary>
        /// <param name="softwareItem">Selected software item</param>
        /// <param name="CheckUninstallComplete">Called with the result when the uninstall has finished</param>
        void UninstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> CheckUninstallComplete);

        bool ValidDatabase();

        void RestartComputer();

        void ShutdownComputer();

        void RestartOrShutdownLater();

        /// <summary>
        /// Takes the restart, shutdown or None flag that ShutdownRestartedNeededEventArgs carries.
        /// </summary>
        void ShowRebootOrShutDownDiaglog(RestartShutDown flag);
    }
}
