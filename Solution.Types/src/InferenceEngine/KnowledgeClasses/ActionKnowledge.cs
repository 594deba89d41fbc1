using System;
using System.Collections.Generic;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// <summary>
    /// A piece of knowledge that can be acted on: a diagnostic or a fix. ActionUri names the script
    /// in the scripts folder that performs it.
    /// </summary>
    [Serializable]
    public abstract class ActionKnowledge
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ActionUri { get; set; }
    }

    /// <summary>
    /// A diagnostic: its script looks for the symptoms it generates.
    /// </summary>
    [Serializable]
    public class DiagnosticActionKnowledge : ActionKnowledge
    {
        public DiagnosticActionKnowledge()
        {
            GeneratesSymptomIds = new List<string>();
        }

        /// <summary>"sc:" ids of the symptoms the diagnostic reports.</summary>
        public List<string> GeneratesSymptomIds { get; set; }
    }
}
