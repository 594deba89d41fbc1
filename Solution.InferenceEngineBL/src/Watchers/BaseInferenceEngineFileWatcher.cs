/*
 * Adds a shared inference engine to the file watcher base, and Initialize must supply it before
 * UpdateInferencesXml or InitializeInferenceEngine is called, since both use it directly.
 * InitializeInferenceEngine reloads the engine from the stored language content and the user
 * context file, and UpdateInferencesXml recomputes its inferences.
 */
namespace Solution.InferenceEngineBL.Watchers
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Threading;
    using Solution.ServiceCore.Helpers;
    using Solution.Types.InferenceEngine;
    using Solution.Types.Logger;

    public abstract class BaseInferenceEngineFileWatcher : BaseFileWatcher
    {
        protected ISolutionInferenceEngine Engine;

        protected BaseInferenceEngineFileWatcher(string path, string filter) 
            : base(path, filter)
        {
        }

        public void Initialize(ISolutionInferenceEngine inferenceEngine)
        {
            this.Engine = inferenceEngine;
        }

        public void UpdateInferencesXml()
        {
            Logger.Trace(">> SymptomsWatcher.UpdateInferencesXml()");
            try
            {

                Engine.UpdateInferences(string.Empty);
            }
            catch (Exception ex)
            {
                // Swallowed after logging, so callers such as symptom collection go on to alert
                // the user even when the update fails.
                Logger.ErrorException("Failed to update Inferences.xml", ex);
            }

            Logger.Trace("<< SymptomsWatcher.UpdateInferencesXml()");
        }

        public void InitializeInferenceEngine()
        {
            var userlanguage = KnowledgeStoreFileHelper.ReadContent(UserContextHelper.Language);
            var userContext = UserContextFileHelper.ReadContext();

            Engine.InitializeWithContextTtl(userlanguage, userContext);
        }

    }
}
