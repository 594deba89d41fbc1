/*
 * Duplex client to the notification service in another process, over named pipes with no send or
 * idle timeout. Every contract call, and every connection attempt in WaitForEvent, takes the same
 * static lock. Across all proxies in the process, only one call or connection setup therefore runs
 * at a time. Callers open a proxy through WaitForEvent, which retries for about 25 seconds, before
 * calling through it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.WcfHelper;

namespace NotificationBL.Wcf {
	public class NotificationProxy : DuplexClientBase<INotificationContract>, INotificationContract {
		/// <summary>
		/// Static, so it spans every proxy instance rather than one connection.
		/// </summary>
		private static object _sync = new object();
		/// <summary>
		/// Targets the endpoint of VCHostProcess.VCOut_Process.
		/// </summary>
		public NotificationProxy(InstanceContext callbackInstance)
			: this(callbackInstance, VCHostProcess.VCOut_Process) {
		}

		/// <summary>A proxy to the notification service that the process hosts.</summary>
		public NotificationProxy(InstanceContext callbackInstance, VCHostProcess process)
			: base(callbackInstance, new NetNamedPipeBinding() {
				ReceiveTimeout = TimeSpan.MaxValue,
				SendTimeout = TimeSpan.MaxValue
			}, ProcessWCFHost<Notification, INotificationContract>.EndpointAddress(process)) {
		}

		#region INotificationContract Members
		/// <summary>
		/// Each contract method forwards one call on Channel while holding _sync, which is released
		/// in finally only if it was acquired.
		/// </summary>
		public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.NotifyUserAsync(pelvovanGatePriority, notification, action, type, duration, description);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.NotifyUserForProblemsAsync(notification, action, itemsState, type, duration);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void NotifyUserRestartAsync(string notification) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.NotifyUserRestartAsync(notification);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void ExecuteNotificationAction(string action) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.ExecuteNotificationAction(action);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void ExecuteNotificationRestart() {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.ExecuteNotificationRestart();
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void SetSystemTrayIconAsync(SystemStateIcon iconState) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.SetSystemTrayIconAsync(iconState);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime,
			TrayIconAnimationBehavior behavior) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void SetSystemTrayTooltipAsync(string tooltip) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.SetSystemTrayTooltipAsync(tooltip);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void LaunchControlPanelNotificationAreaIcons() {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.LaunchControlPanelNotificationAreaIcons();
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}

		public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox) {
			bool lockTaken = false;
			try {
				Monitor.Enter(_sync, ref lockTaken);
				Channel.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
		}
		#endregion

		/// <summary>
		/// Replaces instance with a new proxy and tries Open up to 50 times, aborting and replacing
		/// the proxy and sleeping 500 ms after each failure. A service that never answers therefore
		/// costs 50 sleeps, 25 seconds, plus the failed opens. Returns true when an Open succeeded;
		/// on failure instance is left as an unopened proxy.
		/// </summary>
		public static bool WaitForEvent(InstanceContext callbackInstance, ref NotificationProxy instance) {
			bool waitForEvent = false;
			bool lockTaken = false;
			try {
				// Holding _sync for the whole retry loop makes every other call through any proxy
				// wait until the loop ends.
				Monitor.Enter(_sync, ref lockTaken);
				int i = 0;
				instance = new NotificationProxy(callbackInstance);
				for (; i < 50; i++) {
					try {
						instance.Open();
						break;
					}
					catch {
						instance.Abort();
						instance = new NotificationProxy(callbackInstance);
						Thread.Sleep(500);
					}
				}
				// i reaches 50 only when every attempt failed, because a successful Open breaks
				// out first.
				if (i != 50) {
					waitForEvent = true;
				}
			}
			finally {
				if (lockTaken) Monitor.Exit(_sync);
			}
			return waitForEvent;
		}
	}
}
