using System.ComponentModel.Composition;
using MiteVelToolkit.Plugins;
using Solution.InferenceEngineBL.Watchers;

namespace Solution.InferenceEngineBL
{
    /// <summary>
    /// Starts the engine in the process that loads this plug-in: one inference engine, loaded with
    /// the knowledge store of the user's language and the user context, is handed to both
    /// watchers, which then watch for the files dropped for it. The diagnostics scheduler starts
    /// before them, so that it hears of the diagnostics from their first collection.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InferenceEngineModuleInit : IModuleInit
    {
        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;

            var engine = new Solution.InferenceEngineCore.InferenceEngine.InferenceEngine();
            var symptomsWatcher = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<SymptomsWatcher>();
            var userContextWatcher = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<UserContextComponentWatcher>();
            symptomsWatcher.Initialize(engine);
            userContextWatcher.Initialize(engine);
            symptomsWatcher.InitializeInferenceEngine();
            var actionManager = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<Solution.ServiceCore.Contracts.IActionManager>();
            actionManager.Initialize();
            actionManager.Start();
            userContextWatcher.Start();
            symptomsWatcher.Start();
        }
    }
}
