/*
 * Contract for running diagnostic and fix knowledge actions with string parameters, each returning
 * a synchronization object typed to the action's knowledge kind.
 */
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Interfaces
{
    public interface IScriptManager: IActionExecution
    {
        ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters);
        ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action, params string[] parameters);
        /// <summary>
        /// Lets callers test whether this manager handles an action URI before dispatching the
        /// action to it.
        /// </summary>
        bool CanHandleActionUri(string actionUri);
        void Shutdown();
    }
}
