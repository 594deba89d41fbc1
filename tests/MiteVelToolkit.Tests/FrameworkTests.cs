/*
 * Tests the toolkit's shared services end to end: the plug-in harness, the container-backed
 * application service, plug-in export metadata, the publish/subscribe bus with its thread choices
 * and queries, layered localization, and the lock state manager. Several tests go through static
 * state on AppCore (PropertyBag, ApplicationService, UIDispatcher, StateManager) and through the
 * static CrossModuleCommunication subscriber lists, so the assembly attribute turns off parallel
 * test runs. The tests that start a harness or a dispatcher shut it down again, so later tests do
 * not meet leftover PropertyBag entries or a dispatcher on a dead thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Threading;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.CrossProcessCommunication;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.StateManager;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiteVelToolkit.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void HarnessFindsThePluginByNameAndAspectStartsItsModulesAndTellsItsSubscribers()
        {
            // A GUID-named temp root keeps runs apart, and the dll is copied two folders deep, so
            // the test relies on the harness finding the plug-in by name below the root folder.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "deep", "er"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HarnessSampleBL.dll"), Path.Combine(root, "deep", "er", "HarnessSampleBL.dll"));
            var steps = new List<string>();
            // The sample plug-in appends to this list through the shared PropertyBag key, so the
            // asserted order below is the order in which the harness and the bus drove it.
            AppCore.PropertyBag["HarnessSample"] = steps;

            var harness = new VCAppHarness();
            var startInfo = new HarnessStartInfo { RootPluginFolder = root, InitializePlugins = true, LogName = "harness.log" };
            // A definition with no matching dll comes first; the test expects the run to go on and
            // still load the later plug-in.
            startInfo.Plugins.Add(new SimplePluginDefinition("Missing", Aspect.PL));
            startInfo.Plugins.Add(new SimplePluginDefinition("HarnessSample", Aspect.BL));
            harness.Run(startInfo);
            // The expected list ends with "command line:-selfupdate -updatecontact", so the sample
            // is expected to receive the switches joined by one space, after its load steps.
            new CrossProcessCommunication.CrossProcessCommunication().SendCommand(new[] { "-selfupdate", "-updatecontact" });

            // Localization is expected before initialize, then the loaded notices, and the command
            // line last.
            Assert.Equal(new[]
            {
                "localization:User", "initialize", "loaded:ModuleInitializer", "loaded:initialized",
                "command line:-selfupdate -updatecontact"
            }, steps);
            // WaitOne(0) does not block, so true means the handle was already set by the time Run
            // returned.
            Assert.True(((EventWaitHandle)AppCore.PropertyBag["PluginsLoading"]).WaitOne(0));
            Assert.NotNull(AppCore.ApplicationService.GetInstanceOf<object>("HarnessSample.Greeting"));
            // Shutdown is expected to remove the PluginsLoading entry, so the next harness run
            // starts without a stale handle.
            harness.Shutdown();
            Assert.False(AppCore.PropertyBag.ContainsKey("PluginsLoading"));
        }

        /// <summary>
        /// Exported both under the contract name "Named" and as ILogger, so it answers a lookup by
        /// name and also counts in the ILogger list.
        /// </summary>
        [Export("Named")]
        [Export(typeof(ILogger))]
        public class SecondLogger : BufferedLogger
        {
        }

        [Fact]
        public void TheBootstrappersServiceFindsExportsByTypeAndNameAndGivesNullForAMissingOne()
        {
            // SecondLogger supplies one ILogger export, so the count of 2 asserted below expects
            // the toolkit assembly to contribute exactly one more.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILogger).Assembly), new TypeCatalog(typeof(SecondLogger)));
            // The second argument makes the container thread-safe.
            var service = new ContainerApplicationService(new CompositionContainer(catalog, true));

            Assert.IsType<LocalizationService>(service.GetInstanceOf<ILocalizationService>());
            Assert.IsType<SecondLogger>(service.GetInstanceOf<object>("Named"));
            Assert.Equal(2, service.GetManyInstancesOf<ILogger>().Count);
            // No catalogued part exports IDisposable; the service is expected to return null here
            // rather than throw.
            Assert.Null(service.GetInstanceOf<IDisposable>());
            Assert.Null(service.GetInstanceOf<object>("Nobody"));
            Assert.Null(service.GetInstanceOf<object, IDictionary<string, object>>("Nobody"));
        }

        /// <summary>
        /// The positional view name and the named Category and Description are expected to surface
        /// as ViewName, CategoryKey and DescriptionKey.
        /// </summary>
        [Plugins.PluginExport("Cards", Plugins.PluginType.LearnView, "", 10, "SOFTWARE_HUB", Category = "Title_2a", Description = "Text_2b")]
        public class NamedKeysScreen
        {
        }

        [Fact]
        public void AScreenExportedWithItsKeysSetByNameCarriesThemAsTheKeysTheShellReads()
        {
            // Only this type is catalogued, so Single below finds exactly its export.
            var container = new CompositionContainer(new TypeCatalog(typeof(NamedKeysScreen)));

            // A screen is a WPF type, which Mono lacks: the export is read as object under IPlugin's contract.
            var metadata = container.GetExports<object, Plugins.IPluginMetadata>(AttributedModelServices.GetContractName(typeof(Plugins.IPlugin))).Single().Metadata;

            Assert.Equal("Title_2a", metadata.CategoryKey);
            Assert.Equal("Text_2b", metadata.DescriptionKey);
            Assert.Equal("Cards", metadata.ViewName);
        }

        class Ping : BaseXME
        {
        }

        [Fact]
        public void EachSubscriberRunsWhereItAskedAndAFailingOneDoesNotStopTheOthers()
        {
            // A second thread running Dispatcher.Run stands in for the UI thread.
            var uiThread = new Thread(Dispatcher.Run);
            uiThread.Start();
            // Dispatcher.FromThread returns null until that thread has created its dispatcher, so
            // the loop polls every 10 ms.
            Dispatcher ui;
            while ((ui = Dispatcher.FromThread(uiThread)) == null) Thread.Sleep(10);
            AppCore.UIDispatcher = ui;
            try
            {
                var seen = new Dictionary<string, Thread>();
                // Counts only the UI and TPL subscribers; the publisher-thread subscriber is
                // checked right after Publish without waiting.
                var done = new CountdownEvent(2);
                // Subscribed first and always throwing; the test expects the subscribers after it
                // still to run.
                CrossModuleCommunication<Ping>.Subscribe(p => { throw new InvalidOperationException(); });
                CrossModuleCommunication<Ping>.Subscribe(p => seen["publisher"] = Thread.CurrentThread, DispatchThread.CurrentThread);
                CrossModuleCommunication<Ping>.Subscribe(p => { seen["ui"] = Thread.CurrentThread; done.Signal(); }, DispatchThread.UI);
                CrossModuleCommunication<Ping>.Subscribe(p => { seen["background"] = Thread.CurrentThread; done.Signal(); }, DispatchThread.TPL);

                CrossModuleCommunication<Ping>.Publish(new Ping());

                // Delivery on the current thread is expected to be synchronous, so this entry is
                // filled before Publish returns.
                Assert.Same(Thread.CurrentThread, seen["publisher"]);
                // Waits up to 5 s for both the UI and the background subscriber to signal.
                Assert.True(done.Wait(5000));
                Assert.Same(uiThread, seen["ui"]);
                Assert.NotSame(Thread.CurrentThread, seen["background"]);
                Assert.NotSame(uiThread, seen["background"]);
            }
            finally
            {
                // The static dispatcher is cleared before its thread is shut down, so nothing
                // posts to a stopped dispatcher in between.
                AppCore.UIDispatcher = null;
                ui.InvokeShutdown();
            }
        }

        class Question : BaseXME
        {
        }

        [Fact]
        public void AQuestionIsAnsweredByEveryQueryHandlerUnderItsPluginsName()
        {
            CrossModuleCallbackData[] answers = null;
            // With no query handlers yet, the callback is expected to run before Ask returns and
            // to get an empty array, not null.
            CrossModuleCommunication<Question>.Ask(new Question { EventTarget = "Nobody" }, a => answers = a);
            Assert.Empty(answers);

            // The handler's reply is the bool from comparing the target, so the target
            // "UsePayAsYouGo" gives true.
            CrossModuleCommunication<Question>.SubscribeForQuery("AdvancedTools", q => q.EventTarget == "UsePayAsYouGo");
            // A throwing handler is expected to be left out of the answers, which leaves only the
            // AdvancedTools reply for Single.
            CrossModuleCommunication<Question>.SubscribeForQuery("Other", q => { throw new InvalidOperationException(); });
            CrossModuleCommunication<Question>.Ask(new Question { EventTarget = "UsePayAsYouGo" }, a => answers = a);
            Assert.Equal(new object[] { "AdvancedTools", true }, new object[] { answers.Single().PluginName, answers.Single().PluginReply });
        }

        [Fact]
        public void APluginsTextComesFromItsResourcesThenTheShellsThenIsTheKey()
        {
            var localization = new LocalizationService();
            // A null plug-in name registers the shell's resources as the fallback table.
            localization.AssignResourcesForPlugin(null, new ResourceManager("NorlaLia.Properties.Resources", Assembly.Load("NorlaLia")));
            localization.AssignResourcesForPlugin("Sample", new ResourceManager("MiteVelToolkit.Tests.PluginStrings", GetType().Assembly));

            // The plug-in's own table wins over the shell's for the same key.
            Assert.Equal("Sample plug-in", localization.GetLocalizedResource<string>("Sample", "02.00_Logo_A"));
            // No table is registered under "NorlaLia", so this lookup falls through to the shell's
            // resources.
            Assert.Equal("PELVOVAN Care", localization.GetLocalizedResource<string>("NorlaLia", "02.00_Logo_A"));
            // The non-generic overload is expected to return the raw format string with {0} left
            // unfilled.
            Assert.Equal("Version {0}", localization.GetLocalizedResource("Sample", "02.00_InfoTip_A1"));
            // A key found in no table comes back as the key itself.
            Assert.Equal("No_Such_Key", localization.GetLocalizedResource<string>("Sample", "No_Such_Key"));
        }

        [Fact]
        public void ALockHasOneOwnerAndDisablesTheCommandsThatDependOnIt()
        {
            var stateManager = new StateManager.StateManager();
            // Installed on AppCore because the command is expected to consult this shared manager
            // when CanExecute is called.
            AppCore.StateManager = stateManager;
            var owner = new object();
            var command = new BaseClasses.DelegateCommand(() => { }, LockType.HardwareDiagnostic);

            // One owner may hold HardwareDiagnosticLock and HardwareDiagnostic together, while a
            // second owner asking for a held type is refused.
            Assert.True(stateManager.RequestLock(owner, LockType.HardwareDiagnosticLock));
            Assert.True(stateManager.RequestLock(owner, LockType.HardwareDiagnostic));
            Assert.False(stateManager.RequestLock(new object(), LockType.HardwareDiagnostic));
            Assert.False(command.CanExecute(null));
            // LockType.None is granted to any owner yet is never reported as locked.
            Assert.True(stateManager.RequestLock(new object(), LockType.None));
            Assert.False(stateManager.IsLocked(LockType.None));

            // ReleaseLock takes only the type, with no owner; afterwards the command is enabled
            // and a new owner can take the lock.
            stateManager.ReleaseLock(LockType.HardwareDiagnostic);
            Assert.True(command.CanExecute(null));
            Assert.True(stateManager.RequestLock(new object(), LockType.HardwareDiagnostic));
        }
    }
}
