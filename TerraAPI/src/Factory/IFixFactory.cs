using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraAPI.Factory
{
    /// <summary>Runs a fix for a problem in this process and reports what it did.</summary>
    public interface IFixFactory
    {
        /// <summary>Starts the fix; null when no executor is loaded.</summary>
        ActionSynchronizationObject<FixActionKnowledge> Execute(FixActionKnowledge fixAction, ProblemKnowledge problem);

        /// <summary>Writes the fix's report for the engine (solutionReport_*.ttl in the symptoms folder).</summary>
        void SaveSolutionReport(FixActionKnowledge knowledge, ProblemKnowledge problem, BaseSynchronizationObject sync);
    }
}
