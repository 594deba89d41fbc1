/*
 * Shared MEF export of IModuleInit whose Initialize only sets IsInitialized to true;
 * ConfigureLocalization has an empty body.
 */
using MiteVelToolkit.Localization;
using System.ComponentModel.Composition;
using MiteVelToolkit.Plugins;
using MetricsAPI;

namespace MetricsPL
{
    /// <summary>
    /// Shared creation makes every importer get one instance, so all of them see the same
    /// IsInitialized value.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(MiteVelToolkit.Plugins.IModuleInit))]
    public class MetricsModuleInit : IModuleInit
    {
        [Import]
        private ILocalizationService _localizationService;

        public void Initialize()
        {
            IsInitialized = true;
        }

        public void ConfigureLocalization()
        {

        }
        public bool IsInitialized
        {
            get;
            set;
        }
    }
}
