using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// <summary>
    /// A problem inferred from the symptoms seen on this machine, with the ids of its solutions;
    /// the most severe is listed first. CreateDate is when its symptoms were first detected.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(UnknownProblemKnowledge))]
    public class ProblemKnowledge
    {
        public ProblemKnowledge()
        {
            SolutionIds = new List<string>();
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Severity { get; set; }
        public bool Alertable { get; set; }
        public DateTime? CreateDate { get; set; }
        public List<string> SolutionIds { get; set; }
    }

    /// <summary>The entry offered when the user's problem is not listed.</summary>
    [Serializable]
    public class UnknownProblemKnowledge : ProblemKnowledge
    {
    }
}
