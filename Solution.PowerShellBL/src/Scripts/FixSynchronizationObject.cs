/*
 * A serializable PowerShell synchronization object for fix actions; ScriptManager creates one for
 * each fix-action run.
 */
using System;
using Solution.ServiceCore.Actions;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    [Serializable]
    public class FixSynchronizationObject : BaseScriptSynchronizationObject<FixActionKnowledge>
    {
        public FixSynchronizationObject(KnowledgeAction<FixActionKnowledge> action) : base(action)
        {
        }
    }
}
