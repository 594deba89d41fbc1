/*
 * Passes the battery program's window and event calls straight to the notebook control driver,
 * saves a charge sample through Collect, and keeps battery information in an XML log under the
 * program data folder, newest collection first. Add, DeleteLast and Lines each load the whole
 * file, and Add and DeleteLast save it back, so each call sees the result of the one before.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using NotebookControl;

namespace BatteryCheckBL
{
    /// <summary>
    /// What the battery program (BatteryModule.exe) runs: the driver's events for its window, the
    /// charge sample its "Collect" command takes on the tray's timer, and the battery information
    /// its "CollectBattInfo" command keeps.
    /// </summary>
    public partial class BattModuleInit
    {
        public void RegWnd(IntPtr hwnd, uint eventType)
        {
            NotebookControlDevice.RegisterWindow(hwnd, eventType);
        }

        public void UnRegWnd(IntPtr hwnd)
        {
            NotebookControlDevice.UnregisterWindow(hwnd);
        }

        public void EnableSNCXEvents()
        {
            NotebookControlDevice.EnableEvents();
        }

        /// <summary>Answers the driver's platform event.</summary>
        public void SetEvent()
        {
            NotebookControlDevice.AcknowledgeEvent();
        }

        /// <summary>Adds a sample of each battery's charge to the charge history, where the battery care function is supported.</summary>
        public bool Collect()
        {
            BatteryStatus status = new BatteryStatus();
            // Set to the number of batteries the driver listed, or 0 with none; the boolean
            // GetBatteryDriverNum returns is not used.
            int driverNum = 0;
            status.GetBatteryDriverNum(ref driverNum);
            // The && stops before SaveRSOC when battery care is unsupported, so no sample is saved
            // and Collect returns false.
            return status.IsSupportBCF()
                && new RsocDataCollect().SaveRSOC(status.GetEstimatedChargeRemaining(), driverNum, status.IsBatteryExist());
        }

        /// <summary>Keeps the batteries' information as of now, newest first.</summary>
        public void CollectBatteryInfo()
        {
            BatteryInfoLog.Add(new BatteryStatus());
        }

        /// <summary>Drops the newest collection.</summary>
        public void DeleteLastCollect()
        {
            BatteryInfoLog.DeleteLast();
        }
    }

    /// <summary>
    /// The collected battery information: &lt;BatteryInfo&gt;&lt;Collect Date Time&gt;&lt;Battery Type Charge
    /// FullChargeCapacity DesignCapacity CycleCount Health/&gt;..., newest first, at most
    /// MAXBATTINFONUM collections.
    /// </summary>
    internal static class BatteryInfoLog
    {
        /// <summary>
        /// A fixed culture keeps the date and time separators and the charge's decimal point the
        /// same under any regional settings, so Lines reads back uniform text.
        /// </summary>
        private static readonly CultureInfo Culture = new CultureInfo("en-US");

        private static string FilePath
        {
            get { return Path.Combine(VCPathManager.VCProgramDataPath, BattConstants.BATTINFOLOGFILE); }
        }

        public static void Add(BatteryStatus status)
        {
            Dictionary<MiteVelToolkit.HighPrivilegeCommonFunc.BatteryType, BatteryPack> batteries = status.Batteries();
            // With no battery the log file is neither read nor written.
            if (batteries.Count == 0)
            {
                return;
            }
            DateTime now = DateTime.Now;
            XDocument log = Load();
            // AddFirst places the new collection ahead of the older ones, which makes the first
            // Collect element the newest for DeleteLast.
            log.Root.AddFirst(new XElement("Collect",
                new XAttribute("Date", now.ToString("yyyy/MM/dd", Culture)),
                new XAttribute("Time", now.ToString("HH:mm:ss", Culture)),
                batteries.Select(b => new XElement("Battery",
                    new XAttribute("Type", b.Key == MiteVelToolkit.HighPrivilegeCommonFunc.BatteryType.External ? "External" : "Internal"),
                    new XAttribute("Charge", b.Value.Charge.ToString(Culture)),
                    new XAttribute("FullChargeCapacity", b.Value.FullChargeCapacity),
                    new XAttribute("DesignCapacity", b.Value.DesignCapacity),
                    new XAttribute("CycleCount", b.Value.CycleCount),
                    new XAttribute("Health", BatteryStatus.Health(b.Value))))));
            // Skip keeps the newest MAXBATTINFONUM collections. The rest are copied into a list
            // first, because removing nodes while Elements is still enumerating would disturb the
            // enumeration. When the log is one over the limit after AddFirst, only the oldest
            // collection goes.
            foreach (XElement old in log.Root.Elements("Collect").Skip(BattConstants.MAXBATTINFONUM).ToList())
            {
                old.Remove();
            }
            Save(log);
        }

        public static void DeleteLast()
        {
            XDocument log = Load();
            // The first Collect is the newest, and with an empty or missing log nothing is
            // written.
            XElement last = log.Root.Elements("Collect").FirstOrDefault();
            if (last != null)
            {
                last.Remove();
                Save(log);
            }
        }

        public static List<string> Lines()
        {
            // A missing attribute casts to null, which string.Join writes as an empty field.
            return Load().Root.Elements("Collect").SelectMany(c => c.Elements("Battery").Select(b => string.Join(",",
                (string)c.Attribute("Date") + " " + (string)c.Attribute("Time"), (string)b.Attribute("Type"), (string)b.Attribute("Charge"),
                (string)b.Attribute("FullChargeCapacity"), (string)b.Attribute("DesignCapacity"), (string)b.Attribute("CycleCount"),
                (string)b.Attribute("Health")))).ToList();
        }

        private static XDocument Load()
        {
            try
            {
                // A missing file and one that fails to parse both give a fresh BatteryInfo root,
                // so callers can use Root directly.
                if (File.Exists(FilePath))
                {
                    return XDocument.Load(FilePath);
                }
            }
            catch (Exception)
            {
                // A damaged log starts again.
            }
            return new XDocument(new XElement("BatteryInfo"));
        }

        private static void Save(XDocument log)
        {
            // Creates the folder if it is absent so the first save succeeds, and the file is then
            // overwritten whole.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            log.Save(FilePath);
        }
    }
}
