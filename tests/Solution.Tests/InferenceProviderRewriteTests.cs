/*
 * Checks that the inference provider, composed through MEF from its own assembly and the logger's,
 * keeps the knowledge it last loaded when its inferences file is overwritten with truncated XML.
 * The test writes a valid file and waits for the InferenceChanged notification. It then overwrites
 * the file with an unclosed document and waits again. The assertions require exactly one
 * notification, not even a null second one, and require that Inferences still holds the first
 * problem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using TerraAPI.Providers;
using Xunit;

namespace Solution.Tests
{
    public class InferenceProviderRewriteTests
    {
        [Fact]
        public void AnInferencesFileCaughtHalfWrittenKeepsTheLoadedKnowledge()
        {
            // Points the configuration root at a new, unique temp folder, so this run starts with
            // nothing left by another.
            ConfigHelper.RootFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(TerraBL.Providers.InferenceProvider).Assembly),
                new AssemblyCatalog(typeof(MiteVelToolkit.Logger.ILogger).Assembly)));
            AppCore.ApplicationService = new ContainerApplicationService(container);
            var provider = container.GetExportedValue<IInferenceProvider>();
            var told = new List<InferenceGram>();
            provider.InferenceChanged += told.Add;
            var file = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
            // Polls up to 50 times at 100 ms and gives up after about five seconds without
            // failing; the asserts that follow decide the outcome.
            Action<Func<bool>> waitFor = done => { for (int i = 0; i < 50 && !done(); i++) Thread.Sleep(100); };

            SerializationHelper.SerializeToXml(new InferenceGram { Problems = new List<ProblemKnowledge> { new ProblemKnowledge { Id = "sc:A" } } }, file);
            waitFor(() => told.Count == 1);
            // The provider does not watch while it reads (750 ms a read): the write keeps clear of that.
            Thread.Sleep(1500);
            File.WriteAllText(file, "<InferenceGram><Problems>");
            // Here the full five seconds are expected to pass, because a second notification would
            // end the wait early and fail the first assert.
            waitFor(() => told.Count > 1);

            Assert.Equal(new[] { "sc:A" }, told.Select(g => g == null ? null : g.Problems.Single().Id));
            Assert.Equal("sc:A", provider.Inferences.Problems.Single().Id);
        }
    }
}
