namespace ContactAndSupportPL
{
    /// <summary>
    /// Holds the string keys, plug-in names and menu indexes shared across this plug-in; every
    /// member is a compile-time constant.
    /// </summary>
    internal class Constant
    {
        public const string CONTACT_AND_SUPPORT = "CONTACT_AND_SUPPORT";
        public const string ABOUT_PELVOVAN = "ABOUT_PELVOVAN";

        /// <summary>
        /// Plug-in names are compared as exact strings, so renaming one breaks any lookup that uses
        /// the old value.
        /// </summary>
        public const string PLUGIN_NAME_CONTACT       = "ContactAndSupport_Contact";
        public const string PLUGIN_NAME_ONTHEWEB      = "ContactAndSupport_OnTheWeb";
        public const string PLUGIN_NAME_MYVAIO        = "ContactAndSupport_Otherlink";
        public const string PLUGIN_NAME_MANUAL        = "ContactAndSupport_Manual";
        public const string PLUGIN_NAME_REGISTRATION  = "ContactAndSupport_Registration";
        public const string PLUGIN_NAME               = "ContactAndSupport";
        /// <summary>
        /// Name of the PELVOVANHub View plugin.
        /// </summary>

        public const string ABOUT_PLUGIN_NAME = "AboutPELVOVANHubView";

        /// <summary>
        /// Option keys for the three help-menu entries, which each show only when their link is
        /// non-empty.
        /// </summary>
        public const string OPT_ONLINE_TROUBLESHOOTING = "OnlineTroubleshootingHelp";
        public const string OPT_DOWNLOAD_SW_AND_DRIVERS = "DownloadSoftwareAndDrivers";
        public const string OPT_SUPPORT_WEBSITE = "SupportWebsite";

        /// <summary>
        /// Menu sort order indexes.
        /// </summary>
        public const int CONTACT_MENU_INDEX = 30;
        /// <summary>
        /// Lower index sorts first, so the PELVOVAN menu at 20 comes before the contact menu at 30.
        /// </summary>
        public const int PELVOVAN_MENU_INDEX    = 20;

    }
}
