using System.Windows;

namespace MiteVelToolkit.APIs.Notification
{
    /// <summary>
    /// The program that owns the tray icon and shows the toasts (the tray's main view model);
    /// the toast view (NotificationPL) hands it the toasts it builds, which it also controls.
    /// </summary>
    public interface INotificationHost : IToastController
    {
        /// <summary>The toast that shows, or showed last.</summary>
        UIElement ToastContent { get; set; }

        /// <summary>Shows the toast once the one before it has closed, one at a time.</summary>
        void DisplayToast(UIElement toast, ToastDuration duration);

        /// <summary>icon is a System.Drawing.Icon.</summary>
        void SetIcon(SystemStateIcon iconState, object icon);

        /// <summary>icons are System.Drawing.Icons, shown one every msStepTime.</summary>
        void SetIconAnimation(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior);

        void SetTooltip(string tooltip);

        /// <summary>Raised when a toast closes because its time ran out (OnClose).</summary>
        event NotificationActionChangedDelegate NotificationActionChanged;
    }

    /// <summary>What the toast control asks of the window it shows in.</summary>
    public interface IToastController
    {
        /// <summary>Keeps the toast up while the pointer is over it.</summary>
        void StopToastAnimation();

        /// <summary>Lets the toast go some seconds after the pointer left.</summary>
        void RestartToastAnimation();

        /// <summary>The user closed the toast: the next one may show.</summary>
        void ToastClosed();
    }

    /// <summary>What ended a toast.</summary>
    public enum ActionTriggerType
    {
        OnClose
    }

    public delegate void NotificationActionChangedDelegate(ActionTriggerType trigger);
}
