/*
 * Extends the executor contract for one kind of action knowledge: it tells which action URIs it
 * handles, runs an action asynchronously with string parameters returning a synchronization
 * object, and shuts down.
 */
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Contracts
{
    public interface IKnowledgeActionExecution<T> : IActionExecution where T : ActionKnowledge
    {
         ActionSynchronizationObject<T> ExecuteAsync(KnowledgeAction<T> action, params string[] parameters);
         bool CanHandleActionUri(string actionUri);
         void Shutdown();
    }
}
