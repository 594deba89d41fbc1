/*
 * Wraps a reasoner that holds the user-context and solution-knowledge graphs, forwards Turtle
 * assertions and retractions to it, and saves the user context after changes. UpdateInferences is
 * the main path: it merges new context, lets the reasoner recompute its inference graph, converts
 * that graph into diagnostic, agent, symptom, problem and solution objects, and writes both the
 * user context and an XML snapshot of those objects. GetInferenceGram bundles the converted lists
 * for that snapshot and appends a catch-all problem and solution. Schedules are stored as Turtle
 * entries in the user context through AssertSchedule and RetractSchedule.
 */
using Solution.InferenceEngineCore.Graphs;
using Solution.InferenceEngineCore.Helpers;
using Solution.InferenceEngineCore.Reasoners;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using MiteVelToolkit.APIs;

namespace Solution.InferenceEngineCore.InferenceEngine
{
    /// <summary>
    /// The reasoner can be swapped through Reasoner or SetReasoner, and every graph property and
    /// query here reads through whichever instance is current.
    /// </summary>
    public class InferenceEngine : ISolutionInferenceEngine
    {
        private ISolutionReasoner _reasoner;
        /// <summary>
        /// MEF fills this public field when the engine is built through a composition container;
        /// creating it with new leaves the field null.
        /// </summary>
        [Import]
        public IMetricsLog _metricLog;
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// Starts with a SimpleReasoner and an empty Diagnostics list; Agent, Symptoms, Problems
        /// and Solutions stay null until UpdateInferences runs.
        /// </summary>
        public InferenceEngine()
        {
            _reasoner = new SimpleReasoner();
            this.Diagnostics = new List<DiagnosticActionKnowledge>();
        }

        /// <summary>
        /// Loads the knowledge store and user context into the reasoner from Turtle text, which
        /// inference and the queries below rely on.
        /// </summary>
        public void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl)
        {
            _reasoner.InitializeWithContextTtl(knowledgeStoreTtl, userContextTtl);
        }

        public UserContextGraph UserContext
        {
            get { return _reasoner.UserContext; }
            set { _reasoner.UserContext = value; }
        }

        public SolutionsGraph SolutionKnowledge
        {
            get { return _reasoner.SolutionKnowledge; }
            set { _reasoner.SolutionKnowledge = value; }
        }

        public ISolutionReasoner Reasoner
        {
            get { return _reasoner; }
            set { _reasoner = value; }
        }

        public void WriteUserContext(string path)
        {
            UserContextFileHelper.WriteContext(GetUserContextTurtle());
        }

        public void ReadSolutionKnowledge(string path)
        {
        }

        public void WriteSolutionKnowledge(string path)
        {
        }

        public void AssertContext(string turtleStringAssertions)
        {
            _reasoner.AssertContext(turtleStringAssertions);
        }

        public void RetractContext(string turtleStringAssertions)
        {
            _reasoner.RetractContext(turtleStringAssertions);
        }

        /// <summary>
        /// The flag is passed to the reasoner unchanged, and the user context is written out only
        /// when the reasoner returns true.
        /// </summary>
        public void UpdateContext(string turtleStringAssertions, bool replaceEntireSubject)
        {
            if (_reasoner.UpdateContext(turtleStringAssertions, replaceEntireSubject))
                PersistUserContext();
        }

        public void AssertSolutionKnowledge(string turtleStringAssertions)
        {
            _reasoner.AssertSolutionKnowledge(turtleStringAssertions);
        }

        public void AssertSolutionUpdates(string turtleStringAssertions)
        {
            _reasoner.AssertSolutionKnowledge(turtleStringAssertions);
        }

        public void RetractSolutionKnowledge(string turtleStringAssertions)
        {
            _reasoner.RetractSolutionKnowledge(turtleStringAssertions);
        }

