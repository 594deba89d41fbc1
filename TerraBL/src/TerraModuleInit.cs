/*
 * Shared MEF-exported module initializer whose only work is setting its two flags;
 * ConfigureLocalization does nothing.
 */
using System.ComponentModel.Composition;
using MiteVelToolkit.Plugins;

namespace TerraBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class TerraModuleInit : IModuleInit
    {
        public bool IsInitialized { get; set; }
        public bool IsPublishedInstall { get; set; }

        public void Initialize()
        {
            IsInitialized = true;

            // Overwrites any earlier value, so after Initialize the flag is always false.
            IsPublishedInstall = false;
        }

        public void ConfigureLocalization()
        {

        }
    }
}
