/*
 * Runs the solution engine's parts together in one process and checks what comes out, with a fake
 * script manager in place of real script runs. One MEF container is built lazily and shared by
 * every test. It holds the script plug-in's handlers, the provider assembly and the logger. Each
 * test object points the config root at a temp folder made for this run and installs the container
 * as the application service. Tests publish commands or queries on the cross-module bus or fetch
 * providers from that service. They then complete the recorded runs by hand and read the Turtle
 * files the code wrote. Parallel runs are turned off because the container, the folders, the
 * fake's run list and the bus's static methods are shared by every test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.PubSub.ProcessBridge;
using Solution.InferenceEngineBL.Models;
using Solution.InferenceEngineCore.Graphs;
using Solution.InferenceEngineCore.Helpers;
using Solution.InferenceEngineCore.Reasoners;
using Solution.PowerShellBL;
using Solution.PowerShellBL.Interfaces;
using Solution.PowerShellBL.Scripts;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.LogEntries;
using Solution.ServiceCore.Synchronization;
using Solution.Types.CommandXME;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using TerraAPI.Providers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solution.Tests
{
    /// <summary>
    /// The parts around the engine: script results turned into Turtle, the script plug-in's
    /// commands and queries (PowerShell itself, Windows', replaced by a script manager that hands
    /// back the result objects), and Terra's providers, each joined by MEF as its host joins it.
    /// </summary>
    public class SolutionTests
    {
        /// <summary>
        /// Knowledge the reasoner starts from. One triage raises sc:WifiOff, which is the only
        /// symptom of sc:WifiProblem. sc:DiskProblem needs sc:DiskFull or sc:DiskSlow, and no test
        /// raises either, so it is known to the reasoner but never inferred.
        /// </summary>
        public const string Knowledge = @"@prefix sc: <http://terra.example/Terra/0.1/> .
sc:SolutionKnowledge sc:Version 7 .
sc:CheckWifi a sc:Triage ; sc:Title ""Wi-Fi check"" ; sc:ActionUri sc:CheckWifi ; sc:GeneratesSymptom sc:WifiOff .
sc:WifiProblem a sc:Problem ; sc:Title ""Wireless is off"" ; sc:Severity 5 ; sc:Alertable true ;
    sc:Symptom sc:WifiOff ; sc:Solution sc:TurnWifiOn , sc:WifiHelp ; sc:UpdatedInVersion 3 .
sc:TurnWifiOn a sc:Solution ; sc:Title ""Turn Wi-Fi on"" ; sc:FixProbability 80 ; sc:ActionUri sc:WifiOn ;
    sc:UserFeedbackEnabled true ; sc:UserFeedbackDelay 2 ; sc:UserFeedbackDelayUnit ""Hours"" .
sc:WifiHelp a sc:Solution ; sc:Title ""Read about Wi-Fi"" ; sc:FixProbability 20 ; sc:Url ""http://127.0.0.1/wifi"" .
sc:DiskProblem a sc:Problem ; sc:Title ""Disk is full"" ; sc:Severity 3 ; sc:Symptom sc:DiskFull , sc:DiskSlow ; sc:Solution sc:CleanDisk .
sc:CleanDisk a sc:Solution ; sc:Title ""Clean up"" ; sc:FixProbability 40 .
";

        /// <summary>
        /// A new folder name for each test run, so files left by earlier runs cannot break the
        /// Single() lookups on the symptoms folder.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// The one script manager the container hands to the plug-in; tests reach the run objects
        /// the plug-in started through its Runs list.
        /// </summary>
        internal static readonly ScriptResults Scripts = new ScriptResults();
        /// <summary>
        /// Built on the first Value call, which comes from the constructor after RootFolder is set,
        /// so module initialization already sees the temp root.
        /// </summary>
        internal static readonly Lazy<CompositionContainer> Container = new Lazy<CompositionContainer>(() =>
        {
            // The type catalog admits only the plug-in's module init and three handlers, while the
            // provider and logger assemblies are taken whole.
            var container = new CompositionContainer(new AggregateCatalog(
                new TypeCatalog(typeof(Solution.PowerShellBL.ModuleInit), typeof(FixScriptExecution), typeof(DiagnosticScriptExecution), typeof(UrlManager)),
                new AssemblyCatalog(typeof(TerraBL.Providers.InferenceProvider).Assembly),
                new AssemblyCatalog(typeof(MiteVelToolkit.Logger.ILogger).Assembly)));
            // Registered before any export is pulled, so the handlers compose with this fake as
            // their IScriptManager.
            container.ComposeExportedValue<IScriptManager>(Scripts);
            // Each IModuleInit export is initialized once here, as a host would at start-up,
            // before the container is handed out.
            foreach (var module in container.GetExportedValues<MiteVelToolkit.Plugins.IModuleInit>())
            {
                module.Initialize();
            }
            return container;
        });

        /// <summary>
        /// xUnit makes a new instance for each test, so both statics are set again every time; the
        /// root stays the same and the container is built only once.
        /// </summary>
        public SolutionTests()
        {
            ConfigHelper.RootFolder = Root;
            AppCore.ApplicationService = new ContainerApplicationService(Container.Value);
        }

        /// <summary>
        /// Builds one Turtle situation entry: BeginEntry opens it under id, the result becomes its
        /// business class, a timestamp is added, and EndEntry closes it before ToString returns the
        /// text.
        /// </summary>
        public static string Symptom(string id, string result)
        {
            var builder = new TurtleBuilder();
            builder.BeginEntry(TurtleEntry.Situation, id);
            builder.AddComponent(TurtleComponent.BusinessClass, result);
            builder.AddTimeStamp();
            builder.EndEntry();
            return builder.ToString();
        }

        /// <summary>
        /// Loads a whole Turtle file into a user-context graph so a test can query the nodes the
        /// code wrote.
        /// </summary>
        private static UserContextGraph Read(string file)
        {
            var graph = new UserContextGraph();
            graph.LoadFromTurtleString(File.ReadAllText(file));
            return graph;
        }

        [Fact]
        public void ADiagnosticsResultBecomesTheTurtleOfItsSymptomsThatTheReasonerInfersFrom()
        {
            var diagnostic = new DiagnosticActionKnowledge { Id = "sc:CheckWifi", GeneratesSymptomIds = { "sc:WifiOff" } };
            // The quote and the newline in the message check that it comes back unchanged after
            // going through Turtle, as asserted below.
            var payload = new PowerShellExecutionResultPayload { Knowledge = diagnostic, Exceptions = new[] { new Exception("adapter \"wlan0\"\noff") } };
            var reasoner = new SimpleReasoner();
            reasoner.InitializeWithContextTtl(Knowledge, null);

            // The diagnostic's result "true" and its payload become symptom Turtle for sc:WifiOff,
            // and the reasoner adds inferences from it.
            reasoner.UpdateInferences(SymptomModel.CreateSymptomFromDiagnostic(payload, "true"));

            // Single() holds because only sc:WifiOff was raised, so sc:WifiProblem is the only
            // problem inferred.
            var problem = RdfConverter.ConvertFrom<ProblemKnowledge>(reasoner.Inferences, "en").Single();
            Assert.Equal(new object[] { "sc:WifiProblem", "Wireless is off", 5 }, new object[] { problem.Id, problem.Title, problem.Severity });
            var symptom = reasoner.UserContext.CreateUriNode("sc:WifiOff");
            Assert.Equal("adapter \"wlan0\"\noff", reasoner.UserContext.GetFirstObjectNodeBySubjectPredicate(symptom, reasoner.UserContext.ExceptionMessage0).ForceTerseNamespace());
            // GetAllProblems lists every problem in the knowledge in declared order, inferred or
            // not.
            Assert.Equal(new[] { "sc:WifiProblem", "sc:DiskProblem" }, reasoner.GetAllProblems().Select(p => p.Id));
        }

        [Fact]
        public void AFixSentToTheScriptPluginRunsAndItsResultsBecomeAReportAndACompletionForThePage()
        {
            CrossProcessCommandXME completed = null;
            // Captures the completion the plug-in publishes back once the run ends.
            CrossModuleCommunication<CrossProcessCommandXME>.Subscribe(x => completed = x);
            var payload = new ScriptExecutionPayload
            {
                FixAction = new SolutionKnowledge { Id = "sc:TurnWifiOn", Title = "Turn Wi-Fi on", ActionUri = "WifiOn.ps1" },
                Problem = new ProblemKnowledge { Id = "sc:WifiProblem" }
            };
            var bytes = new MemoryStream();
            // The plug-in reads its payload from Data as BinaryFormatter bytes, so the test sends
            // it in that form.
            new BinaryFormatter().Serialize(bytes, payload);

            CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { Command = "ExecuteFixActionCommand", Data = bytes.ToArray() });
            // The run is read straight after Publish returns, so this test relies on the command
            // being handled inside that call.
            var run = (ActionSynchronizationObject<FixActionKnowledge>)Scripts.Runs.Last();
            Assert.Equal("WifiOn.ps1", run.Action.Knowledge.ActionUri);
            // The test plays the script here: it sets the results, adds an exception and raises
            // Completed, which makes the plug-in write the report and publish the completion.
            run.Results = new object[] { "Wi-Fi on", 2 };
            run.AddCustomException("adapter slow");
            run.RaiseCompleted();

            var report = RdfConverter.ConvertFrom<SolutionReportKnowledge>(Read(Directory.GetFiles(ConfigHelper.SymptomsFolder, "solutionReport_*.ttl").Single()), null).Single();
            // The report lists problem, solution, results, then exceptions, all as strings, so the
            // int 2 comes back as "2".
            Assert.Equal(new[] { "sc:WifiProblem", "sc:TurnWifiOn", "Wi-Fi on", "2", "adapter slow" },
                new[] { report.ProblemId, report.SolutionId }.Concat(report.Results).Concat(report.Exceptions));
            Assert.NotNull(report.TimeStamp);
            Assert.Equal(new object[] { "FixActionScriptExecutionCompleted", VCHostProcess.NorlaLia }, new object[] { completed.Command, completed.TargetProcess });
            // The completion carries the same payload back, serialized the same way.
            var back = (ScriptExecutionPayload)new BinaryFormatter().Deserialize(new MemoryStream((byte[])completed.Data));
            Assert.Equal(new[] { "sc:TurnWifiOn", "sc:WifiProblem" }, new[] { back.FixAction.Id, back.Problem.Id });
        }

        [Fact]
        public void AFixCommandCarryingAnotherTypeIsRefusedBeforeThatTypeIsBuilt()
        {
            var bytes = new MemoryStream();
            // Serializes a type that is not a ScriptExecutionPayload to see whether the handler
            // builds it.
            new BinaryFormatter().Serialize(bytes, new NotAPayload());

            CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { Command = "ExecuteFixActionCommand", Data = bytes.ToArray() });
            // Built is set only by OnDeserialized, so false means no object of that type was
            // deserialized from the bytes.
            Assert.False(NotAPayload.Built);
        }

        [Fact]
        public void TheScriptPluginAnswersAQueryWithTheRunItStarted()
        {
            CrossModuleCallbackData[] answers = null;
            var diagnostic = new DiagnosticAction(new DiagnosticActionKnowledge { Id = "sc:CheckWifi", ActionUri = "CheckWifi.ps1" }) { Parameters = new[] { "-quick" } };
            // Ask passes each handler's reply to the callback; EventTarget sends the query to the
            // script plug-in.
            CrossModuleCommunication<CrossPluginCommandXME>.Ask(
                new CrossPluginCommandXME { EventTarget = "Solution.PowerShellBL", Command = "DiagnosticScriptExecution", Data = diagnostic }, a => answers = a);
            // The reply is the very run object the fake created, not a copy.
            Assert.Same(Scripts.Runs.Last(), answers.Single().PluginReply);
            // The diagnostic's Parameters reach the script manager as its params array.
            Assert.Equal(new[] { "-quick" }, Scripts.Parameters);

            var page = new FixAction(new FixActionKnowledge { Id = "sc:WifiHelp", Url = "http://127.0.0.1/wifi" });
            CrossModuleCommunication<CrossPluginCommandXME>.Ask(
                new CrossPluginCommandXME { EventTarget = "Solution.PowerShellBL", Command = "WebAction", Data = page }, a => answers = a);
            // A web action's run is not completed by the test; the wait checks that it raises
            // Completed on its own within 5000 ms.
            var done = new ManualResetEventSlim();
            var sync = (BaseSynchronizationObject)answers.Single().PluginReply;
            sync.Completed += s => done.Set();
            Assert.True(done.Wait(5000));
        }

        [Fact]
        public void AfterAFixTheUserIsAskedAtOnceOrLaterOrNotAtAll()
        {
            var provider = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<IFeedbackProvider>();
            var asked = new List<string>();
            provider.GetUserFeedbackEvent += (fix, problem) => asked.Add(fix.Id);
            var problem = new ProblemKnowledge { Id = "sc:WifiProblem" };
            // Snapshot of the feedback files already there, so the file the delayed case adds can
            // be found by difference.
            var files = Directory.GetFiles(ConfigHelper.SymptomsFolder, "feedback_*.ttl");

            // Enabled with no delay: the event fires at once and no file is written.
            provider.Execute(new FixActionKnowledge { Id = "sc:Now", UserFeedbackEnabled = true }, problem);
            // Delay without enabled: no event and no file.
            provider.Execute(new FixActionKnowledge { Id = "sc:Never", UserFeedbackDelay = 3 }, problem);
            Assert.Equal(new[] { "sc:Now" }, asked);
            Assert.Equal(files, Directory.GetFiles(ConfigHelper.SymptomsFolder, "feedback_*.ttl"));

            // Enabled with a 3-hour delay: no event, but a feedback entry is written to a file for
            // later.
            provider.Execute(new FixActionKnowledge { Id = "sc:Later", UserFeedbackEnabled = true, UserFeedbackDelay = 3, UserFeedbackDelayUnit = Solution.Types.InferenceEngine.Enums.TimeUnit.Hours }, problem);
            var entry = Read(Directory.GetFiles(ConfigHelper.SymptomsFolder, "feedback_*.ttl").Except(files).Single());
            // The subject name is made from the local names of the problem and the fix.
            var subject = entry.CreateUriNode("sc:InferredFeedback_WifiProblem_Later");
            // A delayed entry is written with NotHelpful as its starting feedback.
            Assert.Equal("NotHelpful", entry.GetFirstObjectNodeBySubjectPredicate(subject, entry.FeedbackNode).ForceTerseNamespace());
            var askOn = DateTime.Parse(entry.GetFirstObjectNodeBySubjectPredicate(subject, entry.AskForFeedbackOnNode).ForceTerseNamespace()).ToUniversalTime();
            // Three hours is 180 minutes; the window's lower end of 179 leaves room for the time
            // spent between writing the entry and this check.
            Assert.InRange(askOn - DateTime.UtcNow, TimeSpan.FromMinutes(179), TimeSpan.FromMinutes(180));
        }

        [Fact]
        public void TheInferenceProviderTellsOfInferencesXmlOnlyWhenItChanges()
        {
            // The provider watches Inferences.xml under the inferences folder.
            var provider = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<IInferenceProvider>();
            var told = new List<InferenceGram>();
            provider.InferenceChanged += told.Add;
            var file = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
            Func<string, InferenceGram> gram = id => new InferenceGram { Problems = new List<ProblemKnowledge> { new ProblemKnowledge { Id = id } } };
            // Polls every 100 ms, up to 50 times (about 5 s), until the expected number of events
            // has arrived.
            Action<int> waitFor = count => { for (int i = 0; i < 50 && told.Count < count; i++) Thread.Sleep(100); };

            // The provider does not watch while it reads (750 ms a read): the writes keep clear of that.
            SerializationHelper.SerializeToXml(gram("sc:A"), file);
            waitFor(1);
            Thread.Sleep(1500);
            // Writing the same problem again must not raise an event, since the content did not
            // change.
            SerializationHelper.SerializeToXml(gram("sc:A"), file);
            Thread.Sleep(1500);
            // A different problem does raise a second event, so the list ends as A then B.
            SerializationHelper.SerializeToXml(gram("sc:B"), file);
            waitFor(2);

            Assert.Equal(new[] { "sc:A", "sc:B" }, told.Select(g => g.Problems.Single().Id));
            // PreviousInferences holds the gram from before the latest change.
            Assert.Equal("sc:A", provider.PreviousInferences.Problems.Single().Id);
        }

        [Fact]
        public void AMetricEntryCarriesItsEventNumberAndDashesForWhatItLacks()
        {
            TerraIMetricEntry feedback = new SolutionFeedback { SolutionID = "sc:TurnWifiOn", ProblemSetVersion = 3, Feedback = FeedbackType.IDontKnow };
            TerraIMetricEntry download = new KnowledgeSetDownloaded { KnowledgeSetVersion = 7 };

            // For solution feedback, Function carries the solution id and Action the problem-set
            // version.
            Assert.Equal(new[] { "Terra", "10", "sc:TurnWifiOn", "3", "3" }, new[] { feedback.ApplicationID, feedback.Area, feedback.Function, feedback.Action, feedback.Result });
            // A download carries only the knowledge-set version in Action, so Function and Result
            // come out as dashes.
            Assert.Equal(new[] { "1", "-", "7", "-" }, new[] { download.Area, download.Function, download.Action, download.Result });
        }

        /// <summary>A serializable type that no fix command carries; it tells when it is built.</summary>
        [Serializable]
        internal class NotAPayload
        {
            /// <summary>
            /// Static so the test can read it after the bus handler has deserialized, or not
            /// deserialized, an instance.
            /// </summary>
            public static bool Built;

            [OnDeserialized]
            private void OnDeserialized(StreamingContext context)
            {
                Built = true;
            }
        }

        /// <summary>Stands in for PowerShell: hands back the run objects for the test to complete.</summary>
        internal class ScriptResults : IScriptManager
        {
            /// <summary>
            /// Every run in creation order; tests take Last() as the run the latest command
            /// started.
            /// </summary>
            public readonly List<BaseSynchronizationObject> Runs = new List<BaseSynchronizationObject>();
            /// <summary>
            /// Parameters from the most recent ExecuteAsync call of either kind.
            /// </summary>
            public string[] Parameters;

            /// <summary>
            /// Returns a diagnostic run without executing anything; results and completion are left
            /// to the test.
            /// </summary>
            public ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters)
            {
                Parameters = parameters;
                var run = new DiagnosticSynchronizationObject(action);
                lock (Runs) Runs.Add(run);
                return run;
            }

            /// <summary>
            /// Same as the diagnostic overload, for fix actions.
            /// </summary>
            public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action, params string[] parameters)
            {
                Parameters = parameters;
                var run = new FixSynchronizationObject(action);
                Runs.Add(run);
                return run;
            }

            /// <summary>
            /// Accepts every action URI.
            /// </summary>
            public bool CanHandleActionUri(string actionUri)
            {
                return true;
            }

            /// <summary>
            /// The fake needs no teardown.
            /// </summary>
            public void Shutdown()
            {
            }

            /// <summary>
            /// The fake needs no set-up.
            /// </summary>
            public void Initialize()
            {
            }
        }
    }
}
