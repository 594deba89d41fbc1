using System;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Actions
{
    /// <summary>
    /// A diagnostic to run: its script looks for the symptoms the diagnostic generates.
    /// </summary>
    [Serializable]
    public class DiagnosticAction : KnowledgeAction<DiagnosticActionKnowledge>
    {
        public DiagnosticAction(DiagnosticActionKnowledge diagnostic)
            : base(diagnostic)
        {
        }
    }
}
