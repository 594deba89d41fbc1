using System;
using System.Collections.Generic;
using MiteVelToolkit;
using MiteVelToolkit.APIs;

namespace NotificationAPI
{
    /// <summary>What the toast view calls back when the user acts on a toast.</summary>
    public interface INotificationBusiness
    {
        void ExecuteNotificationAction(string action);

        void ExecuteNotificationRestart();

        void LaunchControlPanelNotificationAreaIcons();

        /// <summary>The button the user chose, and whether not to be asked again.</summary>
        void NotifyActionResult(string result, bool NotShowAgain);
    }

    /// <summary>The toast view of the tray: builds the toasts and hands them to the tray.</summary>
    public interface INotificationPresentation
    {
        void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description);

        void NotifyUserRestartAsync(string notification);

        void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration);

        void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox);

        void SetSystemTrayIconAsync(SystemStateIcon iconState);

        void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior);

        void SetSystemTrayTooltipAsync(string tooltip);

        /// <summary>A toast about problems went by without the user opening it: its problems.</summary>
        event Action<List<NotificationItemState>> NotificationActionChanged;
    }

    /// <summary>The answer to a two-button question.</summary>
    public class NotificationActionResult
    {
        public string Result { get; set; }

        public bool NotShowAgain { get; set; }
    }
}
