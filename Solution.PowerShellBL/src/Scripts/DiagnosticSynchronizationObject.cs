/*
 * Binds the PowerShell-backed synchronization object to diagnostic actions; ScriptManager creates
 * one for each diagnostic run.
 */
using Solution.ServiceCore.Actions;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    public class DiagnosticSynchronizationObject : BaseScriptSynchronizationObject<DiagnosticActionKnowledge>
    {
        public DiagnosticSynchronizationObject(KnowledgeAction<DiagnosticActionKnowledge> action) : base(action)
        {
        }
    }
}
