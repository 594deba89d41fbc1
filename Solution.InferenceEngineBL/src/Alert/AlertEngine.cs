using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using MiteVelToolkit.APIs;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.InferenceEngineBL.Alert
{
    /// <summary>
    /// Tells the user of the alertable problems the engine inferred that the user was not told of
    /// yet: one toast for them all, whose action opens the Solution Center at the first of them.
    /// They count as alerted once the toast is sent, so each is told of once.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AlertEngine
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        public void AlertUser(ISolutionInferenceEngine engine)
        {
            var alerted = engine.AlertedProblemIds;
            var problems = (engine.Problems ?? new List<ProblemKnowledge>())
                .Where(p => p.Alertable && !alerted.Contains(p.Id)).ToList();
            if (problems.Count == 0)
            {
                return;
            }

            var notification = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetManyInstancesOf<INotification>().FirstOrDefault();
            if (notification == null)
            {
                _logger.Debug("No notification service to alert the user of {0} problem(s)", problems.Count);
                return;
            }

            _logger.Debug("Alerting the user of {0} problem(s)", problems.Count);
            notification.NotifyUserForProblemsAsync(
                string.Join("\n", problems.Select(p => p.Title)),
                "solutioncenter",
                problems.Select(p => new NotificationItemState { ProblemId = p.Id }).ToList());
            engine.AlertedProblemIds = alerted.Concat(problems.Select(p => p.Id)).ToList();
        }
    }
}
