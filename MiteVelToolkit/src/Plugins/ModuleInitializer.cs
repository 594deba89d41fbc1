using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using MiteVelToolkit.Logger;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// Starts the modules of the loaded plug-ins: every module's localization first, so that any
    /// module's start can use any plug-in's strings, then each module's Initialize. A module that
    /// is already initialized is left alone, and one that fails is logged and skipped.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInitializer
    {
        [Import(AllowDefault = true)]
        private ILogger _logger;

        public void Initialize(IEnumerable<Lazy<IModuleInit>> modules)
        {
            var pending = new List<IModuleInit>();
            foreach (var module in modules)
            {
                Run(module.Value.ToString(), () =>
                {
                    if (!module.Value.IsInitialized)
                    {
                        module.Value.ConfigureLocalization();
                        pending.Add(module.Value);
                    }
                });
            }

            foreach (var module in pending)
            {
                Run(module.ToString(), module.Initialize);
            }
        }

        private void Run(string module, Action step)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log(string.Format("Module {0} failed to start: {1}", module, ex), Category.Exception, Priority.High);
                }
            }
        }
    }
}
