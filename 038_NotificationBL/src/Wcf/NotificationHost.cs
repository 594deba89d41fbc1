using MiteVelToolkit.APIs;

namespace NotificationBL.Wcf
{
	public class NotificationHost : MiteVelToolkit.WcfHelper.AbstractWcfHost<Notification, INotificationContract>
	{
	}
}
