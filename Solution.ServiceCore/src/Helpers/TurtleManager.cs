using System;

using Solution.ServiceCore.Contracts;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.Inferfaces;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// The order sets each value's number, since none are assigned explicitly; reordering changes
    /// them.
    /// </summary>
    public enum TurtleComponent
    {
        ModelId,
        SerialNumber,
        Region,
        Language,
        Country,
        Symptom,
        Feedback,
        Solution,
        Problem,
        TimeStamp,
        Result,
        AskForFeedbackOn,
        FeedbackProvidedOn,
        Guid,
        Diagnostic,
        ExceptionMessage,
        ExceptionTarget,
        ExceptionId,
        ExceptionCategory,
        RunOn,
        BusinessClass = Result,
        DataPoints = Solution,
        Action = Problem,
        RunOn_TimeStampPerdicate = Diagnostic,
        AnObject = RunOn
    }

    public enum TurtleEntry
    {
        Component = 0,
        Feedback,
        UpdatedFeedback,
        SolutionReport,
        Symptom,
        RequestFeedback,
        InferredFeedback,
        Schedule,
        Exception,
        ClearDismissalKnowledge,
        DismissKnowledge,
        Situation = Symptom
    }

    public enum TurtleSubclassComponent { UserFeedback = 0, InferredFeedback }

    /// <summary>
    /// Unknown is 0, which is the default value; this is unlike FeedbackType, whose 0 is
    /// NotAnswered.
    /// NotHelpful is the feedback inferred for a fix until the user answers; Close is a prompt
    /// closed without an answer.
    /// </summary>
    public enum Feedback
    {
        Unknown,
        Yes,
        No,
        IDontKnow,
        NotHelpful,
        Close,
        Unknow = Unknown,
        UnKnow = Unknown
    }
}
