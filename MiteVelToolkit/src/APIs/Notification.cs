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
        /// "ViewHistory"). With pelvovanGatePriority the PELVOVAN Gate is offered the message
        /// first, and the toast shows only when the Gate does not take it.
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
    /// (NotificationPL.Control.Notification), which the toast view casts them to.
    /// </summary>
    public enum NotificationType
    {
        Normal = 0,
        Default = Normal,
        General = Normal,
        OnTime = Normal,
        Other = Normal,

        /// <summary>The suite's own toasts; held back while the user is in quiet time.</summary>
        MS_Toast = Normal,
        MS = MS_Toast,
        Information = 1,
        Warning = 2,
        AlertUser = Warning,
        Error = 3,
        Shield = 4,
        USERINTERRACTION = Shield,
        Help = 5,

        /// <summary>Toasts of a feature, shown even in quiet time (in the Normal style).</summary>
        MS_Toast_Feature = 6
    }

    /// <summary>How long a toast stays: its value is the number of seconds.</summary>
    public enum ToastDuration
    {
        /// <summary>Never closes by itself; the user closes it.</summary>
        Infinite = 0,
        Indefinite = Infinite,
        NEVER = Infinite,
        SHORT = 5,
        Medium = 7,
        Mid = Medium,
        _8Seconds = 8,
        Long = 10,
        NA = Long
    }

    /// <summary>
    /// How the tray icon runs through its animation frames. The older names (028's tray) are
    /// aliases of the steps that do the same.
    /// </summary>
    public enum TrayIconAnimationBehavior
    {
        /// <summary>Frame after frame, from the first again after the last.</summary>
        ForwardLoop,
        AnimateForever = ForwardLoop,
        Continuous = ForwardLoop,
        RepeatFromStart = ForwardLoop,
        NORMAL = ForwardLoop,

        /// <summary>Frame before frame, from the last again after the first.</summary>
        BackwardLoop,
        RepeatReverse = BackwardLoop,

        /// <summary>Forward to the last frame and back, over and over.</summary>
        ForwardBackward,
        StopAtStart = ForwardBackward,

        /// <summary>Forward once, stopping back at the first frame.</summary>
        ForwardSingleLoop,
        StopAtEnd = ForwardSingleLoop,

        /// <summary>Forward once, stopping at the last frame.</summary>
        ForwardSinglePlay,
        One = ForwardSinglePlay,
        StopAtLast = ForwardSinglePlay
    }
}
