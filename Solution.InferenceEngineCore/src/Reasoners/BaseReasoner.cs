/*
 * Base of the reasoners: it holds the solution knowledge, the user context and the inferences, and
 * the derived class fills the inferences in UpdateInferences. Each Turtle string is first parsed
 * by Parse into a scratch graph, and only that graph's triples are then asserted into or retracted
 * from the target. The query methods find user-context entries by rdf:type through EntriesOfType,
 * and read their values with Text and their time stamps with TimeOf.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VDS.RDF;
using Solution.InferenceEngineCore.Graphs;
using Solution.InferenceEngineCore.Helpers;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// The graphs a reasoner works on, and the reading and writing of the user context. Turtle that
    /// does not parse changes nothing: it is logged and left out.
    /// </summary>
    public abstract class BaseReasoner : ISolutionReasoner
    {
        protected readonly LoggerEx Logger = LoggerEx.Instance;

        /// <summary>
        /// The graphs start empty, so every member can be used before InitializeWithContextTtl is
        /// called.
        /// </summary>
        protected BaseReasoner()
        {
            UserContext = new UserContextGraph();
            SolutionKnowledge = new SolutionsGraph();
            Inferences = new InferencesGraph();
        }

        /// <summary>Where the engine keeps the user context.</summary>
        public static string UserContextFilePath
        {
            get { return ConfigHelper.UserContextFullPath; }
        }

        public UserContextGraph UserContext { get; set; }
        public SolutionsGraph SolutionKnowledge { get; set; }
        public InferencesGraph Inferences { get; protected set; }

        public string LanguageString
        {
            // The language set on the component in the user context wins;
            // UserContextHelper.Language is used only when none is set.
            get { return GetComponentKnowledge().Language ?? UserContextHelper.Language; }
        }

        public abstract void UpdateInferences(string turtleStringAssertions);

        public void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl)
        {
            // Both graphs are replaced rather than added to. A null string loads as an empty
            // graph, and a string that fails is logged without keeping the other graph from
            // loading.
            SolutionKnowledge = new SolutionsGraph();
            Load(SolutionKnowledge, knowledgeStoreTtl);
            UserContext = new UserContextGraph();
            Load(UserContext, userContextTtl);
        }

        public void AssertContext(string turtleStringAssertions)
        {
            var graph = Parse(turtleStringAssertions);
            if (graph != null)
            {
                UserContext.Assert(graph.Triples.ToList());
            }
        }

        public void RetractContext(string turtleStringAssertions)
        {
            var graph = Parse(turtleStringAssertions);
            if (graph != null)
            {
                UserContext.Retract(graph.Triples.ToList());
            }
        }

        public bool UpdateContext(string turtleStringAssertions, bool replaceEntireSubject)
        {
            var graph = Parse(turtleStringAssertions);
            if (graph == null)
            {
                return false;
            }
            // The triples are compared as sets before and after. Asserting triples already present
            // returns false, and so does retracting a subject and asserting the same triples
            // again.
            var before = new HashSet<Triple>(UserContext.Triples);
            if (replaceEntireSubject)
            {
                // Only the subjects named in the new triples are cleared; every other subject
                // keeps its triples.
                foreach (var subject in graph.Triples.Select(t => t.Subject).Distinct().ToList())
                {
                    UserContext.RetractSubject(subject);
                }
            }
            UserContext.Assert(graph.Triples.ToList());
            return !before.SetEquals(UserContext.Triples);
        }

        public void AssertSolutionKnowledge(string turtleStringAssertions)
        {
            var graph = Parse(turtleStringAssertions);
            if (graph != null)
            {
                SolutionKnowledge.Assert(graph.Triples.ToList());
            }
        }

        public void RetractSolutionKnowledge(string turtleStringAssertions)
        {
            var graph = Parse(turtleStringAssertions);
            if (graph != null)
            {
                SolutionKnowledge.Retract(graph.Triples.ToList());
            }
        }

        public void RetractContextWithSubjectId(string id)
        {
            UserContext.RetractSubject(UserContext.CreateUriNode(id));
        }

        public void RetractContextWithObjectId(string id)
        {
            // The triples pointing at the id are listed before they are retracted, so the
            // enumeration does not run over the graph being changed. The entry itself, as a
            // subject, is kept.
            UserContext.Retract(UserContext.GetTriplesWithObject(UserContext.CreateUriNode(id)).ToList());
        }

        /// <summary>
        /// The problems the user dismissed (sc:DismissKnowledge entries), but for those dismissed
        /// before the dismissals were last cleared (sc:ClearDismissalKnowledge).
        /// </summary>
        public List<string> GetDismissedProblemIdsFromUserContext()
        {
            // This is the latest clearing time, or MinValue when there is none. Because the
            // comparison below is strict, a dismissal with no time stamp (TimeOf gives MinValue)
            // never counts. With a clearing at 10:00, a dismissal at 09:00 is dropped and one at
            // 11:00 is kept.
            var cleared = EntriesOfType(UserContext.ClearDismissalKnowledgeNode).Select(TimeOf).DefaultIfEmpty(DateTime.MinValue).Max();
            // Distinct is needed because several dismissals can name the same problem.
            return EntriesOfType(UserContext.DismissKnowledgeNode)
                .Where(entry => TimeOf(entry) > cleared)
                .SelectMany(entry => UserContext.GetObjectNodesBySubjectPredicate(entry, UserContext.ProblemNode))
                .Select(node => node.ForceTerseNamespace()).Distinct().ToList();
        }

        public ComponentKnowledge GetComponentKnowledge()
        {
            // Each value is the first object on the component node, or null when it is absent.
            return new ComponentKnowledge
            {
                Country = Text(UserContext, UserContext.ComponentNode, UserContext.CountryNode),
                Language = Text(UserContext, UserContext.ComponentNode, UserContext.LanguageNode)
            };
        }

        /// <summary>
        /// The persisted runs: each sc:Schedule entry names its diagnostic (sc:Diagnostic) and when
        /// it runs (sc:RunOn).
        /// </summary>
        public List<ScheduleKnowledge> GetScheduleFromUserContext()
        {
            var diagnostic = UserContext.CreateUriNode("sc:Diagnostic");
            var runOn = UserContext.CreateUriNode("sc:RunOn");
            // An entry that names several diagnostics yields one ScheduleKnowledge for each, all
            // with the same RunOn. A missing or unreadable sc:RunOn gives MinValue, which the
            // scheduler treats as due at once.
            return EntriesOfType(UserContext.CreateUriNode("sc:Schedule"))
                .SelectMany(entry => UserContext.GetObjectNodesBySubjectPredicate(entry, diagnostic)
                    .Select(id => new ScheduleKnowledge { Id = id.ForceTerseNamespace(), RunOn = Time(Text(UserContext, entry, runOn)) }))
                .ToList();
        }

        /// <summary>The problems the user was alerted to, kept on the local agent (sc:Alerted).</summary>
        public List<string> GetAlertedProblemIds()
        {
            return UserContext.GetObjectNodesBySubjectPredicate(UserContext.CreateUriNode("sc:LocalAgent"), UserContext.AlertedNode)
                .Select(node => node.ForceTerseNamespace()).ToList();
        }

        public void SetAlertedProblemIds(List<string> problemIds)
        {
            var agent = UserContext.CreateUriNode("sc:LocalAgent");
            // The alerted set is replaced, not merged: the old values are removed first, so an
            // empty list clears it.
            UserContext.RetractSubjectPredicate(agent, UserContext.AlertedNode);
            foreach (var id in problemIds)
            {
                UserContext.Assert(new Triple(agent, UserContext.AlertedNode, UserContext.CreateUriNode(id)));
            }
        }

        public abstract List<ProblemKnowledge> GetAllProblems();
        public abstract List<DiagnosticActionKnowledge> GetAllDiagnostics();

        protected IEnumerable<INode> EntriesOfType(INode type)
        {
            // The subjects are listed at once, so callers hold a fixed set even if the graph
            // changes afterwards.
            return UserContext.GetSubjectNodesByPredicateObject(UserContext.RdfTypeNode, type).Distinct().ToList();
        }

        /// <summary>When an entry was written (sc:TimeStamp), in UTC; MinValue when it has none.</summary>
        protected DateTime TimeOf(INode entry)
        {
            return Time(Text(UserContext, entry, UserContext.TimeStampNode));
        }

        protected static DateTime Time(string text)
        {
            DateTime time;
            // AssumeUniversal reads a time with no zone as UTC, and AdjustToUniversal converts an
            // offset time to UTC: 12:00+02:00 reads as 10:00. Null or unreadable text gives
            // MinValue.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time)
                ? time : DateTime.MinValue;
        }

        protected static string Text(TerraGraph graph, INode subject, INode predicate)
        {
            // Only the first object counts; any further objects are ignored.
            var node = graph.GetFirstObjectNodeBySubjectPredicate(subject, predicate);
            return node == null ? null : node.ForceTerseNamespace();
        }

        private void Load(TerraGraph graph, string turtle)
        {
            try
            {
                // Only RdfException is caught; any other exception reaches the caller.
                graph.LoadFromTurtleString(turtle ?? string.Empty);
            }
            catch (RdfException e)
            {
                Logger.ErrorException("Could not read the Turtle of " + graph.BaseUri, e);
            }
        }

        private UserContextGraph Parse(string turtle)
        {
            // The scratch graph is a UserContextGraph even for solution knowledge, because only
            // its triples are used.
            var graph = new UserContextGraph();
            try
            {
                graph.LoadFromTurtleString(turtle ?? string.Empty);
                return graph;
            }
            catch (RdfException e)
            {
                Logger.ErrorException("Could not read the Turtle given, it is left out", e);
                return null;
            }
        }
    }
}
