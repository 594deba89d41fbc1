using Solution.ServiceCore.Inferfaces;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// Records what the user said of a fix for a problem. An answer is the user's feedback; the
    /// NotHelpful feedback given before the user answers is inferred, with the time to ask the user
    /// again.
    /// </summary>
    public class FeedbackHelper
    {
        private readonly IFeedbackHelperStrategy _strategy = new FeedbackHelperFileStrategy();

        public void SaveFeedback(ProblemKnowledge problem, FixActionKnowledge solution, Feedback feedback)
        {
            bool inferred = feedback == Feedback.NotHelpful;
            var entry = inferred ? TurtleEntry.InferredFeedback : TurtleEntry.Feedback;
            var builder = new TurtleBuilder();
            builder.BeginEntry(entry, string.Format("{0}_{1}_{2}", entry, TurtleBuilder.LocalName(problem.Id), TurtleBuilder.LocalName(solution.Id)));
            builder.AddComponent(TurtleComponent.Problem, problem.Id);
            builder.AddComponent(TurtleComponent.Solution, solution.Id);
            builder.AddComponent(TurtleComponent.Feedback, TurtleBuilder.NameOf(feedback));
            if (inferred)
            {
                builder.AddTimeStamp(TurtleComponent.AskForFeedbackOn, _strategy.GetNextDateTimeForFeedbackQuestion(solution));
            }
            else
            {
                builder.AddTimeStamp(TurtleComponent.FeedbackProvidedOn, _strategy.GetCurrentDateTime());
            }
            builder.AddTimeStamp();
            builder.EndEntry();
            _strategy.CommunicateFeedback(builder);
        }
    }
}
