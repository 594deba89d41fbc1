using System.Windows;

namespace ManageMySoftwareAPI
{
    public delegate void RefreshUpdateButtonEventHandler(object sender, ButtonStatusEventArgs e);

    /// <summary>
    /// Indicate the progress of the current operation
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ProgressbarEventHandler(object sender, ProgressbarEventArgs e);

    /// <summary>
    /// Indicate that a new update has just been got.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void NewSoftwareEventHandler(object sender, NewSoftwareEventArgs e);

    /// <summary>
    /// Indicate that a install/uninstall or update has just competed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void InstallCompletedEventHandler(object sender, InstallCompletedStatusEventArgs e);

    /// <summary>
    /// Indicate that Check internet connection
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void InternetConnectionEventHandler(object sender, System.EventArgs e);

    /// <summary>
    /// Carries ShutdownRestartedNeededEventArgs, which holds a RestartShutDown value.
    /// </summary>
    public delegate void NotifyShutdownRestartedNeededEventHandler(object sender, ShutdownRestartedNeededEventArgs e);							  

    public delegate void NotifyPlugInPowerCordEventHandler(object sender, PlugInPowerCordEventEventArgs e);

    public delegate void NotifyConnectedToPaygNetworkEventHandler(object sender, NotifyConnectedToPaygNetworkEventArgs e);						 

    public delegate void NotifyHDDSpaceNotEnoughEventHandler(object sender, System.EventArgs e);
					  

    /// <summary>
    /// Indicate that there is important info or alert from remote.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void NotifyImportantInfoAlertEventHandler(object sender, System.EventArgs e);
                                     

}
