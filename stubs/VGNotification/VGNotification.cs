// Stand-in for the client of the PELVOVAN Gate notification service, the maker's own message
// centre that can take a notification in place of the suite's toast. The service is not on this
// machine: a notification is configured as asked, but its registration is refused, so the suite
// shows its own toast, as it does wherever the service is not installed.
namespace MiteVelToolkit.VGNotification
{
    /// <summary>A notification as the service takes it.</summary>
    public struct ConfigNotification
    {
        public string Text;
        public string Action;
        public int Display;
        public int Closeable;
        public string Description;
        public string Icon;
    }

    public class VGNotification
    {
        public void InitialNotificationConfig(string text, string action, int display, int closeable, string description, string icon, ref ConfigNotification config)
        {
            config.Text = text;
            config.Action = action;
            config.Display = display;
            config.Closeable = closeable;
            config.Description = description;
            config.Icon = icon;
        }

        /// <summary>True when the service took the notification; it is not installed here.</summary>
        public bool RegisterNotification(string category, ConfigNotification config)
        {
            return false;
        }

        /// <summary>True when the service removed the category's notification; it is not installed here.</summary>
        public bool RemoveNotification(string category)
        {
            return false;
        }
    }
}
