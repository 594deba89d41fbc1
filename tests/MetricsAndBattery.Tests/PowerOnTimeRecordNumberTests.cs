using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CollectPOTDataBL;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using Xunit;

namespace MetricsAndBattery.Tests
{
    public class PowerOnTimeRecordNumberTests : MachineTest
    {
        [Fact]
        public void ABootWhoseRecordNumbersGainADigitIsStillPairedWithItsSleep()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Sony Corporation\PELVOVAN Care"))
            {
                key.SetValue("LastRecordNumber", "998");
            }
            // Newest first, as WMI gives them: a shutdown (13) and a boot (12) either side of record
            // 1000, with a sleep (42, type 4) and its resume (1) in between.
            var collection = new POTCollection();
            MethodInfo add = typeof(POTCollection).GetMethod("AddItemToList", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string e in new[] { "1002 13 2024-05-01T18:00:00 0", "999 12 2024-05-01T08:00:00 1",
                "1000 4 2024-05-01T09:00:00 2", "1001 4 2024-05-01T10:00:00 3" })
            {
                string[] f = e.Split(' ');
                add.Invoke(collection, new object[] { f[0], f[1], f[2], int.Parse(f[3]) });
            }
            typeof(POTCollection).GetMethod("CalculateAndSave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(collection, null);

            string times = Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml");
            Assert.True(File.Exists(times));
            Assert.Equal(new[] { "2024/05/01 08:00:00 09:00:00 01:00:00 00:00:00 10:00:00 00:00:00 00:00:00" },
                XDocument.Load(times).Descendants("TimeLength").Select(t => string.Join(" ",
                    new[] { t }.Concat(t.Elements()).SelectMany(n => n.Attributes()).Select(a => a.Value))));
        }
    }
}
