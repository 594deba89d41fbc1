/*
 * UpdateInferences builds a new inferences graph on each call and assigns it to Inferences only at
 * the end, so the property holds the previous graph until the new one is complete. The steps run
 * in order: update the context, copy the diagnostics, filter the problems, then infer the
 * feedback. GetAllProblems and GetAllDiagnostics copy every problem or diagnostic, whatever the
 * context says, into a scratch graph and convert it with RdfConverter in the context's language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VDS.RDF;
using Solution.InferenceEngineCore.Graphs;
using Solution.InferenceEngineCore.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// Infers by these rules, from the solution knowledge and the user context:
    /// - every diagnostic (a subject with sc:GeneratesSymptom) is to be run;
    /// - a problem is inferred when all of its symptoms (sc:Symptom) are seen: a symptom entry of
    ///   the context whose sc:Result is not "false", "0" or "no". It is not inferred when the user
    ///   dismissed it, nor when the user said that one of its solutions fixed it after its symptoms
    ///   were last seen: it is then resolved (sc:ProblemsResolved of the agent);
    /// - an inferred problem brings its symptoms and its solutions (sc:Solution);
    /// - a fix that ran (a sc:SolutionReport) and got no answer from the user since (sc:Feedback)
    ///   misses its feedback; the user is to be asked for it once the time to ask
    ///   (sc:AskForFeedbackOn of its sc:InferredFeedback) has come.
    /// </summary>
    public class SimpleReasoner : BaseReasoner
    {
        private static readonly string[] NotSeen = { "false", "0", "no" };

        public override void UpdateInferences(string turtleStringAssertions)
        {
            if (!string.IsNullOrEmpty(turtleStringAssertions))
            {
                // The update replaces whole subjects, so a symptom reported again with a new
                // result loses its old result rather than keeping both.
                UpdateContext(turtleStringAssertions, true);
            }

            var inferences = new InferencesGraph();
            var agent = inferences.LocalAgentNode;
            // The local agent is typed first, because the resolved problems, missing feedback and
            // feedback requests are all attached to it.
            inferences.Assert(new Triple(agent, inferences.RdfTypeNode, inferences.AgentNode));

            foreach (var diagnostic in Diagnostics())
            {
                Copy(SolutionKnowledge, diagnostic, inferences, SolutionKnowledge.DiagnosticActionNode);
            }

            // A symptom entry with no sc:Result counts as seen, because Seen returns true for
            // null.
            var seen = new HashSet<INode>(EntriesOfType(UserContext.SymptomNode).Where(Seen));
            var dismissed = GetDismissedProblemIdsFromUserContext();
            var feedbacks = EntriesOfType(UserContext.CreateUriNode("sc:Feedback")).ToList();
            var createDate = inferences.CreateUriNode("sc:CreateDate");
            foreach (var problem in Problems())
            {
                var symptoms = SolutionKnowledge.GetObjectNodesBySubjectPredicate(problem, SolutionKnowledge.SymptomNode).ToList();
                // A problem comes from Problems() only if it has sc:Symptom, so its list is never
                // empty and the Max and Min below have values. For a problem with symptoms A and
                // B, where B's result is "No", it is skipped. Dismissals are matched on the terse
                // "sc:" id.
                if (!symptoms.All(seen.Contains) || dismissed.Contains(problem.ForceTerseNamespace()))
                {
                    continue;
                }

                // Only a "Yes" (matched case-sensitively) stamped strictly after the latest
                // symptom time resolves the problem; a stamp equal to it does not. Passing null
                // for the solution means feedback on any of its solutions counts.
                var lastSeen = symptoms.Max(TimeOf);
                if (feedbacks.Any(f => About(f, problem, null) && Text(UserContext, f, UserContext.FeedbackNode) == "Yes" && TimeOf(f) > lastSeen))
                {
                    inferences.Assert(new Triple(agent, inferences.ProblemsResolvedNode, problem));
                    continue;
                }

                Copy(SolutionKnowledge, problem, inferences, SolutionKnowledge.ProblemNode);
                // CreateDate is the earliest first-detected time of the problem's symptoms, in
                // UTC, written in the round-trip "o" format.
                var firstSeen = symptoms.Min(s => UserContext.GetFirstDetectedTime(s).ToUniversalTime());
                inferences.Assert(new Triple(problem, createDate, inferences.CreateLiteralNode(firstSeen.ToString("o", CultureInfo.InvariantCulture))));
                foreach (var symptom in symptoms)
                {
                    // The symptoms are copied from the user context, where the observed entries
                    // live, and the solutions from the solution knowledge.
                    Copy(UserContext, symptom, inferences, UserContext.SymptomNode);
                }
                foreach (var solution in SolutionKnowledge.GetObjectNodesBySubjectPredicate(problem, SolutionKnowledge.SolutionNode))
                {
                    Copy(SolutionKnowledge, solution, inferences, SolutionKnowledge.SolutionNode);
                }
            }

            InferFeedback(inferences, agent, feedbacks);
            Inferences = inferences;
        }

        public override List<ProblemKnowledge> GetAllProblems()
        {
            var graph = new InferencesGraph();
            foreach (var problem in Problems())
            {
                Copy(SolutionKnowledge, problem, graph, SolutionKnowledge.ProblemNode);
            }
            return RdfConverter.ConvertFrom<ProblemKnowledge>(graph, LanguageString);
        }

        public override List<DiagnosticActionKnowledge> GetAllDiagnostics()
        {
            var graph = new InferencesGraph();
            foreach (var diagnostic in Diagnostics())
            {
                Copy(SolutionKnowledge, diagnostic, graph, SolutionKnowledge.DiagnosticActionNode);
            }
            return RdfConverter.ConvertFrom<DiagnosticActionKnowledge>(graph, LanguageString);
        }

        private void InferFeedback(InferencesGraph inferences, INode agent, List<INode> feedbacks)
        {
            // Reports sort by time stamp, with unstamped ones first, and only the latest report is
            // copied into the inferences.
            var reports = EntriesOfType(UserContext.SolutionReportNode).OrderBy(TimeOf).ToList();
            if (reports.Count > 0)
            {
                Copy(UserContext, reports.Last(), inferences, UserContext.SolutionReportNode);
            }

            var askedFor = EntriesOfType(UserContext.InferredFeedbackNode).ToList();
            var now = TestableTime.UtcNow;
            // The grouping is by problem and solution id, so repeated runs of the same fix form
            // one group, and ranOn is the latest of them.
            foreach (var fix in reports.GroupBy(r => new { Problem = Text(UserContext, r, UserContext.ProblemNode), Solution = Text(UserContext, r, UserContext.SolutionNode) }))
            {
                var problem = UserContext.CreateUriNode(fix.Key.Problem);
                var solution = UserContext.CreateUriNode(fix.Key.Solution);
                var ranOn = fix.Max(TimeOf);
                // Here a feedback stamped at or after the run counts (>=), and any answer counts,
                // not only "Yes".
                if (feedbacks.Any(f => About(f, problem, solution) && TimeOf(f) >= ranOn))
                {
                    continue;
                }

                // Names are built from the ids without "sc:": problem sc:P1 and solution sc:S2
                // give sc:MissingFeedback_P1_S2.
                var name = TurtleName(problem) + "_" + TurtleName(solution);
                var missing = inferences.CreateUriNode("sc:MissingFeedback_" + name);
                Describe(inferences, missing, inferences.MissingFeedbackNode, problem, solution);
                inferences.Assert(new Triple(agent, inferences.MissingFeedbackNode, missing));

                // Only the first matching sc:InferredFeedback time is used. With no such entry
                // there is no request, while text that does not parse reads as MinValue and so
                // counts as come.
                var askOn = askedFor.Where(f => About(f, problem, solution))
                    .Select(f => Text(UserContext, f, UserContext.AskForFeedbackOnNode)).FirstOrDefault();
                if (askOn != null && Time(askOn) <= now)
                {
                    var request = inferences.CreateUriNode("sc:RequestFeedback_" + name);
                    Describe(inferences, request, inferences.RequestFeedbackNode, problem, solution);
                    // The request carries the ask time as the original text, not as a reformatted
                    // time.
                    inferences.Assert(new Triple(request, inferences.AskForFeedbackOnNode, inferences.CreateLiteralNode(askOn)));
                    inferences.Assert(new Triple(agent, inferences.RequestFeedbackNode, request));
                }
            }
        }

        /// <summary>Whether a feedback entry is about the problem (and the solution, if one is given).</summary>
        private bool About(INode entry, INode problem, INode solution)
        {
            // Nodes are compared by equality, and with a null solution only the problem is
            // checked.
            return problem.Equals(UserContext.GetFirstObjectNodeBySubjectPredicate(entry, UserContext.ProblemNode))
                && (solution == null || solution.Equals(UserContext.GetFirstObjectNodeBySubjectPredicate(entry, UserContext.SolutionNode)));
        }

        private bool Seen(INode symptom)
        {
            var result = Text(UserContext, symptom, UserContext.ResultNode);
            // The result is trimmed and lower-cased before the check: " FALSE " is not seen, while
            // "maybe" is.
            return result == null || !NotSeen.Contains(result.Trim().ToLowerInvariant());
        }

        private IEnumerable<INode> Diagnostics()
        {
            // Diagnostics, like problems below, are found by their predicate, not by an rdf:type.
            return SolutionKnowledge.GetTriplesWithPredicate(SolutionKnowledge.GeneratesSymptomNode).Select(t => t.Subject).Distinct().ToList();
        }

        private IEnumerable<INode> Problems()
        {
            return SolutionKnowledge.GetTriplesWithPredicate(SolutionKnowledge.SymptomNode).Select(t => t.Subject).Distinct().ToList();
        }

        private static void Describe(InferencesGraph inferences, INode subject, INode type, INode problem, INode solution)
        {
            inferences.Assert(new Triple(subject, inferences.RdfTypeNode, type));
            inferences.Assert(new Triple(subject, inferences.ProblemNode, problem));
            inferences.Assert(new Triple(subject, inferences.SolutionNode, solution));
        }

        /// <summary>Copies what a graph says of a subject into the inferences, typed as given.</summary>
        private static void Copy(TerraGraph from, INode subject, InferencesGraph to, INode type)
        {
            // The triples are listed before they are asserted. The type triple is added even if
            // the source gave the subject another type, so it can end up with both.
            to.Assert(from.GetTriplesWithSubject(subject).ToList());
            to.Assert(new Triple(subject, to.RdfTypeNode, type));
        }

        private static string TurtleName(INode node)
        {
            return node.ForceTerseNamespace().Substring("sc:".Length);
        }
    }
}
