/*
 * Declares a feedback strategy: it communicates feedback built by a TurtleBuilder, picks when to
 * next ask about a fix, and supplies the current time.
 */
using System;

using Solution.ServiceCore.Helpers;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Inferfaces
{
    public interface IFeedbackHelperStrategy
    {
        void CommunicateFeedback(TurtleBuilder turtleBuilder);

        DateTime GetNextDateTimeForFeedbackQuestion(FixActionKnowledge knowledge);

        DateTime GetCurrentDateTime();
    }
}
