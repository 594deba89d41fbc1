/*
 * Exported through MEF as a shared module initializer: Initialize marks the module initialized
 * and, only in the bootstrap service process, opens a notification WCF host and registers it under
 * "Notification".
 */
using MiteVelToolkit.Plugins;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;

namespace NotificationBL
{
    [Export(typeof(IModuleInit)), PartCreationPolicy(CreationPolicy.Shared)]
    public class NotificationModuleInit : IModuleInit
    {
        #region IModuleInit Members

        public void Initialize()
        {
            // Set before the host attempt, so it stays true even if opening fails.
            IsInitialized = true;

            if (AppCore.HostProcess == VCHostProcess.VCBootstrapService)
            {
                try
                {
                    Wcf.NotificationHost wcfHost = new Wcf.NotificationHost();
                    wcfHost.Open();

                    // Reached only if Open succeeds; any exception here or above is discarded.
                    AppCore.WcfHosts.RegisterHost("Notification", wcfHost);
                }
                catch
                {
                }
            }
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        #endregion
    }
}
