using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MiteVelToolkit.APIs.VirusScanner;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Localization;
using RenteRex;
using Xunit;

namespace PremiumTools.Tests
{
    /// <summary>A scan script that writes more than the output pipe holds still ends and is read.</summary>
    public class VirusScanLongOutputTests : IDisposable
    {
        private readonly CompositionContainer _container;

        public VirusScanLongOutputTests()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILocalizationService).Assembly), new AssemblyCatalog(typeof(VirusScanner).Assembly));
            _container = new CompositionContainer(catalog, true);
            AppCore.ApplicationService = new ContainerApplicationService(_container);
            AppCore.HostProcess = VCHostProcess.VCAdmin;
        }

        public void Dispose()
        {
            _container.Dispose();
        }

        [DllImport("libc")]
        private static extern int mkdir(string path, uint mode);

        [DllImport("libc")]
        private static extern int rmdir(string path);

        [Fact]
        public void AScanThatWritesMuchOutputEndsAndCountsItsThreats()
        {
            string houseCall = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HouseCall");
            string directory = Directory.GetCurrentDirectory();
            var scanner = _container.GetExportedValue<IVirusScanner>();
            try
            {
                Directory.CreateDirectory(houseCall);
                // The scanner starts the script in "HouseCall\": outside Windows that name is a folder of its own.
                mkdir(houseCall + "\\", Convert.ToUInt32("755", 8));
                string script = Path.Combine(houseCall, "Scan.bat");
                File.WriteAllText(script, "#!/bin/sh\ncd \"$(dirname \"$0\")\"\nseq 1 100000\nmkdir -p \"log/$1\"\n"
                    + "echo '<Report><Item><ThreatType>Malicious</ThreatType></Item></Report>' > \"log/$1/scanreport.xml\"\n");
                Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();

                Assert.True(Task.Run(() => scanner.StartVirusScan()).Wait(60000), "the scan did not end");
                Assert.Equal(1, scanner.Results.VirusCount);
            }
            finally
            {
                Directory.SetCurrentDirectory(directory);
                Directory.Delete(houseCall, true);
                rmdir(houseCall + "\\");
            }
        }
    }
}
