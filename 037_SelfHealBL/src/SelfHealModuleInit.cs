using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using SelfHealBL.SelfHealWCF;

namespace SelfHealBL
{
    /// <summary>
    /// The plug-in's start: in the administrative process it opens the self-heal service that the
    /// launchers of the other processes call (SelfHealAdminProxy).
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SelfHealModuleInit : IModuleInit
    {
        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                SelfHealAdminHost host = new SelfHealAdminHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("SelfHealBL", host);
            }
        }
    }
}
