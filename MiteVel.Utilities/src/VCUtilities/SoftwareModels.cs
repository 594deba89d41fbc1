/*
 * Plain data holders for the software catalog, with no logic of their own: every property is a
 * settable auto-property with no checks or defaults, so each string starts as null and each bool
 * as false until something assigns it. SoftwareInformation gathers a release together with its
 * localized text, categories and learn file paths, while SoftwareNameSummary, SoftwareLearnFile
 * and SoftwareLocationInfo each mirror one row of their catalog table, and LearnCategory carries a
 * single category.
 */
namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// One release of a software item of the catalog: a row of SoftwareInformationTable, with its
    /// categories, localized name and learn files attached by the catalog's readers.
    /// </summary>
    public class SoftwareInformation
    {
        /// <summary>
        /// The identifiers are plain strings, so nothing here checks that they are set, well formed
        /// or unique.
        /// </summary>
        public string SMID { get; set; }
        public string ReleaseID { get; set; }
        public string OriginalReleaseID { get; set; }
        /// <summary>
        /// The sizes are kept as text, so an ordinal comparison puts "900" after "1000".
        /// </summary>
        public string InstalledSize { get; set; }
        public string PathToApplication { get; set; }
        /// <summary>
        /// Flags like this one read as false for any object where they were never assigned.
        /// </summary>
        public bool Uninstallable { get; set; }
        public string UninstallAppCommand { get; set; }
        public string UninstallRebootShutdown { get; set; }
        public string VersionCheckAfterInstallation { get; set; }
        public string TotalSize { get; set; }
        public string VerificationPath { get; set; }
        public string RebootSetting { get; set; }
        public string Vendor { get; set; }
        public bool Recoverable { get; set; }
        public string SetupFile { get; set; }
        public string CommandLineArguments { get; set; }
        public bool BasePlus { get; set; }
        public string InstallerType { get; set; }
        /// <summary>
        /// The install order is also kept as text, so an ordinal sort puts "10" before "9".
        /// </summary>
        public string InstallOrderIndex { get; set; }
        public string ModuleType { get; set; }
        public string Os { get; set; }
        public string PartId { get; set; }
        public string PartType { get; set; }
        public string PathToRelease { get; set; }
        public bool Temporary { get; set; }
        public string Icon { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// READFlag, UpdateFlag, HasUpdate and HasLearn are independent bools, and nothing here
        /// keeps them consistent with each other or with UpdateVersion.
        /// </summary>
        public bool READFlag { get; set; }
        public bool UpdateFlag { get; set; }
        public string UpdateVersion { get; set; }
        public string InstallOn { get; set; }
        public bool HasUpdate { get; set; }
        public bool HasLearn { get; set; }
        public string CustomerLabel { get; set; }
        public bool Reboot { get; set; }
        public bool HideForManageList { get; set; }
        public string ReleaseType { get; set; }
        /// <summary>
        /// There is one GUID per architecture, and either one can be null.
        /// </summary>
        public string GUIDx86 { get; set; }
        public string GUIDx64 { get; set; }

        /// <summary>The localized name and summary (SoftwareLocalization).</summary>
        public string Name { get; set; }
        public string Summary { get; set; }

        /// <summary>
        /// These arrays are null, not empty, until they are assigned, so a caller has to test for
        /// null before looping over them.
        /// </summary>
        public SoftwareCategory[] CategoryInfo { get; set; }
        /// <summary>
        /// MainCategory is likewise null until it is assigned.
        /// </summary>
        public LearnCategory MainCategory { get; set; }
        public LearnCategory[] SubCategoryArray { get; set; }

        /// <summary>The learn files of the item's language (SoftwareLearnFiles).</summary>
        public string PathLearnXML { get; set; }
        /// <summary>
        /// The learn paths are held as given and are not checked against the file system.
        /// </summary>
        public string PathLongDesCription { get; set; }
        public string PathBackgroundImage { get; set; }
        public string PathMovie { get; set; }
    }

    /// <summary>A release's name and summary in one language (SoftwareLocalization).</summary>
    public class SoftwareNameSummary
    {
        public string SMID { get; set; }
        public string ReleaseId { get; set; }
        /// <summary>
        /// Language picks which of an item's rows this object holds, so the same SMID can appear
        /// once for each language.
        /// </summary>
        public string Language { get; set; }
        public string Name { get; set; }
        public string Summary { get; set; }
    }

    /// <summary>The learn content of an item in one language (SoftwareLearnFiles).</summary>
    public class SoftwareLearnFile
    {
        public string SMID { get; set; }
        public string Operation { get; set; }
        public string Language { get; set; }
        public string PathLearnXML { get; set; }
        public string PathContent { get; set; }
        public string PathBackground { get; set; }
        public string PathMovie { get; set; }
    }

    /// <summary>A category's name in every language of the catalog (SoftwareCategoryLocalization).</summary>
    public class SoftwareLocationInfo
    {
        /// <summary>
        /// There is one property per language, so adding a language means adding a property here. A
        /// culture name such as en-US can't be used as a property name directly, which is why the
        /// hyphen appears as an underscore.
        /// </summary>
        public string SMID { get; set; }
        public string Categroyid { get; set; }
        public string cns_CN { get; set; }
        public string cnt_TW { get; set; }
        public string en_int { get; set; }
        public string fr_int { get; set; }
        public string ja_JP { get; set; }
        public string ko_KR { get; set; }
        public string de_DE { get; set; }
        public string En_GB { get; set; }
        public string es_ES { get; set; }
        public string fr_FR { get; set; }
        public string it_IT { get; set; }
        public string nl_NL { get; set; }
        public string ru_RU { get; set; }
        public string en_CA { get; set; }
        public string en_US { get; set; }
        public string es_lat { get; set; }
        public string fr_CA { get; set; }
        public string pt_BR { get; set; }
        /// <summary>
        /// These properties carry only a language code, with no region part.
        /// </summary>
        public string cs { get; set; }
        public string el { get; set; }
        public string hu { get; set; }
        public string pl { get; set; }
        public string sk { get; set; }
        public string th { get; set; }
        public string bg { get; set; }
        public string ro { get; set; }
        public string tr { get; set; }
    }

    /// <summary>A category as the learn pages show it: its id and localized name, for one item.</summary>
    public class LearnCategory
    {
        /// <summary>
        /// All three members are strings, and CategoryName is whatever text was assigned, with no
        /// lookup of its own.
        /// </summary>
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string SMID { get; set; }
    }
}
