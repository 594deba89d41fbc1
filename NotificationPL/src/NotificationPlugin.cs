/*
 * A shared MEF-exported module whose Initialize only sets IsInitialized to true;
 * ConfigureLocalization does nothing, and no other state is kept.
 */
using System.ComponentModel.Composition;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.StateManager;

namespace NotificationPL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NotificationPlugin : IModuleInit
    {
        public void Initialize()
        {
            IsInitialized = true;
        }

        public void ConfigureLocalization()
        {

        }

        public bool IsInitialized { get; set; }
    }
}
