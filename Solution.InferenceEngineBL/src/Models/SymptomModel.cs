/*
 * Turns the result of a PowerShell diagnostic run into Turtle symptom text, one entry per symptom
 * id that the run's diagnostic knowledge generates, each tagged with the given business-class
 * component, any exceptions and the current UTC time.
 */
namespace Solution.InferenceEngineBL.Models
{
    using System.Linq;
    using System.Text;
    using Solution.ServiceCore.Helpers;
    using Solution.Types.CommandXME;
    using Solution.Types.InferenceEngine.KnowledgeClasses;
    using Solution.Types.Time;

    public class SymptomModel
    {
        /// <summary>
        /// Converts action data to a symptom from diagnostic/remediation scripts.
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <returns></returns>
        public static string CreateSymptomFromDiagnostic(PowerShellExecutionResultPayload payload, string found)
        {
            var symptomfilecontent = new StringBuilder();
            // Any other knowledge type yields an empty string, as does a diagnostic with no
            // generated symptom ids.
            if (payload.Knowledge is DiagnosticActionKnowledge)
            {
                var diagnosticActionKnowledge = payload.Knowledge as DiagnosticActionKnowledge;
                foreach (string symptomId in diagnosticActionKnowledge.GeneratesSymptomIds)
                {
                    var builder = new TurtleBuilder();
                    // Every "sc:" occurrence is removed from the id, so "sc:Foo" becomes the entry
                    // name "Foo".
                    builder.BeginEntry(TurtleEntry.Situation, symptomId.Replace("sc:", ""));
                    builder.AddComponent(TurtleComponent.BusinessClass, found);
                    if (payload.Exceptions != null) builder.AddExceptions(payload.Exceptions);
                    builder.AddTimeStamp(TestableTime.UtcNow);
                    builder.EndEntry();

                    symptomfilecontent.AppendLine(builder.ToString());
                }
            }

            return symptomfilecontent.ToString();
        }
    }
}
