/*
 * Writes feedback as a Turtle file in the symptoms folder and computes when to next ask for user
 * feedback from the fix's configured delay.
 */
using System;
using System.IO;
using Solution.ServiceCore.Inferfaces;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using Solution.Types.Time;

namespace Solution.ServiceCore.Helpers
{
    public class FeedbackHelperFileStrategy : IFeedbackHelperStrategy
    {
        public void CommunicateFeedback(TurtleBuilder turtleBuilder)
        {
            // Named from local time to the second, month-day-year then hours-minutes-seconds; two
            // writes in the same second share a name and the later replaces the earlier.
            string filename = string.Format("feedback_{0:MMddyyyy_HHmmss}.ttl", DateTime.Now);
            string path = Path.Combine(ConfigHelper.SymptomsFolder, filename);
            try
            {
                File.WriteAllText(path, turtleBuilder.ToString());
            }
            catch (Exception ex)
            {
                _logger.ErrorException(string.Format("   failed to write to file {0}!", path), ex);
            }
        }

        public DateTime GetNextDateTimeForFeedbackQuestion(FixActionKnowledge knowledge)
        {
            // For example, a delay of 2 in Hours gives a time two hours after TestableTime.UtcNow.
            TimeSpan span =
                ScheduleHelper.CalculateTimespanDuration(knowledge.UserFeedbackDelay, knowledge.UserFeedbackDelayUnit);
            return TestableTime.UtcNow.Add(span);
        }

        public DateTime GetCurrentDateTime()
        {
            return DateTime.UtcNow;
        }

        private readonly LoggerEx _logger = LoggerEx.Instance;
    }
}
