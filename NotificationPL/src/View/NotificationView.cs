/*
 * Connects the notification business layer to the tray host. It is exported through MEF as one
 * shared instance and imports an optional host, a required business layer and a localization
 * service. Each notify method builds a NotificationControl, wires its tool, body and button
 * callbacks back to business-layer calls, and hands it to the host. The tray methods turn icon
 * states and file names into Icon objects for the host. Once imports are satisfied, it subscribes
 * to the host's action event and re-raises the problem list a toast carries in its Tag as
 * NotificationActionChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.ComponentModel.Composition;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.APIs.Notification;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using NotificationPL.Control;
using NotificationAPI;
using MiteVelToolkit.App.AppCore;

namespace NotificationPL.View
{
    /// <summary>
    /// The shared policy gives one instance per container, so every caller's newest toast
    /// overwrites _toast.
    /// </summary>
    [Export(typeof(INotificationPresentation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NotificationView : INotificationPresentation, INotificationContract, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// AllowDefault leaves _host null when nothing exports a host; toasts are then still built
        /// but never displayed.
        /// </summary>
        [Import(AllowDefault = true)]
        private INotificationHost _host;

        /// <summary>
        /// Required import, though most calls through it still check for null first.
        /// </summary>
        [Import]
        private INotificationBusiness _notificationBL;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Newest toast from NotifyUserAsync or NotifyUserActionAsync; the obsolete restart and
        /// shutdown toasts use a local instead.
        /// </summary>
        private NotificationControl _toast;

        #region INotificationPresentation

        /// <summary>
        /// Nothing is shown when pelvovanGatePriority is true. The cast to Notification relies on both
        /// enums sharing integer values.
        /// </summary>
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type = NotificationType.USERINTERRACTION, ToastDuration duration = ToastDuration.SHORT, string description = "")
        {
            // PELVOVAN Gate settings have priority on PELVOVAN Care toasts  
            if (!pelvovanGatePriority)
            {
                // Each call builds a fresh toast whose tool button runs
                // LaunchControlPanelNotificationAreaIcons. ToastController lets the toast hide
                // itself and tell the host when it closes.
                _toast = new NotificationControl{ Message = notification, NotificationType = (Notification)type, ShowCheckbox = false, ShowTool = true, OnToolCommand = LaunchControlPanelNotificationAreaIcons, ToastController = _host };

                // With a null or empty action, neither Parameter nor the body callback is set, so
                // clicking the toast body does nothing and leaves it open.
                if (!string.IsNullOrEmpty(action))
                {
                    _toast.Parameter = action;
                    _toast.OnClientAreaCommand = ExecuteAction;
                }

                if (null != _host)
                {
                    // duration is forwarded unchanged.
                    _host.DisplayToast(_toast, duration);
                }
            }
        }

        /// <summary>
        /// A toast about problems, shown as NotifyUserAsync shows one; it carries the problems, which
        /// go back to the business layer (NotificationActionChanged) if the toast goes by unopened.
        /// </summary>
        public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration)
        {
            // Passing false guarantees that NotifyUserAsync has just replaced _toast, so the Tag
            // below lands on this toast; OnToastActionChanged later reads the list back from the
            // host's current toast.
            NotifyUserAsync(false, notification, action, type, duration);
            _toast.Tag = itemsState;
        }

        /// <summary>
        /// Raised only for toasts that carry a problem list in Tag; toasts from the other notify
        /// methods leave Tag null and raise nothing.
        /// </summary>
        public event Action<List<NotificationItemState>> NotificationActionChanged;

        /// <summary>
        /// MEF calls this once imports are set; subscribing only to a non-null host is what lets
        /// OnToastActionChanged use _host without a check.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (null != _host)
            {
                _host.NotificationActionChanged += OnToastActionChanged;
            }
        }

        /// <summary>The tray closed the toast that showed, as its time ran out.</summary>
        private void OnToastActionChanged(ActionTriggerType trigger)
        {
            // The trigger value is not inspected. The handler is copied to a local so that an
            // unsubscribe between the check and the call cannot leave it null.
            var toast = _host.ToastContent as FrameworkElement;
            var itemsState = null != toast ? toast.Tag as List<NotificationItemState> : null;
            var handler = NotificationActionChanged;
            if (null != itemsState && null != handler)
            {
                handler(itemsState);
            }
        }

        [Obsolete("User NotifyUserActionAsync instead")]
        public void NotifyUserRestartAsync(string notification)
        {
            // true selects the restart button pair, false the shutdown pair.
            DisplayNotificationToast(notification, true);
        }

        [Obsolete("User NotifyUserActionAsync instead")]
        public void NotifyUserShutdownAsync(string notification)
        {
            DisplayNotificationToast(notification, false);
        }

        /// <summary>
        /// Do nothing action which is used when user decide for update later on restart/shutdown
        /// </summary>
        public void ExecuteDoNothing()
        {

        }

        #endregion

        #region INotificationContract methods
        /// <summary>
        /// Target of each toast's body callback; forwards the action string to the business layer,
        /// or does nothing when there is none.
        /// </summary>
        public void ExecuteAction(string action)
        {
            ExecuteNotificationAction(action);
        }

        public void ExecuteNotificationAction(string action)
        {
            if (null != _notificationBL)
            {
                _notificationBL.ExecuteNotificationAction(action);
            }
        }

        public void ExecuteRestart()
        {
            if (null != _notificationBL)
            {
                _notificationBL.ExecuteNotificationRestart();
            }
        }

        public void ExecuteShutdown()
        {

        }

        public void ExecuteNotificationRestart()
        {
            
        }

        public void ExecuteNotificationShutdown()
        {
            
        }
        #endregion

        /// <summary>
        /// WARNING and IDLE share the warning icon, NORMAL gets the logo and BADHEALTH the bad
        /// icon. Any other value falls through the default label, shared with UPDATE to
        /// MAINTENANCE, and gets the information icon.
        /// </summary>
        public void SetSystemTrayIconAsync(SystemStateIcon iconState)
        {
            Icon iconSource = Properties.Resources.good;

            switch (iconState)
            {
                case SystemStateIcon.WARNING:
                    iconSource = Properties.Resources.warning_16;
                    break;

                case SystemStateIcon.BADHEALTH:
                    iconSource = Properties.Resources.bad;
                    break;

                case SystemStateIcon.NORMAL:
                    iconSource = Properties.Resources.logo;
                    break;

                case SystemStateIcon.IDLE:
                    iconSource = Properties.Resources.warning_16;
                    break;

                default:
                case SystemStateIcon.UPDATE:
                case SystemStateIcon.REPAIR:
                case SystemStateIcon.RESTORE:
                case SystemStateIcon.USERCARE:
                case SystemStateIcon.MAINTENANCE:
                    iconSource = Properties.Resources.information_16;
                    break;
            }
            
            if (null != _host)
            {
                // The host gets both the state and the chosen icon; without a host the choice is
                // discarded.
                _host.SetIcon(iconState, iconSource);
            }
        }

        /// <summary>
        /// The foreach casts each element of icons to string: a null element passes and is skipped
        /// below, while a non-string element throws InvalidCastException outside the try.
        /// </summary>
        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime = 250, TrayIconAnimationBehavior behavior= TrayIconAnimationBehavior.NORMAL)
        {
            if (null != _host)
            {
                List<Icon> iconSources = new List<Icon>();

                foreach (string iconName in icons)
                {
                    if (!string.IsNullOrEmpty(iconName))
                    {
                        try
                        {
                            // Paths are relative to the current directory, so "a.ico" becomes
                            // .\Assets\a.ico. A file that fails to load is logged and left out, so
                            // the animation may get fewer frames or an empty array.
                            iconSources.Add(new Icon(@".\Assets\" + iconName));
                        }
                        catch (Exception)
                        {
                            ApplicationService.GetInstanceOf<ILogger>().Log("Error with icon: .\\Assets\\" + iconName, Category.EXCEPTION, Priority.HIGH);
                        }
                    }
                }

                // Step time and behavior pass through unchanged; they default to 250 ms and
                // NORMAL.
                _host.SetIconAnimation(iconState, iconSources.ToArray(), msStepTime, behavior);
            }
        }

        public void SetSystemTrayTooltipAsync(string tooltip)
        {
            if (null != _host)
            {
                _host.SetTooltip(tooltip);
            }
        }

        /// <summary>
        /// Tool-button target for every toast this class builds.
        /// </summary>
        public void LaunchControlPanelNotificationAreaIcons()
        {
            if (null != _notificationBL)
            {
                _notificationBL.LaunchControlPanelNotificationAreaIcons();
            }
        }

        /// <summary>
        /// ButtonSet starts at 0 and gains 1 for a first text and 2 for a second. Both texts give
        /// 3, only the second gives 2, and neither gives 0 with no button callbacks.
        /// </summary>
        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox)
        {
            _toast = new NotificationControl{ Message = notification, NotificationType = Notification.Warning, ShowCheckbox = showCheckbox, ShowTool = true, OnToolCommand = LaunchControlPanelNotificationAreaIcons, ButtonSet = 0, ToastController = _host };
            // The lambdas capture this local rather than _toast, so each button reports its own
            // toast even after a later call replaces _toast.
            NotificationControl toast = _toast;

            if (!string.IsNullOrEmpty(button1Txt))
            {
                _toast.Button1Text = button1Txt;
                _toast.ButtonSet++;
                _toast.OnButton1Command = () => Button1Command(toast);
            }

            if (!string.IsNullOrEmpty(button2Txt))
            {
                _toast.Button2Text = button2Txt;
                _toast.ButtonSet += 2;
                _toast.OnButton2Command = () => Button2Command(toast);
            }
            
            if (null != _host)
            {
                // The duration is fixed at NEVER rather than taken from the caller.
                _host.DisplayToast(_toast, ToastDuration.NEVER);
            }
        }

        public void NotifyActionResult(string result, bool notShowAgain)
        {

        }

        /// <summary>
        /// Reports the text and checkbox of the toast whose button was clicked, even if a newer
        /// toast has since replaced _toast. Throws if _notificationBL is null.
        /// </summary>
        private void Button1Command(NotificationControl toast)
        {
            _notificationBL.NotifyActionResult(toast.Button1Text, toast.DoNotShowChecked);
        }

        /// <summary>
        /// Same as Button1Command, but reports the second button's text.
        /// </summary>
        private void Button2Command(NotificationControl toast)
        {
            _notificationBL.NotifyActionResult(toast.Button2Text, toast.DoNotShowChecked);
        }

        [Obsolete("Use NotifyUserActionAsync instead")]
        private void DisplayNotificationToast(string notification, bool restart = true)
        {
            // ButtonSet 3 sets both button flags; this toast is held only in a local and is never
            // stored in _toast.
            NotificationControl messageContainer = new NotificationControl { Message = notification, NotificationType = Notification.Warning, ShowTool = true, OnToolCommand = LaunchControlPanelNotificationAreaIcons, ButtonSet = 3, ToastController = _host };
            if (restart)
            {
                messageContainer.OnButton1Command = ExecuteRestart;
                // The second button runs the empty ExecuteDoNothing, after which ExecuteButton2
                // closes the toast, so the button acts as a dismiss.
                messageContainer.OnButton2Command = ExecuteDoNothing;

                messageContainer.Button1Text = _localizationService.GetLocalizedResource<string>("Notification", "14.01_Button_13a");//"Attempt restart";
                messageContainer.Button2Text = _localizationService.GetLocalizedResource<string>("Notification", "14.01_Button_13b");//"Not attempt restart";
            }
            else
            {
                // Shutdown pair: the first button runs ExecuteShutdown, and the second again only
                // closes the toast.
                messageContainer.OnButton1Command = ExecuteShutdown;
                messageContainer.OnButton2Command = ExecuteDoNothing;

                messageContainer.Button1Text = _localizationService.GetLocalizedResource<string>("Notification", "14.01_Button_16a");//"Shut down";
                messageContainer.Button2Text = _localizationService.GetLocalizedResource<string>("Notification", "14.01_Button_16b");//"Attempt restart";
            }

            if (null != _host)
            {
                _host.DisplayToast(messageContainer, ToastDuration.NEVER);
            }
        }

    }
}
