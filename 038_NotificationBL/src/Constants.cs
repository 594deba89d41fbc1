/*
 * Names the plugin under which the notification WCF host is registered.
 */
namespace NotificationBL
{
    internal class Constants
    {
        public const string PLUGIN_NAME = "Notification";
    }
}
