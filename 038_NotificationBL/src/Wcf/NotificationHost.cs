/*
 * Hosts Notification as the INotificationContract service through the toolkit's process WCF host.
 */
using MiteVelToolkit.APIs;

namespace NotificationBL.Wcf
{
	public class NotificationHost : MiteVelToolkit.WcfHelper.ProcessWCFHost<Notification, INotificationContract>
	{
	}
}
