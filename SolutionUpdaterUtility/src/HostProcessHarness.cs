using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using Solution.Updater.Utility.Harness;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;

namespace Solution.Updater.Utility
{
    /// <summary>
    /// The suite's background host processes, each a program of the name the code looks for: the
    /// administrative service (VCAdmin), the agent (VCAgent), the solution engine's host (TerraMain)
    /// and the background collector (MiteVelBackground). The program's host loads, from the folder
    /// beside it, the plug-ins whose modules act in that process and the ones their parts import,
    /// hands them its command line, and runs until "/haltall".
    /// </summary>
    public class HostProcessHarness : MiteVelPluginHarness
    {
        /// <summary>The plug-ins (aspect BL) each program loads, by the program's name, its host's.</summary>
        private static readonly Dictionary<string, string[]> PluginsOfHost = new Dictionary<string, string[]>
        {
            { "VCAdmin", new[] { "SelfHeal", "ManageMyUpdate", "ManageMySoftware", "AdvancedTools", "CommonPlugin", "Notification", "MetricsPhilatelist" } },
            { "VCAgent", new[] { "NetworkDiagnostics", "MetricsPhilatelist", "AdvancedTools", "CommonPlugin", "Notification" } },
            { "TerraMain", new[] { "Solution.InferenceEngine", "Solution.PowerShell", "ProcessBridge", "Notification", "MetricsPhilatelist" } },
            { "MiteVelBackground", new[] { "CollectPOTData", "CommonPlugin", "MetricsPhilatelist" } }
        };

        private readonly string _name;
        private readonly VCHostProcess _host;

        public HostProcessHarness(string name)
        {
            _name = name;
            _host = (VCHostProcess)Enum.Parse(typeof(VCHostProcess), name);
        }

        /// <summary>
        /// The program's start. "/haltall" stops the running host of this name, as the shell's and
        /// the tray's switch does, and ends; any other start runs the host until then.
        /// </summary>
        public static int Main(string name, string[] args)
        {
            bool created;
            var halt = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + name + "_Sync_Event", out created);
            if (args.Length > 0 && args[0].ToLowerInvariant().Equals("/haltall"))
            {
                // An event this call created has no host waiting on it.
                if (!created)
                {
                    halt.Set();
                }
                return 0;
            }

            var harness = new HostProcessHarness(name);
            harness.Start(AppDomain.CurrentDomain.BaseDirectory, args);
            halt.WaitOne();
            harness.Stop();
            return 0;
        }

        private void Start(string pluginFolder, string[] args)
        {
            var startInfo = new HarnessStartInfo { RootPluginFolder = pluginFolder, InitializePlugins = true, LogName = _name + ".log" };
            foreach (string plugin in PluginsOfHost[_name])
            {
                startInfo.Plugins.Add(new SimplePluginDefinition(plugin, Aspect.BL));
            }
            Run(startInfo);
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = args });
        }

        private void Stop()
        {
            if (_host == VCHostProcess.VCAdmin)
            {
                // The premium tools' module releases the tools' objects and answers "CleanupComplete".
                CrossModuleCommunication<ShutdownVCAdmin>.Publish(new ShutdownVCAdmin { EventTarget = "VCAdminShuttingDown" });
            }
            Shutdown();
        }

        protected override void ConfigureHost()
        {
            AppCore.HostProcess = _host;
        }

        protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
        {
            if (_host == VCHostProcess.VCAdmin)
            {
                // The premium tools' plug-in (IoloInit) has no aspect in its name; without it, the
                // catalog is empty.
                catalog.Catalogs.Add(new DirectoryCatalog(StartInfo.RootPluginFolder, "JalreZa.dll"));
            }
        }

        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();
            AppCore.ApplicationService.GetInstanceOf<ILogger>().SetLogName(StartInfo.LogName);
        }
    }
}
