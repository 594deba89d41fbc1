/*
 * Integration tests for the inference engine as its host runs it, with one fresh root folder and
 * one newly started harness per test. Tests drop Turtle symptom files and poll Inferences.xml
 * until the written gram meets a condition. Knowledge comes from SolutionTests.Knowledge and
 * symptoms from SolutionTests.Symptom. A toast-recording notification sink and the provider's
 * InferenceChanged event give a second view that can be compared with the file. Dispose stops the
 * action manager and both watchers before the harness, then deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using MiteVelToolkit.APIs;
using Solution.InferenceEngineBL.Watchers;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using TerraAPI.Providers;
using Xunit;

namespace Solution.Tests
{
    /// <summary>
    /// The engine as its host joins it: the harness loads the engine's plug-in (and Terra's), whose
    /// module starts the watchers; the test drops files in the symptoms folder and reads
    /// Inferences.xml. Knowledge and context are plain Turtle, through the code's own plain-text
    /// switch.
    /// </summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test gets its own root;
        /// ConfigHelper.RootFolder points at it and Dispose deletes it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly EngineHost _harness;
        /// <summary>
        /// The item list of each problem toast, in call order; Toasts fills it.
        /// </summary>
        private readonly List<List<NotificationItemState>> _toasts = new List<List<NotificationItemState>>();
        /// <summary>
        /// Last gram raised by InferenceChanged; it stays null until the first event.
        /// </summary>
        private InferenceGram _provided;

        /// <summary>The engine's host with the toasts composed before its modules start (MEF's recomposition races with their threads).</summary>
        private class EngineHost : VCAppHarness
        {
            public INotification Toasts;

            /// <summary>
            /// Composes the toast sink, which the constructor sets through the object initializer
            /// before Run.
            /// </summary>
            protected override void BeforePluginInitialization()
            {
                Container.ComposeExportedValue(Toasts);
            }
        }

        public EngineTests()
        {
            _harness = new EngineHost { Toasts = new Toasts(_toasts) };
            // The code's own switch for plain knowledge and context files.
            var key = (string)typeof(RegistryHelper).GetField("RegPathMiteVel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Registry.LocalMachine.CreateSubKey(key).SetValue("SolutionState", "{91983F38-0023-43F0-B68F-E42A979A97FF}");
            // Points the engine folders at this test's root before the knowledge file is written
            // there and before the host starts.
            ConfigHelper.RootFolder = _root;
            // Writes the shared test knowledge for the current language.
            File.WriteAllText(KnowledgeStoreFileHelper.FullFilePath(UserContextHelper.Language), SolutionTests.Knowledge);

            var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "solution.log" };
            // Loads the engine's plug-in and the second plug-in for the BL aspect from the test's
            // output folder.
            startInfo.Plugins.Add(new SimplePluginDefinition("Solution.InferenceEngine", Aspect.BL));
            startInfo.Plugins.Add(new SimplePluginDefinition("Terra", Aspect.BL));
            _harness.Run(startInfo);
            // Subscribed after Run, so a gram raised during start-up, before this line runs, is
            // not recorded.
            _harness.GetInstanceOf<IInferenceProvider>().InferenceChanged += gram => _provided = gram;
        }

        public void Dispose()
        {
            // The action manager and both watchers are shut down before the harness; only then is
            // the root removed, with everything the engine wrote.
            _harness.GetInstanceOf<IActionManager>().Shutdown();
            _harness.GetInstanceOf<SymptomsWatcher>().Shutdown();
            _harness.GetInstanceOf<UserContextComponentWatcher>().Shutdown();
            _harness.Shutdown();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes a Turtle file straight into the symptoms folder; dropping the same name again
        /// reports a new value.
        /// </summary>
        private void Drop(string name, string turtle)
        {
            File.WriteAllText(Path.Combine(ConfigHelper.SymptomsFolder, name), turtle);
        }

        /// <summary>
        /// Reads Inferences.xml up to 100 times, about ten seconds, and returns the first gram that
        /// parses and meets the condition; a read that throws, as with a missing or half-written
        /// file, just counts as one try.
        /// </summary>
        private InferenceGram WaitForInferences(Func<InferenceGram, bool> condition)
        {
            var file = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
            InferenceGram gram = null;
            // The sleep sits in the loop's step, so it runs after each failed try and not before
            // the first one.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                try
                {
                    gram = SerializationHelper.DeserializeFromXml<InferenceGram>(file);
                    if (condition(gram))
                    {
                        return gram;
                    }
                }
                catch (Exception)
                {
                    // not written yet
                }
            }
            // On timeout the message lists the problem ids of the last gram read, or "none" when
            // no read succeeded.
            Assert.True(false, "Inferences.xml did not come: " + (gram == null ? "none" : string.Join(",", gram.Problems.Select(p => p.Id))));
            return null;
        }

        [Fact]
        public void ASymptomDroppedInTheSymptomsFolderGivesItsProblemAndSolutionsInInferencesXml()
        {
            // One file reports two symptoms; the assertions below expect only WifiOff as a
            // symptom, while DiskFull leads only to the unknown problem.
            Drop("wifi.ttl", SolutionTests.Symptom("WifiOff", "true") + SolutionTests.Symptom("DiskFull", "true"));

            // Waits for more than one problem, because the unknown problem is present on its own,
            // as the count of one in the dismissal test shows.
            var gram = WaitForInferences(g => g.Problems.Count > 1);

            Assert.Equal(new[] { "sc:WifiProblem", "sc:UnknowProblem" }, gram.Problems.Select(p => p.Id));
            var problem = gram.Problems[0];
            Assert.Equal("Wireless is off", problem.Title);
            Assert.Equal(5, problem.Severity);
            Assert.True(problem.Alertable);
            Assert.NotNull(problem.CreateDate);
            // The ordering puts sc:TurnWifiOn first and sc:UnknownSolution last, so the set of
            // three solutions is checked without relying on the engine's order.
            Assert.Equal(new[] { "sc:TurnWifiOn", "sc:WifiHelp", "sc:UnknownSolution" }, problem.SolutionIds.OrderBy(id => id != "sc:TurnWifiOn").ThenBy(id => id == "sc:UnknownSolution"));
            var fix = gram.Solutions.Single(s => s.Id == "sc:TurnWifiOn");
            Assert.Equal(new object[] { "Turn Wi-Fi on", 80, "WifiOn.ps1", true, 2, Solution.Types.InferenceEngine.Enums.TimeUnit.Hours },
                new object[] { fix.Title, fix.FixProbability, fix.ActionUri, fix.UserFeedbackEnabled, fix.UserFeedbackDelay, fix.UserFeedbackDelayUnit });
            Assert.Equal("http://127.0.0.1/wifi", gram.Solutions.Single(s => s.Id == "sc:WifiHelp").Url);
            Assert.IsType<UnknownSolutionKnowledge>(gram.Solutions.Last());
            Assert.Equal(new[] { "sc:WifiOff" }, gram.Symptoms.Select(s => s.Id));
            var diagnostic = gram.Diagnostics.Single();
            Assert.Equal(new object[] { "sc:CheckWifi", "CheckWifi.ps1", "sc:WifiOff" }, new object[] { diagnostic.Id, diagnostic.ActionUri, diagnostic.GeneratesSymptomIds.Single() });

            // A handled symptom file is moved into Backup under the symptoms folder.
            Assert.True(File.Exists(Path.Combine(ConfigHelper.SymptomsFolder, "Backup", "wifi.ttl")));
            Assert.False(File.Exists(Path.Combine(ConfigHelper.SymptomsFolder, "wifi.ttl")));
            // Waits up to about five seconds for both the provider event and a toast, since
            // neither comes with the file.
            for (int i = 0; i < 50 && (_provided == null || _toasts.Count == 0); i++) Thread.Sleep(100);
            // A result of 0 from Compare means the provided gram matches the one read from the
            // file.
            Assert.Equal(0, InferenceGram.Compare(gram, _provided));
            Assert.Equal("sc:WifiProblem", _toasts.Single().Single().ProblemId);
            // The alert is recorded in the user context file as an sc:Alerted statement.
            Assert.Contains("sc:Alerted sc:WifiProblem", File.ReadAllText(ConfigHelper.UserContextFullPath));
        }

        [Fact]
        public void ADiagnosticTheEngineListsRunsThroughTheScriptPluginAndItsResultGivesItsProblem()
        {
            // The script plug-in as SolutionTests joins it: its runs are completed by the test.
            _harness.Container.ComposeExportedValue(SolutionTests.Container.Value.GetExportedValue<IKnowledgeActionExecution<DiagnosticActionKnowledge>>());
            // Runs is shared with SolutionTests and may already hold entries from other tests, so
            // only those after the count taken here are looked at.
            var runs = SolutionTests.Scripts.Runs;
            int before;
            lock (runs) before = runs.Count;
            Drop("disk.ttl", SolutionTests.Symptom("DiskFull", "true"));
            var gram = WaitForInferences(g => g.Diagnostics.Count > 0);
            // At first only the unknown problem appears, while the diagnostic that can report
            // WifiOff is listed.
            Assert.Equal(new[] { "sc:UnknowProblem" }, gram.Problems.Select(p => p.Id));

            ActionSynchronizationObject<DiagnosticActionKnowledge> run = null;
            // Polls up to about five seconds for the one diagnostic run added after the baseline.
            for (int i = 0; i < 50 && run == null; i++, Thread.Sleep(100))
            {
                lock (runs) run = runs.Skip(before).OfType<ActionSynchronizationObject<DiagnosticActionKnowledge>>().SingleOrDefault();
            }
            Assert.NotNull(run);
            Assert.Equal("CheckWifi.ps1", run.Action.Knowledge.ActionUri);
            // Completing the run with the result "true" reports WifiOff, which brings in the wifi
            // problem.
            run.Results = new object[] { "true" };
            run.RaiseCompleted();

            gram = WaitForInferences(g => g.Problems.Count > 1);
            Assert.Equal("sc:WifiProblem", gram.Problems[0].Id);
        }

        [Fact]
        public void AFixReportAsksForFeedbackAndAYesResolvesTheProblemUntilItIsSeenAgain()
        {
            Drop("wifi.ttl", SolutionTests.Symptom("WifiOff", "true"));
            var gram = WaitForInferences(g => g.Problems.Count > 1);
            var problem = gram.Problems[0];
            var fix = gram.Solutions[0];
            // A synchronization object built with null and holding the result text "Wi-Fi on",
            // which the saved report is expected to carry.
            var sync = new Solution.ServiceCore.Synchronization.SimpleSynchronizationObject(null) { Results = new object[] { "Wi-Fi on" } };

            // Saving the report leaves feedback missing for the fix, as the next wait shows.
            _harness.GetInstanceOf<TerraAPI.Factory.IFixFactory>().SaveSolutionReport(fix, problem, sync);
            gram = WaitForInferences(g => g.Agent.MissingFeedbacks.Count > 0);
            Assert.Equal(new[] { "sc:WifiProblem", "sc:TurnWifiOn", "Wi-Fi on" },
                new[] { gram.Agent.SolutionReport.ProblemId, gram.Agent.SolutionReport.SolutionId, gram.Agent.SolutionReport.Results.Single() });
            Assert.Equal("sc:TurnWifiOn", gram.Agent.MissingFeedbacks.Single().SolutionId);
            Assert.Empty(gram.Agent.RequestFeedbacks);

            // A delay already past: the user is to be asked now.
            fix.UserFeedbackDelay = -1;
            // Asking for feedback now adds a request for the problem, and the problem itself
            // stays.
            _harness.GetInstanceOf<IFeedbackProvider>().Execute(fix, problem);
            gram = WaitForInferences(g => g.Agent.RequestFeedbacks.Count > 0);
            Assert.Equal("sc:WifiProblem", gram.Agent.RequestFeedbacks.Single().ProblemId);
            Assert.Equal("sc:WifiProblem", gram.Problems[0].Id);

            Thread.Sleep(20);
            // A yes answer resolves the problem: only the unknown problem remains, and both
            // feedback lists are empty.
            new FeedbackHelper().SaveFeedback(problem, fix, Feedback.Yes);
            gram = WaitForInferences(g => g.Problems.Count == 1);
            Assert.Equal("sc:WifiProblem", gram.Agent.ProblemsResolved.Single());
            Assert.Empty(gram.Agent.MissingFeedbacks);
            Assert.Empty(gram.Agent.RequestFeedbacks);

            Thread.Sleep(20);
            // Reporting the symptom again under a new file name brings the problem back and
            // empties the resolved list.
            Drop("again.ttl", SolutionTests.Symptom("WifiOff", "true"));
            gram = WaitForInferences(g => g.Problems.Count > 1);
            Assert.Empty(gram.Agent.ProblemsResolved);
        }

        [Fact]
        public void AFileThatDoesNotParseIsSetAsideAndTheOthersStillCount()
        {
            // The first file stops mid-statement and cannot parse; the second one is valid.
            Drop("a-broken.ttl", "@prefix sc: <http://terra.example/Terra/0.1/> .\nsc:WifiOff sc:Result");
            Drop("b-wifi.ttl", SolutionTests.Symptom("WifiOff", "true"));

            var gram = WaitForInferences(g => g.Problems.Count > 1);

            Assert.Equal("sc:WifiProblem", gram.Problems[0].Id);
            // The broken file is also moved to Backup, and the wifi problem from the other file
            // still appears.
            Assert.True(File.Exists(Path.Combine(ConfigHelper.SymptomsFolder, "Backup", "a-broken.ttl")));
        }

        [Fact]
        public void AProblemGoesWhenItsSymptomIsReportedAbsentOrWhenTheUserDismissesIt()
        {
            Drop("wifi.ttl", SolutionTests.Symptom("WifiOff", "true"));
            WaitForInferences(g => g.Problems.Count > 1);
            // Same file name with the value False: the symptom is reported absent, so both the
            // wifi problem and the symptom go.
            Drop("wifi.ttl", SolutionTests.Symptom("WifiOff", "False"));
            WaitForInferences(g => g.Problems.Count == 1 && g.Symptoms.Count == 0);

            Drop("wifi.ttl", SolutionTests.Symptom("WifiOff", "true"));
            WaitForInferences(g => g.Problems.Count > 1);
            // Dismissal removes the problem without counting it as resolved.
            KnowledgeDismissalHelper.DismissEntity("sc:WifiProblem");
            var gram = WaitForInferences(g => g.Problems.Count == 1);
            Assert.Empty(gram.Agent.ProblemsResolved);
        }

        [Fact]
        public void ANewLanguageInTheUserContextLoadsItsKnowledgeStore()
        {
            var updated = new ManualResetEventSlim();
            // Subscribed before the user context changes, so a KnowledgeStoreUpdated command
            // published after that change is not missed.
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CrossPluginCommandXME>.Subscribe(c => { if (c.Command == "KnowledgeStoreUpdated") updated.Set(); });
            // A German store that differs only in the problem title, so the title shows which
            // store is loaded.
            File.WriteAllText(KnowledgeStoreFileHelper.FullFilePath("de"), SolutionTests.Knowledge.Replace("Wireless is off", "WLAN ist aus"));

            // The user context switches the language to de and reports WifiOff directly, with no
            // symptom file.
            File.WriteAllText(ConfigHelper.UserContextFullPath, @"@prefix sc: <http://terra.example/Terra/0.1/> .
sc:Component a sc:Component ; sc:Country ""DE"" ; sc:Language ""de"" .
sc:WifiOff a sc:Symptom ; sc:TimeStamp ""2024-05-01T10:00:00Z"" .");

            var gram = WaitForInferences(g => g.Problems.Count > 1);
            Assert.Equal("WLAN ist aus", gram.Problems[0].Title);
            // The update command is given up to five seconds.
            Assert.True(updated.Wait(5000));
        }

        [Fact]
        public void APersistedScheduleIsKeptInTheUserContextUntilItIsRetracted()
        {
            // Uses the engine directly, not through the host; its schedule is persisted in the
            // user context file under this test's root.
            var engine = new Solution.InferenceEngineCore.InferenceEngine.InferenceEngine();
            var runOn = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);

            engine.AssertSchedule(new List<ScheduleKnowledge> { new ScheduleKnowledge { Id = "sc:CheckWifi", RunOn = runOn } });
            // A second assertion for the same id replaces the first: one entry remains, with the
            // later run time.
            engine.AssertSchedule(new List<ScheduleKnowledge> { new ScheduleKnowledge { Id = "sc:CheckWifi", RunOn = runOn.AddDays(1) } });
            var schedule = engine.GetPersistedSchedule().Single();
            Assert.Equal("sc:CheckWifi", schedule.Id);
            Assert.Equal(runOn.AddDays(1), schedule.RunOn);
            Assert.Contains("sc:CheckWifi", File.ReadAllText(ConfigHelper.UserContextFullPath));

            // Retracting by id leaves no persisted schedule.
            engine.RetractSchedule(new List<string> { "sc:CheckWifi" });
            Assert.Empty(engine.GetPersistedSchedule());
        }

        /// <summary>
        /// Notification sink that adds the item list of each problem toast to the shared list and
        /// ignores all other calls.
        /// </summary>
        private class Toasts : INotification
        {
            private readonly List<List<NotificationItemState>> _toasts;

            public Toasts(List<List<NotificationItemState>> toasts)
            {
                _toasts = toasts;
            }

            public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration)
            {
                _toasts.Add(itemsState);
            }

            public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description) { }
            public void SetSystemTrayIconAsync(MiteVelToolkit.SystemStateIcon iconState) { }
            public void SetSystemTrayTooltipAsync(string tooltip) { }
            public void SetSytemTrayIconAnimationAsync(MiteVelToolkit.SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior) { }
        }
    }
}
