/*
 * Routes notification, tray-icon and user-action requests either to the presentation layer or,
 * over WCF, to the VCOut_Process host that owns it. Each instance checks at construction whether
 * it runs in that host. Inside the host it runs the view calls on the UI dispatcher and relays
 * user answers back through a session callback channel or a stored delegate. Outside the host it
 * launches the system-tray process, keeps a NotificationProxy usable and forwards the same call
 * there. Toasts raised while pop-ups are not allowed are saved and replayed after the next toast
 * that is shown. A problem id taken from problem toasts is appended once to the next help or
 * solution-center launch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using NotificationAPI;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.APIs.Notification;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.VGNotification;

namespace NotificationBL.Wcf
{
    /// <summary>
    /// MEF keeps one shared instance per container and exports it under three contracts, while WCF
    /// builds a separate instance per session. The constructor links the two by copying the
    /// session's OperationContext onto the shared instance. Callbacks may arrive concurrently.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (INotification))]
    [Export]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [Export(typeof (INotificationBusiness))]
    public class Notification : INotificationBusiness, INotification, INotificationContract, INotificationCallback
    {
        /// <summary>
        /// Set only in the constructor. It is true inside the VCOut_Process host and decides, for
        /// each public call, whether to present locally or forward through _proxy.
        /// </summary>
        private readonly bool _isRightProcess;
        /// <summary>
        /// Reused for pop-up checks and process launches. Quiet-time saving and resend create their
        /// own Utility instead.
        /// </summary>
        private readonly Utility _utility = new Utility();
        /// <summary>
        /// Holds the callback from the latest NotifyUserActionAsync overload that takes one, and a
        /// later call replaces it. It is cleared after one result is delivered, so each
        /// registration gets at most one NotificationActionResult.
        /// </summary>
        private Action<NotificationActionResult> _actionCompeleted;
        /// <summary>
        /// Taken from the captured session context each time a result is relayed to a remote
        /// client, and kept only as the last channel used.
        /// </summary>
        private INotificationCallback _callBack;

        /// <summary>
        /// Callback for item-state results from problem toasts. Unlike _actionCompeleted it is
        /// never cleared here, so every later report reaches the same delegate until it is
        /// replaced.
        /// </summary>
        private Action<List<NotificationItemState>> _diagnosticActionCompeleted;

        /// <summary>
        /// Channel to the host process. It is created only outside the host and rebuilt whenever
        /// ProxyIsBroken reports it unusable. Inside the host nothing assigns it, and the
        /// NotifyActionResult methods relay results only while it is null.
        /// </summary>
        private NotificationProxy _proxy;

        /// <summary>
        /// MEF fills this if an export exists and leaves it null otherwise. Each path that uses it
        /// fetches it from the application service when null, and each UI action checks it again
        /// before calling.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)] private INotificationPresentation _notificationPL;

        /// <summary>
        /// Set on the shared instance by the constructor of a WCF-created session instance. When it
        /// is non-null, results go back to the client over this context's callback channel instead
        /// of to local delegates.
        /// </summary>
        public OperationContext Context;

        public event NotificationActionChangedDelegate NotificationActionChanged;

        public Notification()
        {
            // Outside the host only a proxy is built. Its InstanceContext wraps this object, so
            // the host's callbacks (OnUserActionSelectedCallback, OnUserActionCallback) land on
            // this instance.
            if (AppCore.HostProcess != VCHostProcess.VCOut_Process)
            {
                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
            }
            else
            {
                _isRightProcess = true;

                // Current is non-null when WCF constructs this instance for an incoming session.
                // The context is stored on the instance the application service returns, so that
                // instance can answer the client later through its callback channel.
                if (OperationContext.Current != null)
                {
                    var op = AppCore.ApplicationService.GetInstanceOf<INotificationBusiness>();
                    ((Notification)op).Context = OperationContext.Current;
                }
                //Get the Presentation layer instance
                if (_notificationPL == null)
                {
                    // Fetched only when MEF did not supply the presentation layer.
                    _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                }
                // Every instance built in the host subscribes, so each one relays item-state
                // changes from the view through NotifyActionResult.
                _notificationPL.NotificationActionChanged += _notificationPL_NotificationActionEvent;
            }
        }

        #region INotificationContract Members
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type = NotificationType.MS_Toast,
            ToastDuration duration = ToastDuration.Long, string description = "")
        {
            // The work runs on a new thread so the caller returns at once. Exceptions inside are
            // logged and never reach the caller.
            var t = new Thread(delegate()
            {
                try
                {
                    if (_isRightProcess)
                    {
                        // Becomes false only when the Gate accepted the message. In that case no
                        // toast is shown and no quiet-time handling happens.
                        var showOnceByEachUser = true;
                        if (pelvovanGatePriority)
                        {
                            // SendMessageToPelvovanGate blocks this worker thread until its own
                            // registration thread has finished.
                            if (SendMessageToPelvovanGate(notification, action, description))
                            {
                                //is VG working properly, not pop-up
                                showOnceByEachUser = false;
                            }
                        }
                        if (showOnceByEachUser)
                        {
                            // When pop-ups are not allowed, the toast is saved with every argument
                            // and the API name, so ResendNotification can rebuild the same call
                            // later. MS_Toast_Feature toasts skip this and are shown anyway.
                            if (!(_utility.PopUpNotification()) && type != NotificationType.MS_Toast_Feature)
                            {
                                var notificationInformation = new NotificationInformation();
                                // This name is the key ResendNotification switches on, and it must
                                // match that case label exactly or the saved item is not replayed.
                                notificationInformation.NotificationAPI = "NotifyUserAsync";
                                // Saved as false, so a replayed toast reaches the view with false
                                // as its first argument, just like a live one.
                                notificationInformation.PelvovanGateFlag = false;
                                notificationInformation.Notification = notification;
                                notificationInformation.Action = action;
                                notificationInformation.Type = type;
                                notificationInformation.Duration = duration;
                                notificationInformation.Description = description;
                                notificationInformation.ItemsState = null;
                                notificationInformation.Displayed = false;
                                var utility = new Utility();
                                utility.SaveNotificationDuringQuietTime(notificationInformation);
                                return;
                            }
                            if (_notificationPL == null)
                                _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();

                            // The Gate did not take it (or was not asked): the toast view is told
                            // so, as a resent toast is, or it would show nothing.
                            Action presentationAction = () =>
                            {
                                if (_notificationPL != null)
                                    _notificationPL.NotifyUserAsync(false, notification, action, type, duration, description);
                            };

                            // Invoke is synchronous. This thread waits until the UI thread has run
                            // the action at DataBind priority, so the resend below starts only
                            // after this toast was handed to the view.
                            AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                            // Once a toast has been shown, toasts saved during quiet time are
                            // replayed.
                            ResendNotification();
                        }
                    }
                    else
                    {
                        //Launch vcsystray
                        if (_utility.LaunchVCSystemTrayProcess())
                        {
                            // Same forwarding pattern as every other public call. If the tray
                            // process can be launched, a closed, closing or faulted proxy is
                            // aborted and replaced, and WaitForEvent may swap _proxy again through
                            // ref before the call is sent. If either step fails, the request is
                            // dropped without any log.
                            if (ProxyIsBroken())
                            {
                                _proxy.Abort();
                                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                            }

                            //Call vcsystray to notify user
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                            {
                                // All arguments, including pelvovanGatePriority, are forwarded as
                                // they are. The Gate attempt and the quiet-time handling therefore
                                // happen in the host.
                                _proxy.NotifyUserAsync(pelvovanGatePriority, notification, action, type, duration, description);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            // The apartment state must be set before Start. As a background thread it does not
            // keep the process alive at exit.
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        public void NotifyUserRestartAsync(string notification)
        {
            var t = new Thread(delegate()
            {
                try
                {
                    if (_isRightProcess)
                    {
                        // Unlike NotifyUserAsync, a restart notice raised while pop-ups are not
                        // allowed is discarded, not saved for later replay.
                        if (!(_utility.PopUpNotification()))
                        {
                            return;
                        }
                        //Get the Presentation layer instance
                        if (_notificationPL == null)
                            _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();

                        Action presentationAction = () =>
                        {
                            if (_notificationPL != null)
                                _notificationPL.NotifyUserRestartAsync(notification);
                        };

                        AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        //Launch vcsystray
                        if (_utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                _proxy.Abort();
                                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                            }

                            //Call vcsystray to notify user
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                            {
                                _proxy.NotifyUserRestartAsync(notification);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Unlike its neighbours, this runs on the caller's thread, so the caller waits for the
        /// process launch or the forwarded call.
        /// </summary>
        public void ExecuteNotificationAction(string action)
        {
            if (_isRightProcess)
            {
                //Launch norlalia.exe
                try
                {
                    // Maps the action to command-line arguments. Text starting with "-" and
                    // "ViewMessages" pass unchanged, and any other non-empty text gets a leading
                    // dash ("hwhelp" becomes "-hwhelp"). A null or empty action gives empty
                    // arguments.
                    var parameters = string.Empty;
                    if (!string.IsNullOrEmpty(action))
                    {
                        if (action.StartsWith(@"-"))
                        {
                            parameters = action;
                        }
                        else if (string.Equals("ViewMessages", action))
                        {
                            parameters = action;
                        }
                        else
                        {
                            parameters = @"-";
                            parameters += action;
                        }
                    }

                    // Only these two arguments use the stored problem id. With issueID "P1",
                    // "-hwhelp" becomes "-hwhelp;P1". The id is then cleared, so the next launch
                    // carries none.
                    if (parameters.Equals(@"-hwhelp") || parameters.Equals(@"-solutioncenter"))
                    {
                        if (!string.IsNullOrEmpty(issueID))
                        {
                            var final = new StringBuilder(";");
                            final.Append(issueID);
                            parameters += final.ToString();
                            issueID = string.Empty;
                        }
                    }

                    _utility.LaunchTargetProcess("norlalia.exe", parameters, false);
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Could not launch NorlaLia.exe", Category.General, Priority.Medium);
                    logger.Log(ex.Message, Category.Exception, Priority.High);
                }
            }
            else
            {
                //Launch vcsystray
                if (_utility.LaunchVCSystemTrayProcess())
                {
                    if (ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                    }

                    //Call vcsystray to notify user
                    if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                    {
                        // The host gets the raw action and does the argument mapping and issueID
                        // handling itself, with its own static issueID.
                        _proxy.ExecuteNotificationAction(action);
                    }
                }
            }
        }

        /// <summary>
        /// Runs locally in whichever process calls it. Unlike the other calls it is never forwarded
        /// to the host.
        /// </summary>
        public void ExecuteNotificationRestart()
        {
            SystemInformationWrapper.RestartSystem();
        }

        public void SetSystemTrayIconAsync(SystemStateIcon iconState)
        {
            var t = new Thread(delegate()
            {
                try
                {
                    // Icon, animation and tooltip updates apply no pop-up or quiet-time check. In
                    // the host they go straight to the view on the UI thread.
                    if (_isRightProcess)
                    {
                        //Get the Presentation layer instance
                        if (_notificationPL == null)
                            _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();

                        Action presentationAction = () =>
                        {
                            if (_notificationPL != null)
                                _notificationPL.SetSystemTrayIconAsync(iconState);
                        };

                        AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        //Launch vcsystray
                        if (_utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                _proxy.Abort();
                                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                            }

                            //Call vcsystray to notify user
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                            {
                                _proxy.SetSystemTrayIconAsync(iconState);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime = 250,
            TrayIconAnimationBehavior behavior = TrayIconAnimationBehavior.AnimateForever)
        {
            var t = new Thread(delegate()
            {
                try
                {
                    if (_isRightProcess)
                    {
                        //Get the Presentation layer instance
                        if (_notificationPL == null)
                            _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();

                        // The icon objects, the step time in milliseconds (250 by default) and the
                        // behavior are passed through unchanged to the view or the host.
                        Action presentationAction = () =>
                        {
                            if (_notificationPL != null)
                                _notificationPL.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
                        };

                        AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        //Launch vcsystray
                        if (_utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                _proxy.Abort();
                                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                            }

                            //Call vcsystray to notify user
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                            {
                                _proxy.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        public void SetSystemTrayTooltipAsync(string tooltip)
        {
            var t = new Thread(delegate()
            {
                try
                {
                    if (_isRightProcess)
                    {
                        //Get the Presentation layer instance
                        if (_notificationPL == null)
                            _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();

                        Action presentationAction = () =>
                        {
                            if (_notificationPL != null)
                                _notificationPL.SetSystemTrayTooltipAsync(tooltip);
                        };

                        AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        //Launch vcsystray
                        if (_utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                _proxy.Abort();
                                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                            }

                            //Call vcsystray to notify user
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                            {
                                _proxy.SetSystemTrayTooltipAsync(tooltip);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        public void LaunchControlPanelNotificationAreaIcons()
        {
            try
            {
                // Opens the notification-area icons control panel in the calling process,
                // whichever process that is. The launch is not waited on, and disposing the
                // Process only releases its handle, leaving control.exe running.
                using (var process = new Process())
                {
                    var info = new ProcessStartInfo("control.exe");

                    info.Arguments = "/name Microsoft.NotificationAreaIcons";
                    // UseShellExecute must be false for standard output to be redirected. The
                    // redirected output is never read.
                    info.UseShellExecute = false;
                    info.RedirectStandardOutput = true;
                    info.CreateNoWindow = true;
                    info.WindowStyle = ProcessWindowStyle.Normal;
                    process.StartInfo = info;
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to launch notification area icons control panel.\n" + ex.Message, Category.Exception, Priority.Medium);
            }
        }

        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox)
        {
            var t = new Thread(delegate()
            {
                try
                {
                    if (_isRightProcess)
                    {
                        // Like the restart notice, an action prompt raised while pop-ups are not
                        // allowed is discarded rather than saved. Nothing here invokes the stored
                        // callback for it.
                        if (!(_utility.PopUpNotification()))
                        {
                            return;
                        }
                        //Get the Presentation layer instance
                        if (_notificationPL == null)
                            _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();

                        Action presentationAction = () =>
                        {
                            if (_notificationPL != null)
                                _notificationPL.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
                        };

                        AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        //Launch vcsystray
                        if (_utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                _proxy.Abort();
                                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                            }

                            //Call vcsystray to notify user
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                            {
                                // The callback stays in this process. The host's answer returns
                                // through OnUserActionSelectedCallback on the InstanceContext
                                // built from this instance.
                                _proxy.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Stores the callback in the shared field before showing the prompt, so the result path
        /// can find it. A second prompt sent before the first is answered replaces the first
        /// callback.
        /// </summary>
        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox, System.Action<NotificationActionResult> ActionCompleted)
        {
            _actionCompeleted = ActionCompleted;
            NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
        }

        public void NotifyUserForProblemsAsync(
            string notification, string action, List<NotificationItemState> itemsState, NotificationType type = NotificationType.MS_Toast,
            ToastDuration duration = ToastDuration.Long)
        {
            var t = new Thread(delegate()
            {
                try
                {
                    if (_isRightProcess)
                    {
                        // The first item's ProblemId goes to the static issueID for the next help
                        // or solution-center launch. An empty list leaves the previous id in
                        // place, and a null list throws here, which the catch below only logs.
                        if (itemsState.Count > 0)
                        {
                            issueID = itemsState[0].ProblemId;
                        }

                        // Same quiet-time rule as NotifyUserAsync, except the item states are
                        // saved too, so a replayed problem toast keeps its list. The description
                        // is saved as empty.
                        if (!(_utility.PopUpNotification()) && type != NotificationType.MS_Toast_Feature)
                        {
                            var notificationInformation = new NotificationInformation();
                            notificationInformation.NotificationAPI = "NotifyUserForProblemsAsync";
                            notificationInformation.PelvovanGateFlag = false;
                            notificationInformation.Notification = notification;
                            notificationInformation.Action = action;
                            notificationInformation.Type = type;
                            notificationInformation.Duration = duration;
                            notificationInformation.Description = string.Empty;
                            notificationInformation.ItemsState = itemsState;
                            notificationInformation.Displayed = false;
                            var utility = new Utility();
                            utility.SaveNotificationDuringQuietTime(notificationInformation);
                            return;
                        }

                        //Get the Presentation layer instance
                        if (_notificationPL == null)
                            _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();

                        Action presentationAction = () =>
                        {
                            if (_notificationPL != null)
                                _notificationPL.NotifyUserForProblemsAsync(notification, action, itemsState, type, duration);
                        };

                        AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                        ResendNotification();
                    }
                    else
                    {
                        //Launch vcsystray
                        if (_utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                _proxy.Abort();
                                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.VCOut_Process);
                            }

                            //Call vcsystray to notify user
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy))
                            {
                                // Item states travel to the host, but any diagnostic callback
                                // stays here and is reached through OnUserActionCallback.
                                _proxy.NotifyUserForProblemsAsync(notification, action, itemsState, type, duration);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Registers the item-state callback, then shows a problem toast through
        /// NotifyUserForProblemsAsync with the same arguments.
        /// </summary>
        public void NotifyUserActionAsync(string notification, string action, List<NotificationItemState> itemsState, System.Action<List<NotificationItemState>> ActionCompleted,
            NotificationType type = NotificationType.MS_Toast, ToastDuration duration = ToastDuration.Long)
        {
            _diagnosticActionCompeleted = ActionCompleted;
            NotifyUserForProblemsAsync(notification, action, itemsState, type, duration);
        }

        /// <summary>
        /// Runs in a client process when the host answers over the callback channel. It delivers
        /// one NotificationActionResult to the stored callback and clears it, so a repeated answer
        /// is ignored.
        /// </summary>
        public void OnUserActionSelectedCallback(string result, bool NotShowAgain)
        {
            if (_actionCompeleted != null)
            {
                //send user action to caller
                var ret = new NotificationActionResult();
                ret.Result = result;
                ret.NotShowAgain = NotShowAgain;
                _actionCompeleted(ret);
                _actionCompeleted = null;
            }
        }

        /// <summary>
        /// Called by the host with updated item states. The callback is kept, so later updates
        /// reach it too.
        /// </summary>
        public void OnUserActionCallback(List<NotificationItemState> itemsState)
        {
            if (_diagnosticActionCompeleted != null)
            {
                _diagnosticActionCompeleted(itemsState);
            }
        }

        public void NotifyActionResult(string result, bool NotShowAgain)
        {
            if (_isRightProcess)
            {
                try
                {
                    // In the host _proxy is null. The result goes to the session's client over its
                    // callback channel when a context was captured, and otherwise to a local
                    // callback that is then cleared. Any exception is swallowed.
                    if (_proxy == null)
                    {
                        if (Context != null)
                        {
                            _callBack = Context.GetCallbackChannel<INotificationCallback>();
                            _callBack.OnUserActionSelectedCallback(result, NotShowAgain);
                        }
                        else if (_actionCompeleted != null)
                        {
                            //send user action to caller
                            var ret = new NotificationActionResult();
                            ret.Result = result;
                            ret.NotShowAgain = NotShowAgain;
                            _actionCompeleted(ret);
                            _actionCompeleted = null;
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Outside the host the result goes straight to the local callback, which is
                // cleared after use.
                if (_actionCompeleted != null)
                {
                    //send user action to caller
                    var ret = new NotificationActionResult();
                    ret.Result = result;
                    ret.NotShowAgain = NotShowAgain;
                    _actionCompeleted(ret);
                    _actionCompeleted = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Closed, Closing and Faulted count as unusable, and a proxy in any other state is kept.
        /// It reads _proxy without a null check, so it is only called outside the host, where the
        /// proxy exists.
        /// </summary>
        private bool ProxyIsBroken()
        {
            return _proxy.State == CommunicationState.Closed || _proxy.State == CommunicationState.Closing ||
                   _proxy.State == CommunicationState.Faulted;
        }

        /// <summary>
        /// Returns true only when RegisterNotification reports success. Any exception leaves the
        /// result false, so NotifyUserAsync falls back to a toast.
        /// </summary>
        private bool SendMessageToPelvovanGate(string notification, string action, string description)
        {
            var ret = false;
            // The registration runs on its own STA thread, and the caller polls it once a second
            // until it ends. That thread writes ret, and ret is read only after the thread is no
            // longer alive.
            var t = new Thread(() =>
            {
                try
                {
                    var vgcategory = string.Empty;
                    var vgtext = string.Empty;
                    // These defaults, with an empty category, are what is sent for any action
                    // other than the two matched below.
                    int display = int.MaxValue;
                    int closeable = 0;
                    var vgnotif = new VGNotification();
                    ConfigNotification config = default(ConfigNotification);

                    // Line breaks become single spaces, double breaks first. "A\r\n\r\nB" becomes
                    // "A B", whereas replacing single "\r\n" first would give "A  B" with two
                    // spaces.
                    vgtext = notification.Replace("\r\n\r\n", " ");
                    vgtext = vgtext.Replace("\r\n \r\n", " ");
                    vgtext = vgtext.Replace("\r\n", " ");
                    vgtext = vgtext.Replace("\n", " ");

                    // "-create_disc" keeps its dash and is sent with display 1, not closeable,
                    // under category "CreateDisc".
                    if (action.Equals("-create_disc"))
                    {
                        display = 1;
                        closeable = 0; //Non-Closeable
                        vgcategory = "CreateDisc";
                    }

                    // "ViewManageMyUpdate" arrives without a dash and gets one here. The Gate
                    // therefore receives "-ViewManageMyUpdate", the same form
                    // ExecuteNotificationAction would build.
                    if (action.Equals("ViewManageMyUpdate"))
                    {
                        action = "-" + action;
                        display = 1;
                        closeable = 0;              //Non-Closeable

                        vgcategory = "AtoNose";
                    }

                    // config is filled through ref and then registered under the chosen category.
                    vgnotif.InitialNotificationConfig(vgtext, action, display, closeable, description, string.Empty, ref config);
                    ret = vgnotif.RegisterNotification(vgcategory, config);
                }
                catch (Exception ex)
                {
                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            while (t.IsAlive)
            {
                Thread.Sleep(1000);
            }
            return ret;
        }

        /// <summary>
        /// Handler for the view's NotificationActionChanged event. It passes the item states on
        /// through NotifyActionResult.
        /// </summary>
        private void _notificationPL_NotificationActionEvent(List<NotificationItemState> itemsState)
        {
            NotifyActionResult(itemsState);
        }

        /// <summary>
        /// Item-state counterpart of NotifyActionResult(string, bool). In the host, with a captured
        /// session context, the states go to the client's OnUserActionCallback, and otherwise to
        /// the local diagnostic callback. The callback is not cleared, and failures are swallowed.
        /// </summary>
        private void NotifyActionResult(List<NotificationItemState> itemsState)
        {
            if (_isRightProcess)
            {
                try
                {
                    if (_proxy == null)
                    {
                        if (Context != null)
                        {
                            _callBack = Context.GetCallbackChannel<INotificationCallback>();
                            _callBack.OnUserActionCallback(itemsState);
                        }
                        else if (_diagnosticActionCompeleted != null)
                        {
                            _diagnosticActionCompeleted(itemsState);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                if (_diagnosticActionCompeleted != null)
                {
                    _diagnosticActionCompeleted(itemsState);
                }
            }
        }

        /// <summary>
        /// Asks the utility for saved quiet-time toasts and replays each on the UI thread, one
        /// Invoke at a time, through the same view call that would have shown it. Items with any
        /// other API name are skipped, and any exception ends the replay silently.
        /// </summary>
        private void ResendNotification()
        {
            try
            {
                var utility = new Utility();
                var ItemsNeedResend = new List<NotificationInformation>();
                // The list is passed by ref, so the utility can replace it. A null or empty result
                // means nothing to replay.
                utility.ResendNotificationAfterQuietTime(ref ItemsNeedResend);
                if (ItemsNeedResend != null && ItemsNeedResend.Count > 0)
                {
                    //Get the Presentation layer instance
                    if (_notificationPL == null)
                        _notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                    foreach (var item in ItemsNeedResend)
                    {
                        switch (item.NotificationAPI)
                        {
                            case "NotifyUserAsync":
                                {
                                    // Invoke runs this lambda synchronously, so it sees the
                                    // current item before the loop moves on.
                                    Action presentationAction = () =>
                                    {
                                        if (_notificationPL != null)
                                            _notificationPL.NotifyUserAsync(item.PelvovanGateFlag, item.Notification, item.Action, item.Type, item.Duration, item.Description);
                                    };

                                    AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                                    break;
                                }
                            case "NotifyUserForProblemsAsync":
                                {
                                    Action presentationAction = () =>
                                    {
                                        if (_notificationPL != null)
                                            _notificationPL.NotifyUserForProblemsAsync(item.Notification, item.Action, item.ItemsState, item.Type, item.Duration);
                                    };

                                    AppCore.UIDispatcher.Invoke(presentationAction, DispatcherPriority.DataBind);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #region Fields
        /// <summary>
        /// Static, so it is shared by every instance in the process. The last problem toast handled
        /// in the host sets it, and the next help or solution-center launch from any instance uses
        /// and clears it.
        /// </summary>
        private static string issueID = string.Empty;

        #endregion
    }
}
