using System.Collections.Generic;

namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// Tells the user something through the tray's toasts; the notification plug-in exports it.
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// A toast with the text; clicking it runs action (a command line switch such as
        /// "ViewHistory"). Nothing shows while pelvovanGatePriority is set.
        /// </summary>
        void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action,
            NotificationType type = NotificationType.MS_Toast, ToastDuration duration = ToastDuration.Long, string description = "");

        void SetSystemTrayIconAsync(SystemStateIcon iconState);

        void SetSystemTrayTooltipAsync(string tooltip);

        /// <summary>Animates the tray icon through the icon files, one every msStepTime.</summary>
        void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime = 250,
            TrayIconAnimationBehavior behavior = TrayIconAnimationBehavior.AnimateForever);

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

    /// <summary>
    /// The kind of a toast. The first six values are the toast control's styles
    /// (NotificationPL.Control.Notification), which the tray casts them to.
    /// </summary>
    public enum NotificationType
    {
        Normal = 0,
        Default = Normal,
        General = Normal,
        OnTime = Normal,
        Other = Normal,
        Information = 1,
        Warning = 2,
        AlertUser = Warning,
        Error = 3,
        Shield = 4,
        USERINTERRACTION = Shield,
        Help = 5,

        /// <summary>The suite's own toasts, shown unless the user turned pop-ups off.</summary>
        MS_Toast = 6,
        MS = MS_Toast,

        /// <summary>Toasts of a feature, shown even when pop-ups are off.</summary>
        MS_Toast_Feature = 7
    }

    /// <summary>How long a toast stays.</summary>
    public enum ToastDuration
    {
        NA,
        SHORT,
        Medium,
        Mid = Medium,
        _8Seconds,
        Long,
        Indefinite,
        Infinite = Indefinite,
        NEVER = Indefinite
    }

    /// <summary>How the tray icon runs through its animation frames.</summary>
    public enum TrayIconAnimationBehavior
    {
        ForwardLoop,
        AnimateForever = ForwardLoop,
        Continuous = ForwardLoop,
        RepeatFromStart = ForwardLoop,
        NORMAL = ForwardLoop,
        BackwardLoop,
        ForwardBackward,
        RepeatReverse = ForwardBackward,
        ForwardSingleLoop,
        StopAtStart = ForwardSingleLoop,
        ForwardSinglePlay,
        One = ForwardSinglePlay,
        StopAtEnd = ForwardSinglePlay,
        StopAtLast = ForwardSinglePlay
    }
}
