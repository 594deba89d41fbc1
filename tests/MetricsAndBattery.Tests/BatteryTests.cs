/*
 * Tests the battery module against a notebook-control driver that reads its batteries from an XML
 * file named by an environment variable. They also test the power-on-time collector by feeding it
 * event-log entries directly. Device writes that XML into the per-test ProgramData folder from
 * MachineTest, and the tests call it again to change the charge between collections. Charge
 * samples are checked through the RSOC log file, either read directly or written first and then
 * read back through IBatteryInfo inside a Host. PairPowerOnTimes drives POTCollection's private
 * pairing methods by reflection and returns each saved period as one line of text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using BatteryCheckBL;
using CollectPOTDataBL;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.PubSub;
using Xunit;
using BatterHealthStatusEnum = BatteryCheckBL.BatterHealthStatusEnum;

namespace MetricsAndBattery.Tests
{
    public class BatteryTests : MachineTest
    {
        /// <summary>The battery the notebook's control driver reports (see stubs/NotebookControl).</summary>
        private void Device(bool batteryCare, double charge)
        {
            // The file name is fixed, so each call replaces the previous battery set. Only
            // battery-care support and the internal charge vary; the external battery always
            // reports charge 40 and health Worn.
            string file = Path.Combine(ProgramData, "device.xml");
            // String concatenation renders the bool as True or False and a whole-number charge
            // such as 83 without decimals, which is the text the later assertions expect.
            File.WriteAllText(file, "<Device BatteryCareSupported=\"" + batteryCare + "\" BatteryCareEnabled=\"false\">"
                + "<Battery Type=\"Internal\" Charge=\"" + charge + "\" FullChargeCapacity=\"41000\" DesignCapacity=\"45000\" CycleCount=\"120\" Health=\"OK\"/>"
                + "<Battery Type=\"External\" Charge=\"40\" FullChargeCapacity=\"20000\" DesignCapacity=\"40000\" CycleCount=\"300\" Health=\"Worn\"/></Device>");
            // The variable points the driver at this file. Setting it to null, as the first test
            // does, leaves the driver with no batteries.
            Environment.SetEnvironmentVariable("NOTEBOOK_CONTROL_DEVICE", file);
        }

        [Fact]
        public void TheBatteryProgramsCommandsReportTheDriversBatteriesAndKeepTheirHistories()
        {
            // One module instance collects both before and after the driver is configured, so the
            // empty run at the start must leave nothing behind that would change the later counts.
            var module = new BattModuleInit();
            // With no device file the call returns false, yet it still writes 0 into the count,
            // and neither kind of collection produces data.
            Environment.SetEnvironmentVariable("NOTEBOOK_CONTROL_DEVICE", null);
            int drivers = -1;
            Assert.False(new BatteryStatus().GetBatteryDriverNum(ref drivers));
            Assert.Equal(0, drivers);
            module.CollectBatteryInfo();
            Assert.False(module.Collect());
            Assert.Empty(new BatteryStatus().GetAndSendBatteryInformation());

            // Battery care is supported but not enabled, and the internal charge is 83.
            Device(true, 83);
            var status = new BatteryStatus();
            Assert.True(status.IsBatteryExist() && status.IsSupportBCF() && !status.IsEnableBCF());
            Assert.True(status.GetBatteryDriverNum(ref drivers));
            Assert.Equal(2, drivers);
            Assert.Equal(new Dictionary<BatteryType, BatterHealthStatusEnum>
            {
                { BatteryType.Internal, BatterHealthStatusEnum.BATTERYSTATUSOK },
                { BatteryType.External, BatterHealthStatusEnum.BATTERYSTATUSWORN }
            }, status.GetBatteryHealth());

            // CollectBattInfo keeps the newest first; DeleteLastCollect drops it again.
            module.CollectBatteryInfo();
            // Two collections of two batteries each give four lines. The newer collection, at
            // charge 80, comes first, and the older collection's external line comes last.
            Device(true, 80);
            module.CollectBatteryInfo();
            List<string> log = new BatteryStatus().GetAndSendBatteryInformation();
            Assert.Equal(4, log.Count);
            Assert.EndsWith(",Internal,80,41000,45000,120,BATTERYSTATUSOK", log[0]);
            Assert.EndsWith(",External,40,20000,40000,300,BATTERYSTATUSWORN", log[3]);
            // After the newest collection is dropped, only the one at 83 remains. Skipping the
            // first 19 characters of each line and keeping the next 12 leaves the type and charge,
            // for example ",Internal,83".
            module.DeleteLastCollect();
            Assert.Equal(new[] { ",Internal,83", ",External,40" }, new BatteryStatus().GetAndSendBatteryInformation().Select(l => l.Substring(19, 12).TrimEnd(',', '4', '2')));

            // Collect adds a charge sample per battery, where the battery care function is supported.
            Assert.True(module.Collect());
            // With battery care unsupported, Collect returns false and writes no sample. The log
            // therefore holds only the samples from the call above, taken while the internal
            // charge was 80.
            Device(false, 70);
            Assert.False(module.Collect());
            // Each battery type has its own element of RsocInfo entries under RSOC, and each entry
            // carries Date, Time and Charge attributes as built by Sample.
            XElement rsoc = XDocument.Load(VCPathManager.RSOCLogFile).Root.Element("RSOC");
            Assert.Equal(new[] { "80" }, rsoc.Element("RsocInternal").Elements("RsocInfo").Select(r => (string)r.Attribute("Charge")));
            Assert.Equal(new[] { "40" }, rsoc.Element("RsocExternal").Elements("RsocInfo").Select(r => (string)r.Attribute("Charge")));
        }

        [Fact]
        public void TheChargeHistoryGivesOneValuePerHourOfTheWeekAndKeepsAboutAWeekOfSamples()
        {
            // Every 15 minutes (no interval set): newest first, a sample taken too soon (01:05) and one
            // over 100 (01:30) are dropped, gaps count in intervals, and the scan stops a week back.
            var samples = new[] { "02:00=87", "01:45=86", "01:30=101", "01:15=85", "01:05=99", "01:00=81", "00:15=77", "00:00=75" };
            // The eight samples share one day, and the extra sample sits a week earlier, past the
            // point where the scan stops.
            XElement node = new XElement("RsocInternal", samples.Select(s => Sample("2024/05/08", s)));
            node.Add(Sample("2024/05/01", "12:00=30"));
            new XDocument(new XElement("RootNode", new XElement("RSOC", node))).Save(VCPathManager.RSOCLogFile);

            // IBatteryInfo is resolved from the application service, so the BatteryCheck plug-in
            // must be loaded in a host before it can be asked.
            using (new Host(VCHostProcess.VCGUIConsole, "BatteryCheck"))
            {
                IBatteryInfo history = AppCore.ApplicationService.GetInstanceOf<IBatteryInfo>();
                // Counting intervals back from 02:00, 01:45 is 1, 01:15 is 3, 01:00 is 4, 00:15 is
                // 7 and 00:00 is 8. The hourly values at intervals 0, 4 and 8 are 87, 81 and 75,
                // returned oldest first.
                Assert.Equal(new List<double> { 75, 81, 87 }, history.GetRSOCDataInfo(BatteryType.Internal));
                Assert.Equal(66, history.GetHighRSOCRatio(BatteryType.Internal));
                Assert.Empty(history.GetRSOCDataInfo(BatteryType.External));
                // The first node is the newest sample, because the history is kept newest first.
                Assert.Equal("2024/05/08", history.GetFirstNodeDate(BatteryType.Internal));
            }

            // A week of samples is kept.
            node.ReplaceAll(Enumerable.Range(0, 673).Select(i => Sample("2024/05/01", "10:00=" + i)));
            new XDocument(new XElement("RootNode", new XElement("RSOC", node))).Save(VCPathManager.RSOCLogFile);
            Device(true, 50);
            // Collect adds a sample only when battery care is supported, which is why Device
            // passes true here.
            Assert.True(new BattModuleInit().Collect());
            List<string> kept = XDocument.Load(VCPathManager.RSOCLogFile).Descendants("RsocInternal").Elements().Select(r => (string)r.Attribute("Charge")).ToList();
            // The file held 673 entries with charges 0 to 672. Collect put 50 in front and the
            // count stayed 673, so the last entry, 672, was dropped and 671 became the last.
            Assert.Equal(673, kept.Count);
            Assert.Equal("50", kept[0]);
            Assert.Equal("671", kept.Last());
        }

        private static XElement Sample(string date, string timeAndCharge)
        {
            string[] parts = timeAndCharge.Split('=');
            return new XElement("RsocInfo", new XAttribute("Date", date), new XAttribute("Time", parts[0] + ":00"), new XAttribute("Charge", parts[1]));
        }

        [Fact]
        public void WithSamplesFurtherApartThanAnHourTheChargeHistoryIsEmptyNotAnError()
        {
            // Where the battery history reads its interval: the base folder as the runner gives it, with the name
            // appended. Every two hours: fewer than one sample per hour.
            string configuration = AppDomain.CurrentDomain.BaseDirectory + "Configuration.xml";
            // The interval is given in milliseconds: 7200000 is 2 × 60 × 60 × 1000.
            File.WriteAllText(configuration, "<Configuration><RSOCCollectTimeInterval value=\"7200000\"/></Configuration>");
            new XDocument(new XElement("RootNode", new XElement("RSOC", new XElement("RsocInternal",
                Sample("2024/05/08", "04:00=80"), Sample("2024/05/08", "02:00=70"))))).Save(VCPathManager.RSOCLogFile);
            try
            {
                using (new Host(VCHostProcess.VCGUIConsole, "BatteryCheck"))
                {
                    Assert.Empty(AppCore.ApplicationService.GetInstanceOf<IBatteryInfo>().GetRSOCDataInfo(BatteryType.Internal));
                }
            }
            finally
            {
                // This is the same path MachineTest writes, so deleting it also removes the base
                // configuration; the next test's constructor writes it again.
                File.Delete(configuration);
            }
        }

        /// <summary>
        /// Hands the power-on collection the System log's events after the last collected record ("record event time type",
        /// newest first as WMI gives them; without WMI, here, the log's own queries find nothing more), lets it pair and
        /// save them, and returns the saved periods, one line each.
        /// </summary>
        private static IEnumerable<string> PairPowerOnTimes(string lastRecordNumber, params string[] events)
        {
            // The collector resumes after the last record number stored under the program's key,
            // so each call sets that number first.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Sony Corporation\PELVOVAN Care"))
            {
                key.SetValue("LastRecordNumber", lastRecordNumber);
            }
            var collection = new POTCollection();
            // AddItemToList and CalculateAndSave are private, and reflection calls them so the
            // test can supply events instead of reading the System log. Each event string is split
            // into record, event ID, time and an integer type.
            MethodInfo add = typeof(POTCollection).GetMethod("AddItemToList", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string e in events)
            {
                string[] f = e.Split(' ');
                add.Invoke(collection, new object[] { f[0], f[1], f[2], int.Parse(f[3]) });
            }
            typeof(POTCollection).GetMethod("CalculateAndSave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(collection, null);

            // Each saved TimeLength element becomes one line: its own attribute values, followed
            // by those of its child elements in document order, joined by spaces.
            return XDocument.Load(Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml")).Descendants("TimeLength").Select(t => string.Join(" ",
                new[] { t }.Concat(t.Elements()).SelectMany(n => n.Attributes()).Select(a => a.Value)));
        }

        /// <summary>
        /// In the first period, the boot at 08:00 and the shutdown at 18:00 span ten hours. The
        /// four suspend/resume pairs last 1:30, 0:15, 1:00 and 0:30, and ten hours less those 3:15
        /// gives the 6:45 in the second field. The second period runs from 07:00 to 09:00 the next
        /// day, 26 hours with no sleeps. The events are not given in record order.
        /// </summary>
        [Fact]
        public void PowerOnTimesArePairedFromTheEventLogAndSentAsMetrics()
        {
            // Shutdowns (13), boots (12), suspends (42, or 506 for connected standby) and resumes (1, or 507), with their types.
            Assert.Equal(new[]
            {
                "2024/05/01 08:00:00 06:45:00 01:30:00 00:15:00 08:30:00 00:30:00 01:00:00",
                "2024/05/02 07:00:00 26:00:00 00:00:00 00:00:00 26:00:00 00:00:00 00:00:00"
            }, PairPowerOnTimes("1000", "1012 13 2024-05-03T09:00:00 0", "1010 13 2024-05-01T18:00:00 0", "1011 12 2024-05-02T07:00:00 1",
                "1001 12 2024-05-01T08:00:00 1", "1008 6 2024-05-01T14:00:00 2", "1006 5 2024-05-01T12:00:00 2", "1004 7 2024-05-01T11:00:00 2",
                "1002 4 2024-05-01T09:00:00 2", "1009 6 2024-05-01T14:30:00 3", "1007 5 2024-05-01T13:00:00 3", "1005 7 2024-05-01T11:15:00 3",
                "1003 4 2024-05-01T10:30:00 3"));

            string times = Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml");
            // The -uploaddata command is published to the loaded plug-ins. The loop then waits up
            // to 100 × 100 ms, ten seconds, for TimeRemain.xml to be consumed, and leaving the
            // using block shuts the host down before the checks.
            using (new Host(VCHostProcess.MiteVelBackground, "CollectPOTData", "MetricsPhilatelist"))
            {
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-uploaddata" } });
                for (int i = 0; i < 100 && File.Exists(times); i++)
                {
                    Thread.Sleep(100);
                }
            }
            // The periods file is gone once its values reach the metrics store. The sent start,
            // awake and hibernate values match fields of the periods paired above.
            Assert.False(File.Exists(times));
            string sent = Stored("PELVOVAN Care");
            // Carriage returns are removed so the match against lines ending in \n holds whichever
            // line ending the store writes.
            Assert.Contains("\tCollectData\tStartUpDate\t2024/05/01 08:00:00\n", sent.Replace("\r", ""));
            Assert.Contains("\tCollectData\tAwakeTime\t26:00:00\n", sent.Replace("\r", ""));
            Assert.Contains("\tCollectData\tHibernateTime\t01:00:00\n", sent.Replace("\r", ""));
        }

        /// <summary>
        /// Record 999 is the boot, and 1000 and 1001 are the sleep and its resume. Ten hours from
        /// 08:00 to 18:00, less the one-hour sleep, gives the 09:00:00 field. Compared as text,
        /// "1000" would sort before "999".
        /// </summary>
        [Fact]
        public void ABootWhoseRecordNumbersGainADigitIsStillPairedWithItsSleep()
        {
            // A shutdown (13) and a boot (12) either side of record 1000, with a sleep (42, type 4) and its resume (1) in between.
            Assert.Equal(new[] { "2024/05/01 08:00:00 09:00:00 01:00:00 00:00:00 10:00:00 00:00:00 00:00:00" },
                PairPowerOnTimes("998", "1002 13 2024-05-01T18:00:00 0", "999 12 2024-05-01T08:00:00 1",
                    "1000 4 2024-05-01T09:00:00 2", "1001 4 2024-05-01T10:00:00 3"));
        }
    }
}
