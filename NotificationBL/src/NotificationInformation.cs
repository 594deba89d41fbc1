using System.Collections.Generic;
using MiteVelToolkit;
using MiteVelToolkit.APIs;

namespace NotificationBL
{
    /// <summary>
    /// A toast held back during the user's quiet time, to be shown once it is over: the call
    /// (NotificationAPI names the method) with its arguments.
    /// </summary>
    public class NotificationInformation
    {
        public string NotificationAPI { get; set; }

        public bool PelvovanGateFlag { get; set; }

        public string Notification { get; set; }

        public string Action { get; set; }

        public NotificationType Type { get; set; }

        public ToastDuration Duration { get; set; }

        public string Description { get; set; }

        public List<NotificationItemState> ItemsState { get; set; }

        /// <summary>Set once it is handed on to be shown.</summary>
        public bool Displayed { get; set; }
    }
}
