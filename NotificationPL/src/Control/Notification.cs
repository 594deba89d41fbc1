/*
 * Toast kinds; the converters pick each toast's icon and accent colour from them.
 */
namespace NotificationPL.Control
{
    public enum Notification
    {
        Normal = 0,
        Information,
        Warning,
        Error,
        Shield,
        Help
    };
}
