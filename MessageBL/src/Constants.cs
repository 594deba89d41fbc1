/*
 * String constants naming the plugin and related keys; HotTopics uses MESSAGE_FEATURE_NAME as the
 * section of its configuration lookup.
 */
namespace MessageBL
{
    class Constants
    {
        public const string PLUGIN_NAME = "MessageBL";
        public const string MITEVEL_SMID = "MiteVel";
        public const string GURULEARN = "GURULearn";
        public const string MESSAGE_FEATURE_NAME = "Message";
        public const string CHECKVUMESSAGES = "CheckVUMessages";
        public const string ENABLEHOTTOPICS = "EnableHotTopics";
    }
}
