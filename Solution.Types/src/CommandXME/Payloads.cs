using System;
using System.Collections.Generic;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.Types.CommandXME
{
    /// <summary>A fix to run for a problem; it crosses processes BinaryFormatter-serialized.</summary>
    [Serializable]
    public class ScriptExecutionPayload
    {
        public FixActionKnowledge FixAction { get; set; }
        public ProblemKnowledge Problem { get; set; }
    }

    /// <summary>What a script run gave back: the knowledge it ran and the errors it raised.</summary>
    [Serializable]
    public class PowerShellExecutionResultPayload
    {
        public ActionKnowledge Knowledge { get; set; }
        public Exception[] Exceptions { get; set; }
    }

    /// <summary>The diagnostics to schedule and the runs already persisted, for the scheduler.</summary>
    public class RetrievedScheduleCollection
    {
        public List<DiagnosticActionKnowledge> Diagnostics { get; set; }
        public List<ScheduleKnowledge> PersistedSchedule { get; set; }
    }
}
