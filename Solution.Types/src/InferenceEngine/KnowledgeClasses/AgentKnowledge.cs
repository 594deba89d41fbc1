using System;
using System.Collections.Generic;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// <summary>
    /// What the engine knows of this machine's agent: the problems it saw resolved, the last fix
    /// report, and the fixes whose feedback is still missing or due to be asked for.
    /// </summary>
    [Serializable]
    public class AgentKnowledge
    {
        public AgentKnowledge()
        {
            ProblemsResolved = new List<string>();
            MissingFeedbacks = new List<MissingFeedbackKnowledge>();
            RequestFeedbacks = new List<RequestFeedbackKnowledge>();
        }

        public string Id { get; set; }
        public List<string> ProblemsResolved { get; set; }
        public SolutionReportKnowledge SolutionReport { get; set; }
        public List<MissingFeedbackKnowledge> MissingFeedbacks { get; set; }
        public List<RequestFeedbackKnowledge> RequestFeedbacks { get; set; }
    }

    /// <summary>A symptom seen on this machine.</summary>
    [Serializable]
    public class SymptomKnowledge
    {
        public string Id { get; set; }
        public DateTime? TimeStamp { get; set; }
        public DateTime? FirstDetectedTime { get; set; }
    }

    /// <summary>The report of a fix that ran: its results and the errors it raised.</summary>
    [Serializable]
    public class SolutionReportKnowledge
    {
        public SolutionReportKnowledge()
        {
            Results = new List<string>();
            Exceptions = new List<string>();
        }

        public string Id { get; set; }
        public string ProblemId { get; set; }
        public string SolutionId { get; set; }
        public DateTime? TimeStamp { get; set; }
        public List<string> Results { get; set; }
        public List<string> Exceptions { get; set; }
    }

    /// <summary>A fix that ran for a problem and that the user has not yet said helped or not.</summary>
    [Serializable]
    public class MissingFeedbackKnowledge
    {
        public string ProblemId { get; set; }
        public string SolutionId { get; set; }
    }

    /// <summary>A missing feedback whose time to ask the user has come.</summary>
    [Serializable]
    public class RequestFeedbackKnowledge
    {
        public string ProblemId { get; set; }
        public string SolutionId { get; set; }
        public DateTime? AskForFeedbackOn { get; set; }
    }

    /// <summary>When a diagnostic (Id, "sc:" prefixed) runs next.</summary>
    [Serializable]
    public class ScheduleKnowledge
    {
        public string Id { get; set; }
        public DateTime RunOn { get; set; }
    }
}
