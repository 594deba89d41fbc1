/*
 * Exported through MEF under its own type and non-shared, so each resolution gets a new instance.
 * It adds a fix-action ExecuteAsync to the base class's lifecycle methods by passing the call to
 * the imported script manager; FixActionExecutionHelper resolves it and calls Initialize before
 * executing.
 */
using System.ComponentModel.Composition;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    [Export(typeof (FixScriptExecution))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FixScriptExecution : BaseScriptExecution, IKnowledgeActionExecution<FixActionKnowledge>
    {
        #region Implementation of IKnowledgeActionExecution<FixActionKnowledge>

        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action, params string[] parameters)
        {
            return ScriptManager.ExecuteAsync(action, parameters);
        }

        #endregion
    }
}
