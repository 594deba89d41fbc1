using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace MiteVelToolkit.App
{
    /// <summary>
    /// The start of every WPF program of the suite. Run composes the program: one catalog, with the
    /// framework's own parts, and a container over it that AppCore.ApplicationService resolves
    /// from; then the program configures itself (ConfigureHost, ConfigureHostCatalogs), decides
    /// whether this instance may run (ValidateRunningHostProcesses), starts its services
    /// (ConfigureDefaultServices) and shows its shell (CreateShell). Once the shell is up, the
    /// plug-in assemblies beside the program join the same catalog, their modules start, and the
    /// plug-ins hear PluginLoadXME and then the command line (CommandLineParametersXME).
    /// </summary>
    public abstract class BaseBootstrapper
    {
        public const string PLUGINS_LOADING = "PluginsLoading";

        private readonly AggregateCatalog _catalog = new AggregateCatalog();
        private ILogger _logger;
        private bool _exiting;

        protected BaseBootstrapper(string[] commandLineArguments)
        {
            CommandLineArguments = commandLineArguments ?? new string[0];
        }

        protected string[] CommandLineArguments { get; private set; }

        protected CompositionContainer Container { get; private set; }

        protected ILogger Logger
        {
            get { return _logger ?? (_logger = Container.GetExportedValue<ILogger>()); }
        }

        /// <summary>Sets what the program is (AppCore.HostProcess) and its localization.</summary>
        protected abstract void ConfigureHost();

        /// <summary>Adds the program's own assemblies to the catalog.</summary>
        protected abstract void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog);

        /// <summary>Starts the services the program offers; overrides call the base first.</summary>
        protected virtual void ConfigureDefaultServices()
        {
        }

        /// <summary>
        /// False when this instance is not to run (another one does). The programs that allow
        /// one instance only override it.
        /// </summary>
        protected virtual bool ValidateRunningHostProcesses()
        {
            return true;
        }

        /// <summary>The program's main window, or null when the program is not to run.</summary>
        protected abstract Window CreateShell();

        public void Run()
        {
            Application.Current.Exit += (sender, e) => _exiting = true;

            _catalog.Catalogs.Add(new AssemblyCatalog(typeof(BaseBootstrapper).Assembly));
            var screensByName = new Plugins.PluginViewExportProvider();
            Container = new CompositionContainer(_catalog, true, screensByName);
            screensByName.SourceProvider = Container;
            AppCore.AppCore.ApplicationService = new ContainerApplicationService(Container);
            AppCore.AppCore.PropertyBag[PLUGINS_LOADING] = new EventWaitHandle(false, EventResetMode.ManualReset);
            AppCore.AppCore.StateManager = new StateManager.StateManager();

            ConfigureHost();
            ConfigureHostCatalogs(_catalog);

            if (!ValidateRunningHostProcesses())
            {
                Application.Current.Shutdown();
                return;
            }

            ConfigureDefaultServices();

            Window shell = CreateShell();
            // ShutdownMode is OnExplicitShutdown while the program starts, so a program without a
            // shell must end here; CreateShell may also have ended it (an intro window declined).
            if (shell == null || _exiting)
            {
                Application.Current.Shutdown();
                return;
            }
            Application.Current.MainWindow = shell;
            shell.Show();

            // The plug-ins join once the shell's own parts are composed and its window shows.
            shell.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(LoadPlugins));
        }

        /// <summary>
        /// Adds each plug-in assembly beside the program (a DLL built on this framework) to the
        /// catalog, starts the modules, and tells the plug-ins.
        /// </summary>
        private void LoadPlugins()
        {
            var loading = (EventWaitHandle)AppCore.AppCore.PropertyBag[PLUGINS_LOADING];
            loading.Reset();
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                AddPlugin(file);
            }
            loading.Set();

            Container.GetExportedValue<ModuleInitializer>().Initialize(Container.GetExports<IModuleInit>().ToList());

            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME
            {
                LoadEvent = true,
                EventTarget = typeof(ModuleInitializer).Name
            });
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME
            {
                LoadEvent = true,
                InitializedEvent = true
            });
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME
            {
                CommandLineParameters = CommandLineArguments
            });
        }

        private void AddPlugin(string file)
        {
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(file);
                if (_catalog.Catalogs.OfType<AssemblyCatalog>().Any(c => AssemblyName.ReferenceMatchesDefinition(c.Assembly.GetName(), name)))
                {
                    return;
                }
                Assembly assembly = Assembly.LoadFrom(file);
                if (assembly.GetReferencedAssemblies().Any(r => r.Name == typeof(BaseBootstrapper).Assembly.GetName().Name))
                {
                    _catalog.Catalogs.Add(new AssemblyCatalog(assembly));
                }
            }
            catch (Exception ex)
            {
                // A file that is no assembly, or a plug-in that can't join, is left out.
                Logger.Log(string.Format("Plug-in {0} not loaded: {1}", file, ex), Category.Exception, Priority.High);
            }
        }
    }
}
