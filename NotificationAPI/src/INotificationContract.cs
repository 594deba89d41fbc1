using System.Collections.Generic;
using System.ServiceModel;

namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// The notification service of the tray: every other process hands it its toasts, tray icon
    /// states and user questions; the answers come back through INotificationCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(INotificationCallback))]
    public interface INotificationContract
    {
        [OperationContract]
        void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description);

        [OperationContract]
        void NotifyUserRestartAsync(string notification);

        [OperationContract]
        void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration);

        /// <summary>Two-button question; the chosen button's text comes back by OnUserActionSelectedCallback.</summary>
        [OperationContract]
        void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox);

        /// <summary>What a click on a toast does: starts the shell with the action's switch.</summary>
        [OperationContract]
        void ExecuteNotificationAction(string action);

        [OperationContract]
        void ExecuteNotificationRestart();

        [OperationContract]
        void SetSystemTrayIconAsync(SystemStateIcon iconState);

        [OperationContract]
        void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior);

        [OperationContract]
        void SetSystemTrayTooltipAsync(string tooltip);

        [OperationContract]
        void LaunchControlPanelNotificationAreaIcons();
    }

    /// <summary>The user's answers, sent back to the process that asked.</summary>
    public interface INotificationCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnUserActionSelectedCallback(string result, bool NotShowAgain);

        /// <summary>The problems of a toast that went by without the user opening it.</summary>
        [OperationContract(IsOneWay = true)]
        void OnUserActionCallback(List<NotificationItemState> itemsState);
    }
}
