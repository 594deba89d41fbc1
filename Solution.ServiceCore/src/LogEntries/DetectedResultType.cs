/*
 * Defines the numeric codes used in metric entries: event type IDs, detection and inferred results
 * all counting up from 1, and feedback answers where 0 means not answered.
 */
namespace Solution.ServiceCore.LogEntries
{
    public enum EventTypeID
    {
        /// <summary>
        /// Later members count up from 1, so SolutionScriptDownloadFailure is 15.
        /// </summary>
        KnowledgeSetDownloaded = 1,
        ProblemSetDownloaded,
        ProblemSetDismissed,
        DiagnosticScriptDownloaded,
        DiagnosticExecuted,
        DiagnosticError,
        SolutionScriptDownloaded,
        SolutionExecuted,
        SolutionError,
        SolutionFeedback,
        SolutionDetectFix,
        SolutionDetectFixError,
        KnowledgeSetDownloadFailure,
        DiagnosticScriptDownloadFailure,
        SolutionScriptDownloadFailure
    }

    public enum DetectedResultType
    {
        Detected = 1,
        NotDetected
    }

    public enum InferredResultType
    {
        /// <summary>
        /// No member is 0, so an unset InferredResultType holds the unnamed value 0.
        /// </summary>
        Yes = 1,
        No,
    }

    public enum FeedbackType
    {
        NotAnswered = 0,
        Yes,
        No,
        IDontKnow
    }
}
