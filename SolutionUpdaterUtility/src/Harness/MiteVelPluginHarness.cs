/*
 * Hosts plugins through MEF. Run builds a container over an aggregate catalog, lets a subclass
 * configure the host, finds each plugin assembly named in the start info under the root plugin
 * folder and adds its parts to the catalog. It then optionally initializes the IModuleInit exports
 * and publishes load events. A wait handle kept in AppCore's property bag is reset while plugins
 * load and set afterward, so other code can wait for loading to finish. The steps in Run must keep
 * their order, because the container has to exist before services or plugins are resolved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Solution.Types.Logger;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.StateManager;

namespace Solution.Updater.Utility.Harness
{
    public abstract class MiteVelPluginHarness : IApplicationService
    {
        /// <summary>
        /// Shared by the container and every plugin load. AggregateCatalog raises change
        /// notifications, so assemblies added after the container is built still become visible to
        /// it.
        /// </summary>
        private readonly AggregateCatalog _catalog;

        protected MiteVelPluginHarness()
        {
            _catalog = new AggregateCatalog();
            // Created signaled and manual-reset, so anything that waits on it before loading
            // starts passes straight through until LoadPlugins resets it.
            AppCore.PropertyBag.Add("PluginsLoading", new EventWaitHandle(true, EventResetMode.ManualReset));
        }

        #region Composition Services

        public CompositionContainer Container { get; private set; }

        #endregion

        protected HarnessStartInfo StartInfo;
        private LoggerEx _logger;
        protected LoggerEx Logger
        {
            get
            {
                // Resolved on first use and cached, so later reads reuse the same instance.
                return _logger ?? (_logger = LoggerEx.Instance);
            }
        }
        private ModuleInitializer _moduleInitializer;

        protected abstract void ConfigureHost();
        protected abstract void ConfigureHostCatalogs(AggregateCatalog catalog);

        #region Instance resolution convenience

        /// <summary>
        /// Container is only assigned during Run, so these helpers need Run to have started.
        /// GetExportedValue throws when no export or several exports match.
        /// </summary>
        public T GetInstanceOf<T>()
        {
            T instanceOf = Container.GetExportedValue<T>();
            return instanceOf;
        }

        public T GetInstanceOf<T>(string contractName)
        {
            return Container.GetExportedValue<T>(contractName);
        }

        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName)
        {
            return Container.GetExport<T, TMetadata>(contractName);
        }

        /// <summary>
        /// Unlike the single-instance helpers, this returns an empty list when nothing matches.
        /// </summary>
        public List<T> GetManyInstancesOf<T>()
        {
            return Container.GetExportedValues<T>().ToList();
        }

        #endregion

        public void Shutdown()
        {
            AppCore.PropertyBag.Remove("PluginsLoading");
        }

        /// <summary>
        /// Each step depends on the one before: the container is built before host services use it,
        /// and services exist before plugins load. Any exception is logged and swallowed, so the
        /// remaining steps are skipped and the caller sees no error.
        /// </summary>
        public void Run(HarnessStartInfo startInfo)
        {
            StartInfo = startInfo;
            try
            {
                // Set MiteVelToolkit to use the harnes
                AppCore.ApplicationService = this;

                ConfigureDefaultCatalogs(_catalog);

                ConfigureHost();

                ConfigureHostCatalogs(_catalog);

                ConfigureDefaultServices();

                AppCore.StateManager = new StateManager();

                LoadPlugins();

                BeforePluginInitialization();

                InitializePlugins();

                PostPluginInitialization();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Harness run failed", ex);
            }
        }

        #region Plugins

        private void LoadPlugins()
        {
            // Reset so that waiters block for the whole load. Only a contract-mismatch exception
            // is caught here.
            var pluginEvent = (EventWaitHandle)AppCore.PropertyBag["PluginsLoading"];
            pluginEvent.Reset();
            try
            {
                ComposePlugin(_catalog);
            }
            catch (CompositionContractMismatchException cte)
            {
                if (Logger != null)
                {
                    Logger.ErrorException(
                        "Plugin initialization failed.", 
                        cte);
                }
            }
            finally
            {
                // This sets the handle whether or not loading succeeded, so waiters are always
                // released. Other exceptions still propagate to Run after this runs.
                pluginEvent.Set();
            }
        }

        private void ComposePlugin(AggregateCatalog aggregateCatalog)
        {
            foreach (var plugin in StartInfo.Plugins)
            {
                // For plugin Foo with Aspect.PL this gives FooPL.dll. If no assembly is found, the
                // retry below looks for FooPL.dll inside a folder named Foo.
                string pluginFileName = string.Format("{0}{1}.dll", plugin.PluginName, plugin.PluginAspect);
                Assembly assembly = LoadAssembly(pluginFileName);
                if (assembly != null)
                {
                    Logger.Info("Loading plugin {0}", pluginFileName);
                    LoadPlugin(assembly, aggregateCatalog);
                }
                else
                {
                    // try in plugin subfolder
                    pluginFileName = Path.Combine(plugin.PluginName, pluginFileName);
                    assembly = LoadAssembly(pluginFileName);
                    if (assembly != null)
                    {
                        Logger.Info("Loading plugin {0}", pluginFileName);
                        LoadPlugin(assembly, aggregateCatalog);
                    }
                }
            }
        }

        private Assembly LoadAssembly(string pluginFileName)
        {
            // Reuses an assembly already loaded in the domain when its manifest module's scope
            // name matches, ignoring case, so it is not loaded twice. Otherwise the plugin tree is
            // searched.
            var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(a => a.ManifestModule.ScopeName.ToLowerInvariant() == pluginFileName.ToLowerInvariant());
            if(loadedAssembly != null)
            {
                return loadedAssembly;
            }

            string fileFolder;
            if (string.IsNullOrEmpty(pluginFileName) || !FileExistsRecursive(StartInfo.RootPluginFolder, pluginFileName, out fileFolder))
            {
                Logger.Error(string.Format("Couldn't find '{0}' under {1} tree!", pluginFileName, StartInfo.RootPluginFolder));
                return null;
            }
            string fileName = Path.Combine(fileFolder, pluginFileName);
            return Assembly.LoadFrom(fileName);
        }

        /// <summary>
        /// Searches depth-first. It checks rootPath itself, then recurses into each subdirectory in
        /// the order GetDirectories returns them, and stops at the first match. foundFolder is null
        /// when nothing is found. Because filename may contain a folder part, Foo/FooPL.dll matches
        /// in any folder that has a Foo subfolder.
        /// </summary>
        private bool FileExistsRecursive(string rootPath, string filename, out string foundFolder)
        {
            if (File.Exists(Path.Combine(rootPath, filename)))
            {
                foundFolder = rootPath;
                return true;
            }
            foreach (var subpath in Directory.GetDirectories(rootPath))
            {
                if (FileExistsRecursive(subpath, filename, out foundFolder)) return true;
            }
            foundFolder = null;
            return false;
        }

        /// <summary>
        /// Lets the catch-all below also catch corrupted-state exceptions on .NET Framework, so
        /// those are logged here and not passed on.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void LoadPlugin(Assembly assembly, AggregateCatalog aggregateCatalog)
        {
            try
            {

                Logger.Debug(string.Format("Loaded {0}", assembly.FullName));
                AssemblyCatalog assemblycat = new AssemblyCatalog(assembly);
                Logger.Info(string.Format("Assembly catalog created"));
                // Adding the catalog to the aggregate is what makes the plugin's parts resolvable
                // through Container.
                aggregateCatalog.Catalogs.Add(assemblycat);
                Logger.Trace("Assembly catalog added to container");

            }
            catch (ReflectionTypeLoadException ex)
            {
                if (Logger != null)
                {
                    Logger.ErrorException(string.Format("ReflectionTypeLoaderException on plugin {0}", assembly.FullName), ex);
                    Logger.Error("=====================================");
                    int counter = 1;
                    // Loader exceptions are numbered from 1 in the log.
                    foreach (var exception in ex.LoaderExceptions)
                    {
                        Logger.ErrorException(string.Format("Exception {0}:", counter++), exception);
                    }
                    Logger.Error("=====================================");
                }
            }
            catch (Exception ex)
            {
                if (Logger != null)
                {
                    Logger.ErrorException(string.Format("General Exception on plugin {0}", assembly.FullName), ex);
                }
            }
        }
        #endregion

        #region Plugin initialization

        protected virtual void BeforePluginInitialization() { }

        /// <summary>
        /// Skipped entirely when StartInfo.InitializePlugins is false. The exports are lazy, so
        /// module instances are created only when their values are requested. Initialize is not
        /// called when there are no modules.
        /// </summary>
        private void InitializePlugins()
        {
            if (StartInfo.InitializePlugins)
            {
                // GetExportedValue throws unless exactly one ModuleInitializer export exists, and
                // Run catches and logs that exception.
                _moduleInitializer = Container.GetExportedValue<ModuleInitializer>();

                var modules = Container.GetExports<IModuleInit>().ToList();
                if (modules.Any())
                {
                    _moduleInitializer.Initialize(modules);
                }
            }
        }

        /// <summary>
        /// Runs whether or not plugins were initialized. The first event is addressed to
        /// ModuleInitializer by type name. The second has no target and has InitializedEvent set.
        /// </summary>
        protected virtual void PostPluginInitialization()
        {
#pragma warning disable 612,618
            // Guarantee that the ModuleInitializer actually receives the event
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME
#pragma warning restore 612,618
            {
                LoadEvent = true,
                EventTarget = typeof (ModuleInitializer).Name
            });

            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME
            {
                LoadEvent = true,
                InitializedEvent = true
            });
        }
        #endregion

        #region Container Setup

        /// <summary>
        /// Registers the harness and toolkit assemblies before any plugin is added, then creates a
        /// thread-safe container over the shared catalog.
        /// </summary>
        private void ConfigureDefaultCatalogs(AggregateCatalog catalog)
        {
            // Setup a catalog for the harness to load
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(Harness.MiteVelPluginHarness).Assembly));

            // Setup a catalog for the MiteVelToolkit
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(AppCore).Assembly));

            // Initialize the container
            Container = new CompositionContainer(catalog, true);
        }

        /// <summary>
        /// A BufferedLogger taken from the container is registered as the ILogger only when no
        /// ILogger export exists, so an exported logger always takes precedence.
        /// </summary>
        protected virtual void ConfigureDefaultServices()
        {
            if (!Container.GetExports<ILogger>().Any())
            {
                // Provide a fake logger
                Container.ComposeExportedValue<ILogger>(Container.GetExportedValue<BufferedLogger>());
            }
        }

        #endregion
    }
}
