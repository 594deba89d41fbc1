using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.Xml.Linq;
using ioloToolsTypeLib;
using JalreZa;
using JalreZa.MemoryMechanicWcf;
using JalreZa.NetBoosterWcf;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Localization;
using PELVOVANIntegrations.Tools;
using Xunit;

namespace PremiumTools.Tests
{
    /// <summary>A run cancelled by the user does not cancel the next run on the same optimizer.</summary>
    public class CancelledOptimizerRunsAgainTests : IDisposable
    {
        private readonly CompositionContainer _container;

        public CancelledOptimizerRunsAgainTests()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILocalizationService).Assembly), new AssemblyCatalog(typeof(IoloSharedObjects).Assembly));
            _container = new CompositionContainer(catalog, true);
            AppCore.ApplicationService = new ContainerApplicationService(_container);
            AppCore.HostProcess = VCHostProcess.VCAdmin;
            ToolManagerClass.LicenseStatus = ToolManagerClass.Trial;
        }

        public void Dispose()
        {
            ToolManagerClass.LicenseStatus = ToolManagerClass.NoLicense;
            IoloSharedObjects.ReleaseTools();
            _container.Dispose();
        }

        private class Results : IMemoryOptimizerCallback, INetworkOptimizerCallBack
        {
            private readonly BlockingCollection<string> _done = new BlockingCollection<string>();

            public string Next()
            {
                string result;
                Assert.True(_done.TryTake(out result, 10000), "no callback");
                return result;
            }

            public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate) { }
            public void OnToolStart(ToolTypes tool, ToolOperations operation) { }
            public void OnToolEnd(ToolTypes tool, ToolOperations operation) { }
            public void OnAnalyzeComplete(string result) { _done.Add(result); }
            public void OnCompactionComplete(string result) { _done.Add(result); }
            public void OnAnalyzeComplete(bool result) { _done.Add("optimized:" + result); }
            public void OnOptimizeComplete() { _done.Add("done"); }
        }

        [Fact]
        public void AMemoryAnalysisAfterACancelReportsTheMemory()
        {
            var results = new Results();
            MemoryMechanicImpl memory = MemoryMechanicImpl.GetInstance(results);
            memory.Cancel();
            memory.StartAnalyze(null);
            Assert.NotNull(XElement.Parse(results.Next()).Element("summary").Attribute("free_memory"));
        }

        [Fact]
        public void ANetworkOptimizationAfterACancelOptimizes()
        {
            var results = new Results();
            var network = new NetBoosterImpl(results);
            network.Cancel();
            network.StartOptimize(NetworkConnectionTypes.Ethernet, null);
            Assert.Equal("done", results.Next());
            network.StartAnalyze(NetworkConnectionTypes.Ethernet, null);
            Assert.Equal("optimized:True", results.Next());
        }
    }
}
