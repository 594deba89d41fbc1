/*
 * Collects usage metrics from the recovery tool's XML event logs once plugin loading completes,
 * then removes those logs. Initialize subscribes a handler to the plugin-loaded message. The
 * handler takes a named mutex, resolves the ProgramData folder and runs LogFiles over two log
 * folders, one after the other. LogFiles passes each XML file to LogFile and then deletes the
 * whole folder, so a successful run leaves nothing to report again. LogFile turns the version
 * element into one entry and each named event into another; GetArea, GetFunction, GetResult and
 * GetAction each map the event name on their own to one field, using fixed tables.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.APIs;
using System.IO;
using MiteVelToolkit.KnownPath;
using System.Xml;

namespace VCRescueMetricsBL
{
    /// <summary>
    /// MEF exports this class as IModuleInit, and the Shared creation policy makes a container hand
    /// out a single instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        #region IModuleInit Members

        public bool IsInitialized { get; set; }

        public bool IsPublished { get; set; }

        /// <summary>
        /// Marks the module initialized and not published, then only registers the handler; no log
        /// is read until a PluginLoadXME message arrives.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;
            IsPublished = false;

            // The handler is asked to run on the Main dispatch thread, and it runs once for each
            // PluginLoadXME message received; a repeat run finds the log folders already gone
            // unless an earlier delete failed.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(OnPluginsLoadedAndInitialized, DispatchThread.Main);
        }

        private static void OnPluginsLoadedAndInitialized(PluginLoadXME obj)
        {
            //Creates a Mutex to be shared within the framework.
            Mutex mtx = new Mutex(false, Constants.PLUGIN_NAME);

            // The mutex is named by the plugin constant and created unowned, so WaitOne blocks,
            // with no timeout, until no other holder of that name is inside this section; reading
            // and deleting the log folders is thus serialized across callers.
            mtx.WaitOne();

            // Resolved from the application service; the ProgramData known path is the base for
            // both log folders.
            KnownPathManager knownPath = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();

            //Get Log Data
            var sBaseDir = knownPath.GetKnownPath(KnownPathManager.PathEnum.ProgramData);

            // Path.Combine with an array joins the segments with the platform separator, giving a
            // path under ProgramData that ends in log\vilog.
            var strRecoPath = Path.Combine(new string[] { sBaseDir, "Sony Corporation", "PELVOVAN Care Rescue", "log", "vilog" });
            LogFiles(strRecoPath);

            // The second folder differs only in its last segment, vilog2, and is read and deleted
            // only after the first is finished.
            var strRecoPath64 = Path.Combine(new string[] { sBaseDir, "Sony Corporation", "PELVOVAN Care Rescue", "log", "vilog2" });
            LogFiles(strRecoPath64);

            // Released only after both folders are logged and deleted, so the next holder never
            // meets a folder that is half processed.
            mtx.ReleaseMutex();
        }

        /// <summary>
        /// Reads and then deletes one log folder; a missing folder does nothing. Only *.xml files
        /// directly in the folder are read, since GetFiles without a SearchOption does not descend,
        /// but the delete below is recursive and removes every file and subfolder.
        /// </summary>
        private static void LogFiles(string logPath)
        {
            // Any exception, whether from listing or from parsing one file, ends the loop and is
            // swallowed, so later files in that folder are not logged; deletion below still runs
            // because it has its own try.
            try
            {
                if (Directory.Exists(logPath))
                {
                    foreach (var fileName in Directory.GetFiles(logPath, "*.xml"))
                    {
                        LogFile(fileName);
                    }
                }
            }
            catch (Exception) { }

            // Kept separate so deletion is attempted even when reading failed; if the delete
            // throws, the exception is swallowed and the folder stays, to be read again on a later
            // run.
            try
            {
                // Recursively delete the folder.
                if (Directory.Exists(logPath))
                {
                    Directory.Delete(logPath, true);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Parses one file and logs an entry for the top-level version element and for each child
        /// of an event element whose first attribute is name; other top-level elements are ignored.
        /// Load and parse errors propagate to LogFiles.
        /// </summary>
        private static void LogFile(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(fileName);
            XmlElement root = doc.DocumentElement;

            // Guards against a document that has no root element.
            if (root == null)
                return;

            foreach (XmlNode child in root.ChildNodes)
            {
                // Matching uses the exact, case-sensitive element name.
                switch (child.Name)
                {
                    case "version":
                        // A version entry carries only Area "Version" and the element's text as
                        // Function; Result and Action are left unset.
                        VCRescueMetricsEntry entryVersion = new VCRescueMetricsEntry();
                        entryVersion.Area = "Version";
                        entryVersion.Function = child.InnerText;
                        MetricsController.LogItem(entryVersion, false);
                        break;

                    case "event":
                        foreach (XmlNode node in child.ChildNodes)
                        {
                            // Only the first attribute is checked, and it must be called name,
                            // matched case-insensitively. A node whose name attribute comes second
                            // is skipped, and so are text and comment nodes, whose Attributes is
                            // null.
                            if ((node.Attributes != null)
                                && (node.Attributes.Count > 0)
                                && (node.Attributes[0].Name.Equals("name", StringComparison.OrdinalIgnoreCase)))
                            {
                                VCRescueMetricsEntry entry = new VCRescueMetricsEntry();
                                // An attribute's InnerText is its value; it keys all four lookups
                                // below, each a case-sensitive switch.
                                var name = node.Attributes[0].InnerText;

                                // For example, rescue_bd-once yields Area RescueData, Function
                                // DestinationSelected, Result Click and Action BD_R. A name absent
                                // from every table yields four empty strings and is still logged.
                                entry.Area = GetArea(name);
                                entry.Function = GetFunction(name);
                                entry.Result = GetResult(name);
                                entry.Action = GetAction(name);

                                // One entry is logged per qualifying node, in document order;
                                // repeated names give repeated entries, since nothing is
                                // deduplicated.
                                MetricsController.LogItem(entry, false);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Classifies the event as Click or Start, and any other name returns an empty string. Each
        /// of the 40 names known to GetArea falls in exactly one group: 31 are Click and 9 are
        /// Start.
        /// </summary>
        private static string GetResult(string name)
        {
            string eventFunction = string.Empty;

            switch (name)
            {
                //Click
                case "rescue_bd-once":
                case "rescue_bddl-once":
                case "rescue_bd-rb":
                case "rescue_bddl-rb":
                case "rescue_bddl-rnb":
                case "rescue_bd-rnb":
                case "vcr_ar_custom_c_d":
                case "vcr_ar_custom_c_d_without_recovery_area":
                case "rescue_installdriver":
                case "rescue_dvd-once":
                case "rescue_dvddl-once":
                case "rescue_dvd-rb":
                case "rescue_dvd-rnb":
                case "vcr_ar_factorycondition":
                case "rescue_deletefiles":
                case "rescue_harddisk":
                case "vcr_ar_no_recovery_area":
                case "vcr_ar_restore_c":
                case "vcr_recovery_vcr24":
                case "vcr_recovery_vcr25":
                case "vcr_contactsony_click":
                case "vcr_help_click_t0100":
                case "vcr_help_click_t0200":
                case "vcr_help_click_t0400":
                case "vcr_help_click_t0500":
                case "vcr_help_click_t0600":
                case "vcr_help_click_t0900":
                case "vcr_help_click_t1000":
                case "vcr_help_click_t1100":
                case "vcr_help_click_t1200":
                case "vcr_help_click_t1300":
                    eventFunction = "Click";
                    break;

                //Start
                case "vcr_recovery_recovery":
                case "vcr_launch_recovery_area":
                case "vcr_launch_recovery_media":
                case "vcr_checkallsoftware_recovery":
                case "vcr_nocheckallsoftware_recovery":
                case "vcr_recovery_normal":
                case "vcr_recovery_rescued":
                case "vcr_recovery_without_entering_rescue":
                case "vcr_recovery_entering_rescue":
                    eventFunction = "Start";
                    break;

                default:
                    break;
            }
            return eventFunction;
        }

        /// <summary>
        /// Gives the specific choice made within the event. The ten help clicks and
        /// vcr_contactsony_click have no case here, so their Action is empty. For example,
        /// vcr_recovery_entering_rescue gives TriedButSkipped, while
        /// vcr_recovery_without_entering_rescue gives Skipped.
        /// </summary>
        private static string GetAction(string name)
        {
            string eventAction = string.Empty;

            switch (name)
            {
                case "vcr_recovery_recovery":
                    eventAction = "Advanced";
                    break;

                case "rescue_bd-once":
                    eventAction = "BD_R";
                    break;

                case "rescue_bddl-once":
                    eventAction = "BD_R_DL";
                    break;

                case "rescue_bd-rb":
                    eventAction = "BD_RW_BLANK";
                    break;

                case "rescue_bddl-rb":
                    eventAction = "BD_RW_DL_BLANK";
                    break;

                case "rescue_bddl-rnb":
                    eventAction = "BD_RW_DL_USED";
                    break;

                case "rescue_bd-rnb":
                    eventAction = "BD_RW_USED";
                    break;

                case "vcr_ar_custom_c_d":
                    eventAction = "C_D_Drive";
                    break;

                case "vcr_ar_custom_c_d_without_recovery_area":
                    eventAction = "C_D_Drive_Shrink";
                    break;

                case "rescue_installdriver":
                    eventAction = "DriverInstallation";
                    break;

                case "rescue_dvd-once":
                    eventAction = "DVD_R";
                    break;

                case "rescue_dvddl-once":
                    eventAction = "DVD_R_DL";
                    break;

                case "rescue_dvd-rb":
                    eventAction = "DVD_RW_BLANK";
                    break;

                case "rescue_dvd-rnb":
                    eventAction = "DVD_RW_USED";
                    break;

                case "vcr_ar_factorycondition":
                    eventAction = "FactoryCondition";
                    break;

                case "rescue_deletefiles":
                    eventAction = "FileDeletion";
                    break;

                case "vcr_launch_recovery_area":
                    eventAction = "FromRcvArea";
                    break;

                case "vcr_launch_recovery_media":
                    eventAction = "FromRcvMedia";
                    break;

                case "rescue_harddisk":
                    eventAction = "HDD";
                    break;

                case "vcr_checkallsoftware_recovery":
                    eventAction = "InstallAllSoftware";
                    break;

                case "vcr_nocheckallsoftware_recovery":
                    eventAction = "InstallMinimumSoftware";
                    break;

                case "vcr_ar_no_recovery_area":
                    eventAction = "NoRecoveryArea";
                    break;

                case "vcr_recovery_normal":
                    eventAction = "Normal";
                    break;

                case "vcr_recovery_rescued":
                    eventAction = "Rescued";
                    break;

                case "vcr_ar_restore_c":
                    eventAction = "Restore_C";
                    break;

                case "vcr_recovery_without_entering_rescue":
                    eventAction = "Skipped";
                    break;

                case "vcr_recovery_entering_rescue":
                    eventAction = "TriedButSkipped";
                    break;

                case "vcr_recovery_vcr24":
                    eventAction = "VCR24";
                    break;

                case "vcr_recovery_vcr25":
                    eventAction = "VCR25";
                    break;
            }

            return eventAction;
        }

        /// <summary>
        /// Groups names into a function within their area. Each help click maps to its own code,
        /// the suffix of its name (vcr_help_click_t0400 gives t0400), so Function tells apart which
        /// help item was clicked.
        /// </summary>
        private static string GetFunction(string name)
        {
            string eventFunction = string.Empty;

            switch (name)
            {
                case "rescue_bddl-once":
                case "rescue_bddl-rb":
                case "rescue_bddl-rnb":
                case "rescue_bd-once":
                case "rescue_bd-rb":
                case "rescue_bd-rnb":
                case "rescue_dvddl-once":
                case "rescue_dvd-once":
                case "rescue_dvd-rb":
                case "rescue_dvd-rnb":
                case "rescue_harddisk":
                case "rescue_installdriver":
                case "rescue_deletefiles":
                    eventFunction = "DestinationSelected";
                    break;

                case "vcr_recovery_normal":
                case "vcr_recovery_recovery":
                    eventFunction = "NormalOrAdvanced";
                    break;

                case "vcr_recovery_rescued":
                case "vcr_recovery_entering_rescue":
                case "vcr_recovery_without_entering_rescue":
                    eventFunction = "RescueStatus";
                    break;

                case "vcr_ar_factorycondition":
                case "vcr_ar_no_recovery_area":
                case "vcr_ar_custom_c_d":
                case "vcr_ar_custom_c_d_without_recovery_area":
                case "vcr_ar_restore_c":
                    eventFunction = "AdvancedRecovery";
                    break;

                // Both names share Function Generic and Area Recovery; only Action (VCR24 or
                // VCR25) tells them apart.
                case "vcr_recovery_vcr24":
                case "vcr_recovery_vcr25":
                    eventFunction = "Generic";
                    break;

                case "vcr_launch_recovery_area":
                case "vcr_launch_recovery_media":
                    eventFunction = "Launch";
                    break;

                case "vcr_checkallsoftware_recovery":
                case "vcr_nocheckallsoftware_recovery":
                    eventFunction = "Install";
                    break;

                case "vcr_help_click_t0100":
                    eventFunction = "t0100";
                    break;
                case "vcr_help_click_t0200":
                    eventFunction = "t0200";
                    break;
                case "vcr_help_click_t0400":
                    eventFunction = "t0400";
                    break;
                case "vcr_help_click_t0500":
                    eventFunction = "t0500";
                    break;
                case "vcr_help_click_t0600":
                    eventFunction = "t0600";
                    break;
                case "vcr_help_click_t0900":
                    eventFunction = "t0900";
                    break;
                case "vcr_help_click_t1000":
                    eventFunction = "t1000";
                    break;
                case "vcr_help_click_t1100":
                    eventFunction = "t1100";
                    break;
                case "vcr_help_click_t1200":
                    eventFunction = "t1200";
                    break;
                case "vcr_help_click_t1300":
                    eventFunction = "t1300";
                    break;
                case "vcr_contactsony_click":
                    eventFunction = "ContactSony";
                    break;
            }

            return eventFunction;
        }

        /// <summary>
        /// Top-level category of the event: Recovery for the vcr_recovery_, vcr_ar_ and vcr_launch_
        /// names and the two software-install choices, Help for the help clicks, RescueData for the
        /// listed rescue_ names and Generic for the contact click. Unknown names get an empty Area.
        /// </summary>
        private static string GetArea(string name)
        {
            string eventArea = string.Empty;

            switch (name)
            {
                case "vcr_recovery_normal":
                case "vcr_recovery_recovery":
                case "vcr_recovery_rescued":
                case "vcr_recovery_entering_rescue":
                case "vcr_recovery_without_entering_rescue":
                case "vcr_ar_factorycondition":
                case "vcr_ar_no_recovery_area":
                case "vcr_ar_custom_c_d":
                case "vcr_ar_custom_c_d_without_recovery_area":
                case "vcr_ar_restore_c":
                case "vcr_recovery_vcr24":
                case "vcr_recovery_vcr25":
                case "vcr_launch_recovery_area":
                case "vcr_launch_recovery_media":
                case "vcr_checkallsoftware_recovery":
                case "vcr_nocheckallsoftware_recovery":
                    eventArea = "Recovery";
                    break;

                case "vcr_help_click_t0100":
                case "vcr_help_click_t0200":
                case "vcr_help_click_t0400":
                case "vcr_help_click_t0500":
                case "vcr_help_click_t0600":
                case "vcr_help_click_t0900":
                case "vcr_help_click_t1000":
                case "vcr_help_click_t1100":
                case "vcr_help_click_t1200":
                case "vcr_help_click_t1300":
                    eventArea = "Help";
                    break;

                case "rescue_bddl-once":
                case "rescue_bddl-rb":
                case "rescue_bddl-rnb":
                case "rescue_bd-once":
                case "rescue_bd-rb":
                case "rescue_bd-rnb":
                case "rescue_dvddl-once":
                case "rescue_dvd-once":
                case "rescue_dvd-rb":
                case "rescue_dvd-rnb":
                case "rescue_harddisk":
                case "rescue_installdriver":
                case "rescue_deletefiles":
                    eventArea = "RescueData";
                    break;

                case "vcr_contactsony_click":
                    eventArea = "Generic";
                    break;
            }

            return eventArea;
        }

        public void ConfigureLocalization()
        {
        }
        #endregion
    }

    /// <summary>
    /// Entry type for every record this module logs. The overridden ApplicationID returns one fixed
    /// identifier, so all entries, version and event alike and from both folders, are attributed to
    /// the same application.
    /// </summary>
    public class VCRescueMetricsEntry : BaseMetricEntry
    {
        public override string ApplicationID
        {
            get
            {
                return "PELVOVAN Care Rescue";
            }
        }
    }
}
