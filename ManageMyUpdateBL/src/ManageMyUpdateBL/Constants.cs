/*
 * Shared constants for this plugin: integer result codes, the plugin name used as the key when
 * subscribing for queries and registering WCF hosts, and fixed string names for a status file, an
 * event and prompts.
 */
namespace ManageMyUpdateBL
{
    internal class Constants
    {
        /// <summary>
        /// The result codes skip 10 to 15, so a range check from RETURN_OK to RETURN_CANCELDOWNLOAD
        /// would also admit values that have no name here.
        /// </summary>
        public const int RETURN_OK = 5;
        public const int RETURN_FAIL = 6;
        public const int RETURN_INTERNETNOTAVAILABLE = 7;
        public const int RETURN_ACCESSINTERNETTIMEOUT = 8;
        public const int RETURN_VAIOUPDATEBUSY = 9;

        public const int RETURN_SELFPATCHUPDATING = 16;
        public const int RETURN_CANCELDOWNLOAD = 17;

        public const string PLUGIN_NAME = "ManageMyUpdateBL";

        public const string MITEVEL_SMID = "MiteVel";

        public const string VAU_UPDATE_STATUS_FILENAME = "UpdateStatus.csv";
        public const string VC_CHECKING_SELF_UPDATE = "CheckingUpdateStateEvent";
        public const string PROMPT_RESTART_SHUTDOWN = "PromptRestart";
        public const string PROMPT_RESTART_SHUTDOWN_AFTERUPDATE = "RestartOrShutDownPrompt";
        public const string VAU_RUNNING = "VAU";
    }
}
