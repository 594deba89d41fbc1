/*
 * WCF service object, run by MemoryMechanicHost as one instance that may serve calls concurrently.
 * It reports the memory tool's localized name, description and branding, and whether the license
 * allows it to run.
 */
using System;
using System.ComponentModel.Composition;
using MiteVelToolkit.ConfigFile;
using MiteVelToolkit.Localization;
using PELVOVANIntegrations.Tools;
using System.ServiceModel;

namespace JalreZa.MemoryMechanicWcf
{   // ReSharper disable InconsistentNaming
    [Export(typeof(IMemoryMechanic))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class MemoryMechanic : IMemoryMechanic
    {
        [Import] private ILocalizationService _localization;

        public string ToolName { get { return this._localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "10.2.1_ToolName_148"); } }
        public string ToolDescription { get { return this._localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "10.2.1_ToolDescription_149"); } }
        public string ToolBranding { get { return this._localization.GetLocalizedResource<string>(Constants.PLUGIN_NAME, "5.20_LinkedText_6"); } }
        /// <summary>
        /// Each read builds a new IoloCommon, so no status is cached between reads and every call
        /// does a new license lookup.
        /// </summary>
        public bool CanRun { get { return new IoloCommonWcf.IoloCommon().CanIoloRun; } }
    }
    // ReSharper restore InconsistentNaming
}
