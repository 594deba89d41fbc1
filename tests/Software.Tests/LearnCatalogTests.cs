/*
 * Checks the learn list that the tray composes from the common and learn plug-ins, against a
 * catalog created under a fresh temporary ProgramData folder. The Paint entry's quoted executable
 * path is followed by a switch. Its verification path names the (x86) folder, while the version
 * file exists only in the plain Program Files folder. The list must return the switch as the
 * launch parameter and the version read from the native folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using LearnAPI;
using MiteVel.Utilities.VCUtilities;
using Xunit;

namespace Software.Tests
{
    /// <summary>The learn catalog as the tray composes it (the common and learn plug-ins), on a temp catalog.</summary>
    public class LearnCatalogTests
    {
        [Fact]
        public void ALearnItemKeepsTheSwitchOfItsQuotedPathAndReadsItsVersionFromTheNativeProgramFolder()
        {
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // ProgramData is redirected before the tables are created, so the catalog lands in the
            // temporary folder.
            Environment.SetEnvironmentVariable("ProgramData", data);
            var catalog = new SoftwareInformationFactory();
            catalog.CreateAllTables();
            SoftwareInformation paint = SoftwareTests.Software("Paint");
            paint.PathToApplication = "\"" + Path.Combine(data, "Program Files", "Paint", "paint.exe") + "\" /min";
            // Listed under the 32-bit folder, installed in the native one.
            paint.VerificationPath = Path.Combine(data, "Program Files (x86)", "Paint", "version.txt");
            Directory.CreateDirectory(Path.Combine(data, "Program Files", "Paint"));
            File.WriteAllText(Path.Combine(data, "Program Files", "Paint", "version.txt"), "2.5");
            catalog.InsertTable(new[] { paint });
            // A learn-file row with the same SMID puts Paint into the learn list; empty paths are
            // enough for that.
            catalog.InsertSoftwareLearnFileInfo(new SoftwareLearnFile { SMID = "Paint", Language = "en_US", PathLearnXML = "", PathContent = "", PathBackground = "", PathMovie = "" });

            // No extra types are passed; the host loads only the two named plug-ins.
            var host = new SoftwareTests.TrayHost(new Type[0], "CommonPlugin", "Learn");
            try
            {
                var learn = new ObservableCollection<SoftwareItem>();
                host.GetInstanceOf<ISoftwareManager>().GetLearnSoftwareList(ref learn);
                SoftwareItem item = learn.Single();
                // The text after the closing quote comes back without its leading space.
                Assert.Equal("/min", item.LaunchParameter);
                Assert.Equal("2.5", item.Version);
            }
            finally
            {
                host.Shutdown();
            }
        }
    }
}
