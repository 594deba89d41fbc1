/*
 * Distinguishes ordinary software updates from system-care updates.
 */
namespace ManageMyUpdateAPI
{
	public enum UpdateType
	{
		Software,
		SystemCare
	}
}
