using System;
using System.IO;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using Xunit;

namespace MetricsAndBattery.Tests
{
    public class ChargeHistoryLongIntervalTests : MachineTest
    {
        [Fact]
        public void WithSamplesFurtherApartThanAnHourTheChargeHistoryIsEmptyNotAnError()
        {
            // Where the battery history reads its interval: the base folder as the runner gives it, with the name
            // appended. Every two hours: fewer than one sample per hour.
            string configuration = AppDomain.CurrentDomain.BaseDirectory + "Configuration.xml";
            File.WriteAllText(configuration, "<Configuration><RSOCCollectTimeInterval value=\"7200000\"/></Configuration>");
            new XDocument(new XElement("RootNode", new XElement("RSOC", new XElement("RsocInternal",
                new XElement("RsocInfo", new XAttribute("Date", "2024/05/08"), new XAttribute("Time", "04:00:00"), new XAttribute("Charge", "80")),
                new XElement("RsocInfo", new XAttribute("Date", "2024/05/08"), new XAttribute("Time", "02:00:00"), new XAttribute("Charge", "70"))))))
                .Save(VCPathManager.RSOCLogFile);
            try
            {
                using (new Host(VCHostProcess.VCGUIConsole, "BatteryCheck"))
                {
                    Assert.Empty(AppCore.ApplicationService.GetInstanceOf<IBatteryInfo>().GetRSOCDataInfo(BatteryType.Internal));
                }
            }
            finally
            {
                File.Delete(configuration);
            }
        }
    }
}
