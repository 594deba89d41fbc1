/*
 * Holds shared string constants for the LearnBL module: locale codes in language_REGION form, some
 * alternate and bare language codes, a relative default icon path, the plugin name, key names such
 * as SMID and HelpLocation, and the two Program Files folder names.
 */
namespace LearnBL
{
    internal class Constants
    {
        public const string ZH_CN = "zh_CN";
        public const string ZH_TW = "zh_TW";
        public const string ES_MX = "es_MX";
        public const string CS_CZ = "cs_CZ";
        public const string EL_GR = "el_GR";
        public const string HU_HU = "hu_HU";
        public const string PL_PL = "pl_PL";
        public const string SK_SK = "sk_SK";
        public const string TH_TH = "th_TH";
        public const string EN_US = "en_US";
        public const string FR_FR = "fr_FR";
        public const string ES_ES = "es_ES";
        public const string CNS_CN = "cns_CN";
        public const string CNT_TW = "cnt_TW";
        /// <summary>
        /// This value has a lowercase suffix, unlike the entries above, so any case-sensitive
        /// comparison must use exactly this text.
        /// </summary>
        public const string ES_LAT = "es_lat";
        public const string CS = "cs";
        public const string EL = "el";
        public const string HU = "hu";
        public const string PL = "pl";
        public const string SK = "sk";
        public const string TH = "th";
        public const string TR = "tr";
        public const string BG = "bg";
        public const string RO = "ro";
        /// <summary>
        /// This is a relative path with a backslash separator, so it names a file only after it is
        /// joined to a base folder.
        /// </summary>
        public const string DEFAULT_ICON_FILE_NAME = "Icon\\Default_ico.png";
        public const string PLUGIN_NAME = "LearnBL";

        public const string LANGREGION = "LangRegion";
        public const string LEARNITEM = "LearnItem";
        /// <summary>
        /// This has the same text as the attribute that ParseLearnInstallerLog reads from each
        /// ChangeItem node, although that parser uses its own literal.
        /// </summary>
        public const string SMID = "SMID";
        public const string HELPLOCATION = "HelpLocation";
        /// <summary>
        /// These are folder names, not full paths, and the x86 name begins with PROGRAMFILES, so a
        /// substring test for PROGRAMFILES also matches PROGRAMFILESX.
        /// </summary>
        public const string PROGRAMFILES = "Program Files";
        public const string PROGRAMFILESX = "Program Files (x86)";
    }
}
