namespace MssPlugin
{
    //[NameSpace] MssPlugin
    /// <summary>
    /// This represents the MSC (Security Center)'s router component.
    /// We use an Interface so that it is easier to maintain the code if there are seperate implementations for different versions.
    /// </summary>
    interface IMcMsc
    {
        /// <summary>
        /// This returns Security Center Appliction's path 
        /// </summary>
        /// <returns>Appliction's path path</returns>
        string GetMscAppPath();

        //This returns the Windows registry location for Security Center Appliction's path 
        string GetMscRegLocation();

        /// <summary>
        /// This method asks MSC to launch the Activation page.
        /// </summary>
        /// <returns> Error code, 0 on success, -1 otherwise.</returns>
        int LaunchActivation();

        /// <summary>
        /// This method asks MSC to launch the Update.
        /// </summary>
        /// <returns> Error code, 0 on success, -1 otherwise.</returns>
        int LaunchUpdate();

        /// <summary>
        /// This method asks MSC to launch the Subscription landing page.
        /// </summary>
        /// <returns> Error code, 0 on success, -1 otherwise.</returns>
        int LaunchSubscription();

        /// <summary>
        /// This method asks MSC to launch the MSC Homepage.
        /// </summary>
        /// <returns> Error code, 0 on success, -1 otherwise.</returns>
        int LaunchMSCHome();

        /// <summary>
        /// This method asks MSC to launch MSC.
        /// </summary>
        /// <returns> Error code, 0 on success, -1 otherwise.</returns>
        int LaunchMSCDesktop();
    }
}
