/*
 * Notification service that either shows toasts, action prompts and tray-icon changes itself, or
 * forwards them to the process that does. In the console host process, each call hands its work to
 * a presentation part on the UI dispatcher. In any other process it makes sure the tray program
 * runs, opens a fresh duplex named-pipe proxy to the console process and repeats the call there.
 * Most calls run on a new background STA thread and return at once, logging failures rather than
 * throwing. An action prompt's result comes back through NotifyActionResult, which either runs the
 * stored callback or sends the result over the recorded client's callback channel.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using NotificationAPI;

using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.VGNotification;

using ILogger = MiteVelToolkit.Logger.ILogger;

namespace NotificationBL.Wcf {
	[Export(typeof(NotificationAPI.INotificationBusiness))]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	[Export]
	[Export(typeof(INotification))]
	public class Notification : INotificationBusiness, INotification, INotificationContract, INotificationCallback {
		private readonly Utility _utility = new Utility();

		/// <summary>
		/// Set only in the console host process; it picks the local or the forwarding branch of
		/// each call.
		/// </summary>
		private readonly bool _isRightProcess;
		private INotificationCallback _callBack;
		/// <summary>
		/// Holds one pending action-prompt callback; a later prompt replaces it, and it is cleared
		/// after it runs once.
		/// </summary>
		private Action<NotificationActionResult> _actionCompeleted;

		/// <summary>
		/// Assigned only outside the console host process, so only the forwarding branches read its
		/// state.
		/// </summary>
		private NotificationProxy _proxy;

		/// <summary>
		/// Set on the shared instance from a per-session instance's constructor, so
		/// NotifyActionResult can reach that remote client.
		/// </summary>
		public OperationContext Context;

		#region ImportPeer

		/// <summary>
		/// May stay null when no presentation part is exported. Calls then resolve it through the
		/// application service, and do nothing while it remains null.
		/// </summary>
		[Import(AllowRecomposition = true, AllowDefault = true)]
		private INotificationPresentation _notificationPL;

		#endregion

		#region "Public Constructors"
		public Notification() {
			if (AppCore.HostProcess != VCHostProcess.Console) {
				_proxy = new NotificationProxy(new InstanceContext(this));
				return;
			}
			_isRightProcess = true;
			// Under WCF's per-session mode, an instance built while serving a client records that
			// client's operation context on the shared MEF instance.
			if (OperationContext.Current != null) {
				INotificationBusiness instance = AppCore.ApplicationService.GetInstanceOf<INotificationBusiness>();
				if (instance != null) {
					((Notification)instance).Context = OperationContext.Current;
				}
			}
		}

		#endregion

		#region "Public Methods"

		/// <summary>
		/// In the console process with pelvovanGatePriority set, the text is first registered
		/// through SendMessageToPelvovanGate, and the toast is shown only if that registration
		/// returns false. Without the flag the toast is always attempted.
		/// </summary>
		public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action,
															 NotificationType type = NotificationType.Other, ToastDuration duration = ToastDuration.NA, string description = "") {
			// Each call gets its own thread, so calls made close together may reach the UI in any
			// order.
			var thread = new Thread(delegate() {
				try {
					if (_isRightProcess) {
						bool isPelvovanGateNotified = true;
						if (pelvovanGatePriority) {
							if (SendMessageToPelvovanGate(notification, action, description)) {
								isPelvovanGateNotified = false;
							}
						}
						if (isPelvovanGateNotified) {
							if (_notificationPL == null) {
								_notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
							}
							Action action1 = () => {
								if (_notificationPL != null) {
									_notificationPL.NotifyUserAsync(pelvovanGatePriority, notification, action, type, duration, description);

								}
							};
							// Invoke blocks this worker thread until the presentation call has run
							// on the UI thread at DataBind priority.
							AppCore.UIDispatcher.Invoke(action1, DispatcherPriority.DataBind);
						}
					}
					else {
						// Forwarding happens only if the tray program is running or could be
						// started.
						if (_utility.LaunchVCSystemTrayProcess()) {
							// A closed, closing or faulted proxy is aborted and replaced.
							// WaitForEvent then assigns a newly opened proxy through ref, and the
							// call is forwarded only if opening succeeded within its retries.
							if (ProxyIsBroken()) {
								_proxy.Abort();
								_proxy = new NotificationProxy(new InstanceContext(this));
							}
							if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy)) {
								_proxy.NotifyUserAsync(pelvovanGatePriority, notification, action, type, duration, description);
							}
						}

					}
				}
				catch (Exception exception) {
					// Any failure, forwarding included, is logged at low priority and not
					// rethrown, since the caller has already returned.
					ILogger objLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					objLogger.Log("Notification: " + exception.Message, Category.Information, Priority.Low);
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		public void NotifyUserRestartAsync(string notification) {
			var thread = new Thread(delegate() {
				try {
					if (_isRightProcess) {
						if (_notificationPL == null) {
							_notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
						}
						Action action1 = () => {
							if (_notificationPL != null) {
								_notificationPL.NotifyUserRestartAsync(notification);
							}
						};
						AppCore.UIDispatcher.Invoke(action1, DispatcherPriority.DataBind);
					}
					else {
						if (_utility.LaunchVCSystemTrayProcess()) {
							if (ProxyIsBroken()) {
								_proxy.Abort();
								_proxy = new NotificationProxy(new InstanceContext(this));
							}
							if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy)) {
								_proxy.NotifyUserRestartAsync(notification);
							}
						}

					}
				}
				catch (Exception exception) {
					ILogger objLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					objLogger.Log("Notification: " + exception.Message, Category.Information, Priority.Low);
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Runs synchronously on the caller's thread, unlike the asynchronous calls.
		/// </summary>
		public void ExecuteNotificationAction(string action) {
			if (_isRightProcess) {
				try {
					string strAction = string.Empty;

					// The action is passed as given when it starts with "-" or equals
					// "ViewMessages"; otherwise "-" is prepended, so "update" becomes "-update". A
					// null or empty action starts the program with no arguments.
					if (!string.IsNullOrEmpty(action)) {
						if (action.StartsWith("-")) {
							strAction = action;
						}
						else if (string.Equals("ViewMessages", action)) {
							strAction = action;
						}
						else {
							strAction = "-";
							strAction += action;
						}
					}
					// Started without waiting, after the signature check in LaunchTargetProcess.
					_utility.LaunchTargetProcess("norlalia.exe", strAction, false);
				}
				catch (Exception ex) {
					ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					logger.Log("Could not launch NorlaLia.exe", Category.Error, Priority.Medium);
					logger.Log(ex.Message, Category.Information, Priority.Low);
				}
			}

			else {
				if (_utility.LaunchVCSystemTrayProcess()) {
					if (ProxyIsBroken()) {
						_proxy.Abort();
						_proxy = new NotificationProxy(new InstanceContext(this));
					}
					if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy)) {
						_proxy.ExecuteNotificationAction(action);
					}
				}
			}
		}

		public void ExecuteNotificationRestart() {
			// Runs in whichever process receives the call; nothing is forwarded.
			MiteVel.Utilities.KeyUtilities.SystemInformationWrapper.RestartSystem();
		}

		/// <summary>
		/// Follows the same local-or-forward pattern as NotifyUserAsync, as do the asynchronous
		/// tray and prompt calls below.
		/// </summary>
		public void SetSystemTrayIconAsync(SystemStateIcon iconState) {
			var thread = new Thread(delegate() {
				try {
					if (_isRightProcess) {
						if (_notificationPL == null) {
							_notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
						}
						Action action1 = () => {
							if (_notificationPL != null) {
								_notificationPL.SetSystemTrayIconAsync(iconState);
							}
						};
						AppCore.UIDispatcher.Invoke(action1, DispatcherPriority.DataBind);
					}
					else {
						if (_utility.LaunchVCSystemTrayProcess()) {
							if (ProxyIsBroken()) {
								_proxy.Abort();
								_proxy = new NotificationProxy(new InstanceContext(this));
							}
							if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy)) {
								_proxy.SetSystemTrayIconAsync(iconState);
							}
						}
					}
				}
				catch (Exception exception) {
					ILogger objLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					objLogger.Log("Notification: " + exception.Message, Category.Information, Priority.Low);
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime = 250, TrayIconAnimationBehavior behavior = TrayIconAnimationBehavior.One) {
			var thread = new Thread(delegate() {
				try {
					if (_isRightProcess) {
						if (_notificationPL == null) {
							_notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
						}
						Action action1 = () => {
							if (_notificationPL != null) {
								_notificationPL.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
							}
						};
						AppCore.UIDispatcher.Invoke(action1, DispatcherPriority.DataBind);
					}
					else {
						if (_utility.LaunchVCSystemTrayProcess()) {
							if (ProxyIsBroken()) {
								_proxy.Abort();
								_proxy = new NotificationProxy(new InstanceContext(this));
							}
							if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy)) {
								_proxy.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
							}
						}

					}
				}
				catch (Exception exception) {
					ILogger objLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					objLogger.Log("Notification: " + exception.Message, Category.Information, Priority.Low);
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		public void SetSystemTrayTooltipAsync(string tooltip) {
			var thread = new Thread(delegate() {
				try {
					if (_isRightProcess) {
						if (_notificationPL == null) {
							_notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
						}
						Action action1 = () => {
							if (_notificationPL != null) {
								_notificationPL.SetSystemTrayTooltipAsync(tooltip);
							}
						};
						AppCore.UIDispatcher.Invoke(action1, DispatcherPriority.DataBind);
					}
					else {
						if (_utility.LaunchVCSystemTrayProcess()) {
							if (ProxyIsBroken()) {
								_proxy.Abort();
								_proxy = new NotificationProxy(new InstanceContext(this));
							}
							if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy)) {
								_proxy.SetSystemTrayTooltipAsync(tooltip);
							}
						}

					}
				}
				catch (Exception exception) {
					ILogger objLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					objLogger.Log("Notification: " + exception.Message, Category.Information, Priority.Low);
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		public void LaunchControlPanelNotificationAreaIcons() {
			try {
				using (var process = new Process()) {
					// Opens the Control Panel page for notification area icons in this process; a
					// failure to start is logged, not thrown.
					var info = new ProcessStartInfo("control.exe") {
						Arguments = "/name Microsoft.NotificationAreaIcons",
						UseShellExecute = false,
						RedirectStandardOutput = true,
						CreateNoWindow = true,
						WindowStyle = ProcessWindowStyle.Normal
					};
					process.StartInfo = info;
					process.Start();
				}
			}
			catch (Exception ex) {
				ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
				logger.Log("Failed to launch notification area icons control panel.\n" + ex.Message, Category.Information, Priority.Medium);
			}
		}

		public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox) {
			var thread = new Thread(delegate() {
				try {
					if (_isRightProcess) {
						if (_notificationPL == null) {
							_notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
						}
						Action action1 = () => {
							if (_notificationPL != null) {
								_notificationPL.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
							}
						};
						AppCore.UIDispatcher.Invoke(action1, DispatcherPriority.DataBind);
					}
					else {
						if (_utility.LaunchVCSystemTrayProcess()) {
							if (ProxyIsBroken()) {
								_proxy.Abort();
								_proxy = new NotificationProxy(new InstanceContext(this));
							}
							if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref _proxy)) {
								_proxy.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
							}
						}

					}
				}
				catch (Exception exception) {
					ILogger objLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					objLogger.Log("Notification: " + exception.Message, Category.Information, Priority.Low);
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox, Action<NotificationActionResult> ActionCompleted) {
			// The callback is stored before the prompt is sent, so a result that comes back soon
			// still finds it.
			_actionCompeleted = ActionCompleted;
			NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
		}

		/// <summary>
		/// Duplex callback entry: the console process calls it on the forwarding instance to
		/// deliver a prompt's result, which runs and then clears the stored callback.
		/// </summary>
		public void OnUserActionSelectedCallback(string result, bool NotShowAgain) {
			if (_actionCompeleted != null) {
				var actionResult = new NotificationActionResult() {
					Result = result,
					NotShowAgain = NotShowAgain
				};
				_actionCompeleted(actionResult);
				_actionCompeleted = null;
			}
		}

		public void NotifyActionResult(string result, bool NotShowAgain) {
			if (_isRightProcess) {

				// In the console process _proxy stays null, so this branch is taken. With no
				// recorded client the local callback runs; otherwise the result goes back over
				// that client's callback channel to its OnUserActionSelectedCallback.
				if (_proxy == null) {
					if (Context == null) {
						if (_actionCompeleted != null) {
							var actionResult = new NotificationActionResult() {
								Result = result,
								NotShowAgain = NotShowAgain
							};
							_actionCompeleted(actionResult);
							_actionCompeleted = null;
						}
					}
					else {
						_callBack = Context.GetCallbackChannel<INotificationCallback>();
						_callBack.OnUserActionSelectedCallback(result, NotShowAgain);
					}
				}
			}
			else {


				// Outside the console process the result is delivered straight to the stored
				// callback.
				if (_actionCompeleted != null) {
					var actionResult = new NotificationActionResult() {
						Result = result,
						NotShowAgain = NotShowAgain
					};
					_actionCompeleted(actionResult);
					_actionCompeleted = null;
				}
			}
		}
		#endregion

		#region "Private Methodsss"

		/// <summary>
		/// Created, Opening and Opened count as usable; requires _proxy to be non-null.
		/// </summary>
		private bool ProxyIsBroken() {
			return (_proxy.State == CommunicationState.Closed ||
				_proxy.State == CommunicationState.Closing ||
				_proxy.State == CommunicationState.Faulted);

		}
		#endregion

		#region "VAIOGATE Notification"
		/// <summary>
		/// Registers the text through VGNotification on a background STA thread, then blocks,
		/// checking every second, until that thread ends. Returns the registration result, or false
		/// when an exception was logged.
		/// </summary>
		private bool SendMessageToPelvovanGate(string notification, string action, string description) {
			bool ret = false;
			var thread = new Thread(() => {
				try {

					string strCategory = string.Empty;
					string strViewName = string.Empty;
					var infoLevel = Int32.MaxValue;
					var pelvovanGateImportantLevel = 0;
					var notificationConfig = default(ConfigNotification);
					var vgNotification = new VGNotification();

					//remove any carriage return and line feed
					strViewName = notification.Replace("\r\n\r\n", " ");
					// Replacing the double line-break forms before single ones makes "A\r\n\r\nB"
					// become "A B", with one space rather than two.
					strViewName = strViewName.Replace("\r\n \r\n", " ");
					strViewName = strViewName.Replace("\r\n", " ");
					strViewName = strViewName.Replace("\n", " ");

					// Only these two actions get level 1 and a category; any other keeps level
					// Int32.MaxValue and an empty category. "ViewManageMyUpdate" is sent as
					// "-ViewManageMyUpdate".
					if (action.Equals("-create_disc")) {
						infoLevel = 1;
						pelvovanGateImportantLevel = 0;
						strCategory = "CreateDisc";
					}

					if (action.Equals("ViewManageMyUpdate")) {
						action = "-" + action;
						infoLevel = 1;
						pelvovanGateImportantLevel = 0;
						strCategory = "AtoNose";
					}

					vgNotification.InitialNotificationConfig(strViewName, action, infoLevel, pelvovanGateImportantLevel, description, string.Empty, ref notificationConfig);
					ret = vgNotification.RegisterNotification(strCategory, notificationConfig);

				}
				catch (Exception exception) {
					ILogger objLogger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
					objLogger.Log("Notification: " + exception.Message, Category.Information, Priority.Low);
				}
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// ret is read only after the worker has ended, so the caller sees its final value; the
			// wait grows in whole seconds, one per poll.
			while (thread.IsAlive) {
				Thread.Sleep(1000);
			}
			return ret;
		}


		#endregion
	}
}
