using System.Collections.Generic;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.Types.InferenceEngine
{
    /// <summary>
    /// The engine that reasons over the solution knowledge and the user context; the watchers feed
    /// it the files dropped for it and the alert engine reads what it inferred.
    /// </summary>
    public interface ISolutionInferenceEngine
    {
        void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl);
        void UpdateContext(string turtleStringAssertions, bool replaceEntireSubject);
        void UpdateInferences(string newTurtleStringAssertions);
        InferenceGram GetInferenceGram();
        List<ScheduleKnowledge> GetPersistedSchedule();
        List<DiagnosticActionKnowledge> Diagnostics { get; }
        List<ProblemKnowledge> Problems { get; }
        List<string> AlertedProblemIds { get; set; }
    }
}