        /// <summary>
        /// Order matters here: the context is merged before the reasoner recomputes, and Agent is
        /// assigned before the try block because the report and feedback lists are attached to it
        /// afterwards.
        /// </summary>
        public void UpdateInferences(string newTurtleStringAssertions)
        {
            _logger.Debug("Start infer action with {0}", LoggerEx.LoggingFilter.Info, newTurtleStringAssertions);
            UpdateContext(newTurtleStringAssertions, true);
            // Reasoner.Inferences is read only after this call, so every conversion below sees the
            // freshly computed graph.
            _reasoner.UpdateInferences(null);

            _logger.Trace("Converting graph to POCO objects");
            Diagnostics = RdfConverter.ConvertFrom<DiagnosticActionKnowledge>(Reasoner.Inferences,Reasoner.LanguageString);
            _logger.Trace("Converting graph to agent knowledge");

            var agents = RdfConverter.ConvertFrom<AgentKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
            // Exactly one inferred agent is used; zero or several both fall back to an empty
            // AgentKnowledge, so Agent is never null after this point.
            if (agents.Count == 1)
                Agent = agents[0];
            else
            {
                _logger.Debug("No Agent inferred");
                Agent = new AgentKnowledge();
            }

            // A conversion failure here is logged and swallowed. Lists already assigned keep their
            // new values, later ones keep those from the previous run, and the feedback steps
            // below still run.
            try
            {
                _logger.Trace("Inferring Symptoms");
                Symptoms = RdfConverter.ConvertFrom<SymptomKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                _logger.Trace("Infering problems");
                Problems = RdfConverter.ConvertFrom<ProblemKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);

                _logger.Trace("Infering fixes");
                Solutions = RdfConverter.ConvertFrom<SolutionKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                var report = RdfConverter.ConvertFrom<SolutionReportKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                // When several reports are inferred, only the first is attached.
                if (report.Count > 0)
                    Agent.SolutionReport = report[0];

            }
            catch (Exception e)
            {
                _logger.ErrorException("Could not convert from RDF", e,LoggerEx.LoggingFilter.Default);
            }

            var missingFeedbacks = RdfConverter.ConvertFrom<MissingFeedbackKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
            Agent.MissingFeedbacks = missingFeedbacks;
            var requestFeedbacks = RdfConverter.ConvertFrom<RequestFeedbackKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
            Agent.RequestFeedbacks = requestFeedbacks;

