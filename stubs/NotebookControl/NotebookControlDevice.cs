// Stand-in for the notebook's control driver (its battery facts, battery care function and the
// "SNCX" events it posts to a registered window), which the battery program's BL reads. There is no
// such device here: the battery the driver would report is described by the XML file that the
// setting NOTEBOOK_CONTROL_DEVICE (an environment variable) names:
//   <Device BatteryCareSupported="true" BatteryCareEnabled="false">
//     <Battery Type="Internal" Charge="83" FullChargeCapacity="41000" DesignCapacity="45000"
//              CycleCount="120" Health="OK" />
//   </Device>
// (Type Internal or External; Health OK, or anything else for a worn pack). Unset, or without the
// file, the driver reports no battery and no battery care function. It posts no event to the
// windows registered for them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NotebookControl
{
    public class BatteryPack
    {
        public string Type { get; set; }
        public double Charge { get; set; }
        public int FullChargeCapacity { get; set; }
        public int DesignCapacity { get; set; }
        public int CycleCount { get; set; }
        public string Health { get; set; }
    }

    public static class NotebookControlDevice
    {
        public static List<BatteryPack> GetBatteries()
        {
            XElement device = Load();
            if (device == null)
            {
                return new List<BatteryPack>();
            }
            return device.Elements("Battery").Select(b => new BatteryPack
            {
                Type = (string)b.Attribute("Type"),
                Charge = double.Parse((string)b.Attribute("Charge") ?? "0", CultureInfo.InvariantCulture),
                FullChargeCapacity = (int?)b.Attribute("FullChargeCapacity") ?? 0,
                DesignCapacity = (int?)b.Attribute("DesignCapacity") ?? 0,
                CycleCount = (int?)b.Attribute("CycleCount") ?? 0,
                Health = (string)b.Attribute("Health")
            }).ToList();
        }

        public static bool IsBatteryCareSupported()
        {
            XElement device = Load();
            return device != null && ((bool?)device.Attribute("BatteryCareSupported") ?? false);
        }

        public static bool IsBatteryCareEnabled()
        {
            XElement device = Load();
            return device != null && ((bool?)device.Attribute("BatteryCareEnabled") ?? false);
        }

        /// <summary>Asks the driver to post the given kinds of event to the window.</summary>
        public static void RegisterWindow(IntPtr window, uint eventTypes)
        {
        }

        public static void UnregisterWindow(IntPtr window)
        {
        }

        /// <summary>Starts the driver's events to the registered windows.</summary>
        public static void EnableEvents()
        {
        }

        /// <summary>Tells the driver that its platform event was taken.</summary>
        public static void AcknowledgeEvent()
        {
        }

        private static XElement Load()
        {
            string file = Environment.GetEnvironmentVariable("NOTEBOOK_CONTROL_DEVICE");
            try
            {
                return !string.IsNullOrEmpty(file) && File.Exists(file) ? XDocument.Load(file).Root : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
