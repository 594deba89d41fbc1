using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraAPI.Providers
{
    public delegate void GetUserFeedbackHandler(FixActionKnowledge knowledge, ProblemKnowledge problem);

    /// <summary>
    /// Decides, once a fix has run, whether and when the user is asked if it helped; the page
    /// that asks subscribes to GetUserFeedbackEvent.
    /// </summary>
    public interface IFeedbackProvider
    {
        event GetUserFeedbackHandler GetUserFeedbackEvent;

        void Execute(FixActionKnowledge solution, ProblemKnowledge problem);
    }
}
