using System;
using System.IO;
using MiteVelToolkit.App;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// The folders and files of the suite. Folders that callers append names to end with a
    /// separator; HotTopicFolderPath and IntelDataFolderPath don't, because their callers add one.
    /// The data folder is %ProgramData%\Sony Corporation\PELVOVAN Care (where the tray moves the
    /// settings to), the program folder is where the suite's programs run.
    /// </summary>
    public static class VCPathManager
    {
        private const string MAKER_FOLDER = "Sony Corporation";
        private const string PRODUCT_FOLDER = "PELVOVAN Care";
        private static readonly string Separator = Path.DirectorySeparatorChar.ToString();

        /// <summary>The suite's data: %ProgramData%\Sony Corporation\PELVOVAN Care\.</summary>
        public static string VCProgramDataPath
        {
            get
            {
                string programData = Environment.GetEnvironmentVariable("ProgramData");
                if (string.IsNullOrEmpty(programData))
                {
                    programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                return Path.Combine(programData, MAKER_FOLDER, PRODUCT_FOLDER) + Separator;
            }
        }

        /// <summary>The folder the suite's programs and plug-ins are installed in.</summary>
        public static string VCProgramFilesPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Separator; }
        }

        /// <summary>The language folders, one per region and culture, such as US\en-US, under Contact\langregion.</summary>
        public static string LangRegionFolderPath
        {
            get { return Path.Combine(VCProgramFilesPath, "Contact", "langregion") + Separator; }
        }

        /// <summary>The root under which Contact\langregion\&lt;region&gt;\&lt;culture&gt;\Contacts.xml lies.</summary>
        public static string ContactXmlFilePath
        {
            get { return VCProgramFilesPath; }
        }

        public static string ContactsXSDFilePath
        {
            get { return Path.Combine(VCProgramFilesPath, "Contacts.xsd"); }
        }

        /// <summary>The launcher batch, shipped encrypted (see FileSecurityManager).</summary>
        public static string LaunchProcessBatPath
        {
            get { return Path.Combine(VCProgramFilesPath, "LaunchProcess.bat"); }
        }

        /// <summary>Its presence selects the older recovery programs on Windows 8.1 and later.</summary>
        public static string LegacyFlagFile
        {
            get { return Path.Combine(VCProgramFilesPath, "Legacy.flg"); }
        }

        /// <summary>The battery page template that OneClickCare fills in as LocalPageTemp.</summary>
        public static string LocalPage
        {
            get { return Path.Combine(VCProgramFilesPath, "LocalPage.html"); }
        }

        public static string LocalPageTemp
        {
            get { return Path.Combine(VCProgramDataPath, "LocalPageTemp.html"); }
        }

        /// <summary>The list of video cards that need the graphics update, shipped encrypted.</summary>
        public static string GraphicUpdateFilePath
        {
            get { return Path.Combine(VCProgramFilesPath, "GraphicUpdate.xml"); }
        }

        public static string SelfHealFolderPath
        {
            get { return Path.Combine(VCProgramDataPath, "SelfHeal") + Separator; }
        }

        /// <summary>The history of installed patches.</summary>
        public static string AllSelfhealReportFilePath
        {
            get { return Path.Combine(SelfHealFolderPath, "AllSelfHealReport.xml"); }
        }

        /// <summary>The downloaded patch catalog, in SelfHealFolderPath.</summary>
        public static string VUUpdateFilePath
        {
            get { return Path.Combine(SelfHealFolderPath, "SelfHealUpdate.xml"); }
        }

        public static string HotTopicFolderPath
        {
            get { return Path.Combine(VCProgramDataPath, "HotTopics"); }
        }

        /// <summary>The downloaded hot topics, kept encrypted.</summary>
        public static string hottopicsFilePath
        {
            get { return Path.Combine(HotTopicFolderPath, "hottopics.xml"); }
        }

        public static string ReportFolderPath
        {
            get { return Path.Combine(VCProgramDataPath, "Report") + Separator; }
        }

        public static string HtmlReportFolderPath
        {
            get { return Path.Combine(VCProgramDataPath, "HtmlReport") + Separator; }
        }

        public static string HddDiagnosticsReportFolderPath
        {
            get { return Path.Combine(VCProgramDataPath, "HDDReport") + Separator; }
        }

        /// <summary>The power collector's data; its reports are in UpldReports below it.</summary>
        public static string IntelDataFolderPath
        {
            get { return Path.Combine(VCProgramDataPath, "IntelData"); }
        }

        public static string RSOCLogFile
        {
            get { return Path.Combine(VCProgramDataPath, "RSOCLog.xml"); }
        }

        public static string MetricsFilePath
        {
            get { return Path.Combine(VCProgramDataPath, "Metrics.dat"); }
        }

        /// <summary>
        /// Where the patch catalogs of each region are downloaded from (the model's name and ".xml"
        /// are appended). The placeholders are replaced by the settings of section "SelfHeal" in
        /// Configuration.xml beside the program.
        /// </summary>
        public static string urlOfSelfHealInVOU
        {
            get { return SelfHealUrl("urlOfSelfHealInVOU", "VOU"); }
        }

        public static string urlOfSelfHealInVOAP
        {
            get { return SelfHealUrl("urlOfSelfHealInVOAP", "VOAP"); }
        }

        public static string urlOfSelfHealInVOJ
        {
            get { return SelfHealUrl("urlOfSelfHealInVOJ", "VOJ"); }
        }

        public static string urlOfSelfHealInVOE
        {
            get { return SelfHealUrl("urlOfSelfHealInVOE", "VOE"); }
        }

        public static string urlOfSelfHealInVOC
        {
            get { return SelfHealUrl("urlOfSelfHealInVOC", "VOC"); }
        }

        private static string SelfHealUrl(string key, string region)
        {
            return new ConfigManager().GetConfig("SelfHeal", key, "http://downloads.example/selfheal/" + region + "/");
        }
    }
}
