using System;
using System.ComponentModel.Composition;
using System.Linq;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using SelfHealAPI;
using SelfHealBL.SelfHealWCF;

namespace SelfHealBL
{
    /// <summary>
    /// The plug-in's start: in the administrative process it opens the self-heal service that the
    /// launchers of the other processes call (SelfHealAdminProxy). The shell starts the tray with
    /// -selfupdate once its window shows, so that the suite's own update is checked: that is
    /// CheckMiteVelUpdateNow.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SelfHealModuleInit : IModuleInit
    {
        private const string COMMAND_PARAM_SELF_UPDATE = "-selfupdate";

        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.Background);
            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                SelfHealAdminHost host = new SelfHealAdminHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("SelfHealBL", host);
            }
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            if (xme.CommandLineParameters.Any(p => string.Equals(p, COMMAND_PARAM_SELF_UPDATE, StringComparison.OrdinalIgnoreCase)))
            {
                AppCore.ApplicationService.GetInstanceOf<ISelfHeal>().CheckMiteVelUpdateNow();
            }
        }
    }
}
