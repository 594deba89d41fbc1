namespace Solution.InferenceEngineBL.Watchers
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using Solution.InferenceEngineCore.Graphs;
    using Solution.InferenceEngineCore.Reasoners;
    using Solution.ServiceCore.Helpers;
    using Solution.Types.InferenceEngine;
    using Solution.Types.Logger;
    using MiteVelToolkit.App;
    using MiteVelToolkit.PubSub;

    /// <summary>
    /// The user context watcher watches for changes on the UserContext.ttl file. When the file is changed
    /// by an external entity, it updates the 'greater' inference engine with the new context so that
    /// service solutions can draw intelligence using the new context information.
    ///
    /// To avoid unnecessarily updating the large inference engine, the changes to the context file is analyzed to
    /// determine if any relevant component knowledge has been updated (such as geographical location - Country, Language)
    /// before updating the 'greater' inference engine.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserContextComponentWatcher : BaseFileWatcher
    {
        ISolutionInferenceEngine ActualInferenceEngine;
        // Temporary context management inference engine
        ISolutionReasoner _inferenceEngine;
        readonly Solution.Types.Logger.LoggerEx _logger = Solution.Types.Logger.LoggerEx.Instance;
        string _oldCountry = String.Empty;
        string _oldLanguage = String.Empty;

        public UserContextComponentWatcher()
            : base(ConfigHelper.KnowledgeStoreFolder, "UserContext.ttl")
        {
        }

        /// <summary>
        /// The small reasoner is created on first use and reused, so each change only clears and
        /// reloads its user context.
        /// </summary>
        ISolutionReasoner TemporaryInferenceEngine
        {
            get { return _inferenceEngine ?? (_inferenceEngine = new SimpleReasoner()); }
        }

        protected override void FileChanged(object sender, FileSystemEventArgs e)
        {
            string finalContext = UserContextFileHelper.ReadContext();

            // The context is cleared before loading so triples from an earlier version of the file
            // do not linger.
            this.TemporaryInferenceEngine.UserContext.Clear();
            this.TemporaryInferenceEngine.UserContext.LoadFromTurtleString(finalContext);
            _logger.Trace(">> UserContextComponentWatcher.FileChanged()");

            ComponentKnowledge componentKnowledge = TemporaryInferenceEngine.GetComponentKnowledge();
            // An empty result skips the rebuild but still records its values below, so the next
            // non-empty context is compared against them.
            if (!componentKnowledge.IsEmpty())
            {
                // The large engine is rebuilt only when country or language differ from the last
                // seen values; the first non-empty context always differs from the initial empty
                // strings.
                if (componentKnowledge.Country != _oldCountry || componentKnowledge.Language != _oldLanguage)
                {
                    _logger.Trace("   Component information is new or different from previous data");
                    // The knowledge store is chosen by the new language, so a language change
                    // loads a different store.
                    string knowledgeStore = KnowledgeStoreFileHelper.ReadContent(componentKnowledge.Language);
                    // Assumes Initialize has been called; otherwise the engine field is null here.
                    ActualInferenceEngine.InitializeWithContextTtl(knowledgeStore, finalContext);
                    ActualInferenceEngine.UpdateInferences(string.Empty);
                    Logger.Debug("    Inferences updated - publishing command to any listeners");

                    var xCommunication = new CrossPluginCommandXME
                    {
                        Command = "KnowledgeStoreUpdated"
                    };

                    CrossModuleCommunication<CrossPluginCommandXME>.Publish(xCommunication);
                }
            }

            _oldCountry = componentKnowledge.Country;
            _oldLanguage = componentKnowledge.Language;
            _logger.Trace("<< UserContextComponentWatcher.FileChanged()");
        }

        public void Initialize(ISolutionInferenceEngine inferenceEngine)
        {
            this.ActualInferenceEngine = inferenceEngine;
        }
    }
}