            // Writes the user context again even if UpdateContext already persisted it, then saves
            // the XML snapshot.
            PersistUserContext();
            PersistInferencesXml();
        }

        /// <summary>
        /// Keeps one backup: an existing Inferences.xml is moved to Inferences-old.xml, replacing
        /// any older backup, before the new snapshot is written.
        /// </summary>
        protected virtual void PersistInferencesXml()
        {
            var filePath = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
            var backupFilePath = Path.Combine(ConfigHelper.InferencesFolder, "Inferences-old.xml");
            if (File.Exists(filePath))
            {
                _logger.Trace("Deleting old inference file.", LoggerEx.LoggingFilter.Info);
                if (File.Exists(backupFilePath))
                {
                    File.Delete(backupFilePath);
                }
                // Retries the move up to 10 times, 150 ms apart, while the file is still held
                // open. continue jumps to the loop condition, so after the tenth IOException the
                // loop ends and the write below still runs. Any other exception returns without
                // writing.
                var attempts = 0;
                do
                {
                    try
                    {
                        File.Move(filePath, backupFilePath);
                    }
                    catch (IOException)
                    {
                        _logger.Debug("Failed to backup existing inferences file. Attempt #{0}", attempts);
                        attempts++;
                        Thread.Sleep(150); //wait for file handle to be released
                        continue;
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorException("Failed to backup inferences file", ex, LoggerEx.LoggingFilter.Default);
                        return;
                    }
                    break;
                } while (attempts < 10);
            }
            SerializationHelper.SerializeToXml(this.GetInferenceGram(), filePath);
        }

        public List<DiagnosticActionKnowledge> Diagnostics { get; internal set; }

        public AgentKnowledge Agent { get; internal set; }

        public List<SymptomKnowledge> Symptoms { get; internal set; }

        public List<ProblemKnowledge> Problems { get; internal set; }

        public List<SolutionKnowledge> Solutions { get; internal set; }

        /// <summary>
        /// Puts the engine's own list objects into the gram rather than copies, so the placeholder
        /// added below also lands in Problems and Solutions. The Id check keeps repeated calls from
        /// adding it twice.
        /// </summary>
        public InferenceGram GetInferenceGram()
        {
            InferenceGram inf = new InferenceGram()
                                    {
                                        Agent = Agent,
                                        Diagnostics = Diagnostics,
                                        Problems = Problems,
                                        Solutions = Solutions,
                                        Symptoms = Symptoms
                                    };
            if (inf.Problems != null)
            {
                if (inf.Problems.All(p => p.Id != "sc:UnknowProblem"))
                {
                    inf.Problems.Add(new UnknownProblemKnowledge()
                                         {
                                             Alertable = false,
                                             Title = "My Problem is not listed here",
                                             Id = "sc:UnknowProblem",
                                             CreateDate = null,
                                             Description = "Click here to get help",
                                             Severity = -1,
                                         });
                    inf.Solutions.Add(new UnknownSolutionKnowledge()
                                          {
                                              Title = "A good solution is not listed here",
                                              Id = "sc:UnknownSolution",
                                              Description = "Click the link to get help",
                                              CreateDate = null,
                                              FixProbability = -1,
                                              Url = "http://203.0.113.10:81/ContactSupport.htm"
                                          });
                    // Links every listed problem to the catch-all solution so that it is always
                    // offered as an option.
                    foreach (var problemKnowledge in Problems)
                    {
                        problemKnowledge.SolutionIds.Add("sc:UnknownSolution");
                    }
                }
            }
            return inf;
        }

        /// <summary>
        /// Turns each schedule into one Turtle entry, first retracting its old entry by subject id
        /// so that reasserting replaces it instead of duplicating it. An empty list does nothing,
        /// not even persisting.
        /// </summary>
        public void AssertSchedule(List<ScheduleKnowledge> data, bool persist = true)
        {
            if (data.Count > 0)
            {
                foreach (var s in data)
                {
                    var tb = new TurtleBuilder();
                    // Substring(3) drops the first three characters of the id, so "sc:Daily"
                    // becomes "Daily"; ids must be at least three characters long or this throws.
                    tb.BeginEntry(TurtleEntry.Schedule, s.Id.Substring(3));
                    tb.AddComponent(TurtleComponent.RunOn_TimeStampPerdicate, s.Id, false);
                    // The "o" format writes the round-trip ISO 8601 form, which keeps fractional
                    // seconds and offset information.
                    tb.AddComponent(TurtleComponent.AnObject, s.RunOn.ToString("o"), true);
                    tb.AddTimeStamp(s.RunOn);
                    tb.EndEntry();

                    _reasoner.RetractContextWithSubjectId(tb.SubjectId);
                    _reasoner.AssertContext(tb.ToString());
                }
                // Passing false lets a caller assert several batches and save once.
                if (persist)
                    PersistUserContext();
            }
        }

        /// <summary>
        /// For each given id, retracts every context statement that has it as object; as in
        /// AssertSchedule, an empty list skips persisting.
        /// </summary>
        public void RetractSchedule(List<string> removeList, bool persist = true)
        {
            if (removeList.Count > 0)
            {
                foreach (var id in removeList)
                {
                    _reasoner.RetractContextWithObjectId(id);
                }
                if (persist)
                    PersistUserContext();
            }
        }

        public List<string> GetDismissedProblemIdsFromUserContext()
        {
            List<string> problemIds = _reasoner.GetDismissedProblemIdsFromUserContext();
            return problemIds;
        }

        public ComponentKnowledge GetComponentKnowledge()
        {
            ComponentKnowledge componentKnowledges = _reasoner.GetComponentKnowledge();
            return componentKnowledges;
        }

        public List<ScheduleKnowledge> GetPersistedSchedule()
        {
            var runs = _reasoner.GetScheduleFromUserContext();
            return runs;
        }

        /// <summary>
        /// Only "SimpleReasoner" is recognised; any other name leaves the current reasoner in
        /// place.
        /// </summary>
        public void SetReasoner(string reasonerClassName)
        {
            switch (reasonerClassName)
            {
                case "SimpleReasoner":
                    Reasoner = new SimpleReasoner();
                    break;
            }
        }

        public void Shutdown()
        {
        }

        /// <summary>
        /// Serializes the current user context to Turtle and hands it to UserContextFileHelper for
        /// writing.
        /// </summary>
        public void PersistUserContext()
        {
            WriteUserContext(BaseReasoner.UserContextFilePath);
        }

        public string GetUserContextTurtle()
        {
            return TerraGraph.SaveGraphAsTurtleString(UserContext);
        }

        public string GetInferencesTurtle()
        {
            return TerraGraph.SaveGraphAsTurtleString(Reasoner.Inferences);
        }

        /// <summary>
        /// Setting the alerted ids also saves the user context, so each assignment costs a file
        /// write.
        /// </summary>
        public List<string> AlertedProblemIds
        {
            get
            {
                return _reasoner.GetAlertedProblemIds();
            }
            set
            {
                _reasoner.SetAlertedProblemIds(value);
                PersistUserContext();
            }
        }

        /// <summary>
        /// Asked of the reasoner on every read, unlike Problems, which holds only the result of the
        /// last UpdateInferences.
        /// </summary>
        public List<ProblemKnowledge> AllProblems
        {
            get
            {
                return _reasoner.GetAllProblems();
            }
        }

        public List<DiagnosticActionKnowledge> AllDiagnostics
        {
            get
            {
                return _reasoner.GetAllDiagnostics();
            }
        }
    }
}
