/*
 * Declares the ten events a software manager raises so a UI can follow progress, completed
 * operations, list reloads, new software, update-button state, restart or shutdown needs, network
 * and power conditions, remote alerts and low disk space; ISoftwareManager extends it.
 */
namespace ManageMySoftwareAPI
{
    public interface IEvents
    {
        event ProgressbarEventHandler OnProgressEvent;

        event InstallCompletedEventHandler OnInstallCompletedEvent;

        event ReGetSoftwareListEventHandler OnReGetSoftwareList;

        event NewSoftwareEventHandler OnNewSoftware;

        event RefreshUpdateButtonEventHandler OnRefreshUpdateButtton;

        event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;

        event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;

        event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;

        event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;

        event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;
    }
}
