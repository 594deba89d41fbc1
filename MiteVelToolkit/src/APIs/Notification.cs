using System.Collections.Generic;

namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// Tells the user something through the tray's toasts; the notification plug-in exports it.
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// A toast about problems found; its action opens the page that shows them, at the first
        /// problem of itemsState.
        /// </summary>
        void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState,
            NotificationType type = NotificationType.MS_Toast, ToastDuration duration = ToastDuration.Long);
    }

    /// <summary>One problem a toast tells of.</summary>
    public class NotificationItemState
    {
        public string ProblemId { get; set; }
    }

    public enum NotificationType
    {
        MS_Toast
    }

    public enum ToastDuration
    {
        Long
    }
}
