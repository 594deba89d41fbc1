/*
 * Handles feedback for an applied fix. When feedback is enabled and the delay is zero, it raises
 * GetUserFeedbackEvent for subscribers. With any other delay it records NotHelpful feedback at
 * once through FeedbackHelper. When feedback is disabled it does nothing.
 */
using System.ComponentModel.Composition;
using TerraAPI.Providers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.Helpers;

namespace TerraBL.Providers
{
    [Export(typeof(IFeedbackProvider))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class FeedbackProvider : IFeedbackProvider
    {
        #region Events
        /// <summary>
        /// Raised with the fix and problem when immediate user feedback is requested.
        /// </summary>
        public event GetUserFeedbackHandler GetUserFeedbackEvent;
        #endregion

        #region IFeedbackProvider Members

        /// <summary>
        /// Executes the specified knowledge.
        /// </summary>
        /// <param name="solution">The knowledge.</param>
        public void Execute(FixActionKnowledge solution, ProblemKnowledge problem)
        {
            if (solution.UserFeedbackEnabled)
            {
                // Only an exact zero takes the immediate path; every other value, negative
                // included, goes to ScheduleDelayedFeedbackDialog.
                if (solution.UserFeedbackDelay == 0)
                {
                    GetUserFeedback(solution, problem);
                }
                else
                {
                    ScheduleDelayedFeedbackDialog(solution, problem);
                }
            }
        }

        #endregion

        #region Feedback
        private void WriteInitialInferredFeedback(FixActionKnowledge solution, ProblemKnowledge problem)
        {
            FeedbackHelper feedbackHelper = new FeedbackHelper();
            feedbackHelper.SaveFeedback(problem, solution, Feedback.NotHelpful);
        }

        /// <summary>
        /// Saves NotHelpful feedback straight away and schedules nothing, so the delay value itself
        /// is not used here.
        /// </summary>
        private void ScheduleDelayedFeedbackDialog(FixActionKnowledge knowledge, ProblemKnowledge problem)
        {
            FeedbackHelper feedbackHelper = new FeedbackHelper();
            feedbackHelper.SaveFeedback(problem, knowledge, Feedback.NotHelpful);
        }
        #endregion

        #region Events

        private void GetUserFeedback(FixActionKnowledge knowledge, ProblemKnowledge problem)
        {
            // With no subscribers the request is dropped silently.
            if (GetUserFeedbackEvent != null)
            {
                GetUserFeedbackEvent(knowledge, problem);
            }
        }
        #endregion
    }
}
