namespace NetworkDiagnosticsBL
{
    class Constants
    {
        /// <summary>
        /// the plugin name
        /// </summary>
        public const string PLUGIN_NAME = "ND";

        /// <summary>
        /// event to determine whether WCF is ready
        /// </summary>
        public const string EVENT_VCAGENT_ND_WCF_READY = "Global\\VCAgent_ND_WCF_Ready";
    }
}
