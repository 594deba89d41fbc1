using System.Collections.Generic;
using Solution.InferenceEngineCore.Graphs;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// Holds the solution knowledge and the user context, and infers from them the problems of
    /// this machine, their solutions, the diagnostics to run and the feedback still owed.
    /// </summary>
    public interface ISolutionReasoner
    {
        UserContextGraph UserContext { get; set; }
        SolutionsGraph SolutionKnowledge { get; set; }
        InferencesGraph Inferences { get; }

        /// <summary>The language of the knowledge texts to take.</summary>
        string LanguageString { get; }

        void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl);
        void AssertContext(string turtleStringAssertions);
        void RetractContext(string turtleStringAssertions);

        /// <summary>
        /// Adds the triples to the user context; with replaceEntireSubject, each subject they
        /// describe loses what it held before. True when the context changed.
        /// </summary>
        bool UpdateContext(string turtleStringAssertions, bool replaceEntireSubject);

        void AssertSolutionKnowledge(string turtleStringAssertions);
        void RetractSolutionKnowledge(string turtleStringAssertions);

        /// <summary>Updates the context with the triples given, if any, and infers anew.</summary>
        void UpdateInferences(string turtleStringAssertions);

        void RetractContextWithSubjectId(string id);
        void RetractContextWithObjectId(string id);
        List<string> GetDismissedProblemIdsFromUserContext();
        ComponentKnowledge GetComponentKnowledge();
        List<ScheduleKnowledge> GetScheduleFromUserContext();
        List<string> GetAlertedProblemIds();
        void SetAlertedProblemIds(List<string> problemIds);
        List<ProblemKnowledge> GetAllProblems();
        List<DiagnosticActionKnowledge> GetAllDiagnostics();
    }
}
