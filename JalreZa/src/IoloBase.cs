using System;
using System.ComponentModel.Composition;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using PELVOVANIntegrations.Tools;

namespace JalreZa
{
    /// <summary>
    /// Base for tools whose permission to run comes from the imported IIoloCommon. Derived classes
    /// supply name and description; branding is shared.
    /// </summary>
    public abstract class IoloBase : ICommonTool
    {
        [Import]
        private IIoloCommon _ioloCommon;

        [Import]
        private ILocalizationService _localizationService;

        // Tool names and descriptions have been pushed down onto abstract classes to be instantiated, they have context in their implementation
        // Also make them virtual in case this doesn't happen, could occur example being device driver updater, or ms defender as they have both gui version and just command line version

        public virtual string ToolName { get { throw new NotSupportedException(); } }

        public virtual string ToolDescription { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Every derived tool reads the same resource key, so all show identical branding text.
        /// </summary>
        public String ToolBranding { get { return (_localizationService.GetLocalizedResource(Constants.PLUGIN_NAME, "5.20_LinkedText_6")).ToString(); } }

        /// <summary>
        /// If true then Tool I able to run, if false Iolo says no
        /// There if for a varierety of reasons
        /// </summary>
        public bool CanRun { get { return _ioloCommon.CanIoloRun; } }


    }
}
