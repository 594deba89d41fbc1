using System;
using System.Xml.Serialization;
using Solution.Types.InferenceEngine.Enums;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// <summary>
    /// A fix: a script (ActionUri) or a page to open (Url), and when to ask the user whether it
    /// helped (a delay of 0 asks at once).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SolutionKnowledge))]
    public class FixActionKnowledge : ActionKnowledge
    {
        public string Url { get; set; }
        public string ProgressText { get; set; }
        public bool UserFeedbackEnabled { get; set; }
        public int UserFeedbackDelay { get; set; }
        public TimeUnit UserFeedbackDelayUnit { get; set; }
    }

    /// <summary>
    /// A solution offered for an inferred problem; the most probable fix is listed first.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(UnknownSolutionKnowledge))]
    public class SolutionKnowledge : FixActionKnowledge
    {
        public int FixProbability { get; set; }
        public string FeedbackPromptText { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    /// <summary>The entry offered when no listed solution fits.</summary>
    [Serializable]
    public class UnknownSolutionKnowledge : SolutionKnowledge
    {
    }
}
