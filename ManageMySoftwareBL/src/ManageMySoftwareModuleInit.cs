using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// The plug-in's start: in the administrative process it opens the service that installs and
    /// removes the catalog's software for the software page (SoftwareServiceProxy).
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ManageMySoftwareModuleInit : IModuleInit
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
                SoftwareServiceHost host = new SoftwareServiceHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("ManageMySoftwareBL", host);
            }
        }
    }
}
