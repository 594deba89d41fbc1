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

        /// <summary>
        /// Must be called before any file event or collection runs, since Engine is used without a
        /// null check.
        /// </summary>
        public void Initialize(ISolutionInferenceEngine inferenceEngine)
        {
            this.Engine = inferenceEngine;
        }

        /// <summary>
        /// Recomputes inferences and writes them to Inferences.xml, keeping the previous file as
        /// Inferences-old.xml. Every failure is logged and swallowed, so callers continue either
        /// way.
        /// </summary>
        public void UpdateInferencesXml()
        {
            Logger.Trace(">> SymptomsWatcher.UpdateInferencesXml()");
            try
            {

                Engine.UpdateInferences(string.Empty);

                InferenceGram results = Engine.GetInferenceGram();
                string inferencesFile = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
                string oldInferencesFile = Path.Combine(ConfigHelper.InferencesFolder, "Inferences-old.xml");

                if (File.Exists(inferencesFile))
                {
                    Logger.Trace("Deleting old inference file.");
                    if (File.Exists(oldInferencesFile)) File.Delete(oldInferencesFile);

                    // An IOException, such as the file being held open by a reader, is retried up
                    // to 10 times at 150 ms intervals, about 1.5 s in all. After that the loop
                    // ends without the move and serialization is still attempted.
                    int attempt = 0;
                    do
                    {
                        try
                        {
                            File.Move(inferencesFile, oldInferencesFile);
                            break;
                        }
                        catch (IOException)
                        {
                            Logger.Debug("Failed to backup existing inferences file. Attempt #{0}", attempt);
                            attempt++;
                            Thread.Sleep(150);
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorException("Failed to backup inferences file", ex, LoggerEx.LoggingFilter.None);
                            throw;
                        }
                    }
                    while (attempt < 10);
                }

                SerializationHelper.SerializeToXml(results, inferencesFile);

                Logger.Trace("Serializing results to file {0}", inferencesFile);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Failed to update Inferences.xml", ex);
            }

            Logger.Trace("<< SymptomsWatcher.UpdateInferencesXml()");
        }

        protected void InitializeInferenceEngine()
        {
            // The knowledge store is picked by the current user language, mirroring what the
            // context watcher does on a language change.
            var userlanguage = KnowledgeStoreFileHelper.ReadContent(UserContextHelper.Language);
            var userContext = UserContextFileHelper.ReadContext();

            Engine.InitializeWithContextTtl(userlanguage, userContext);
        }

    }
}
