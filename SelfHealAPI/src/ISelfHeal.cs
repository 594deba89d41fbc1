/*
 * Starts self-heal via a navigation manager, or checks updates immediately.
 */
namespace SelfHealAPI
{
	public interface ISelfHeal
	{
		void LaunchSelfHeal(MiteVelToolkit.INavigationManager navigationManager);
		void CheckMiteVelUpdateNow();
	}
}
