using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine.Enums;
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

    /// <summary>
    /// Lets a binary formatter build only the types a <see cref="ScriptExecutionPayload"/> holds; any other type
    /// in the bytes from another process is refused before it is built.
    /// </summary>
    public sealed class ScriptExecutionPayloadBinder : SerializationBinder
    {
        private static readonly Type[] PayloadTypes =
        {
            typeof(ScriptExecutionPayload), typeof(FixActionKnowledge), typeof(SolutionKnowledge), typeof(UnknownSolutionKnowledge),
            typeof(ProblemKnowledge), typeof(UnknownProblemKnowledge), typeof(TimeUnit), typeof(List<string>), typeof(DateTime?)
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Array.Find(PayloadTypes, t => t.FullName == typeName && t.Assembly.GetName().Name == new AssemblyName(assemblyName).Name);
            if (type == null)
            {
                throw new SerializationException("Type " + typeName + " is not part of a fix-execution payload");
            }
            return type;
        }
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
