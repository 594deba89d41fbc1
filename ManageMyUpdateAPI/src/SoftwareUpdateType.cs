/*
 * Lists update kinds; NONE aliases Updates, so both are zero.
 */
namespace ManageMyUpdateAPI
{
	public enum SoftwareUpdateType
	{
		Updates,
		NONE = Updates,
		AtoNose,
		NEW_SOFTWARE,
		/// <summary>The self-heal patches.</summary>
		Other
	}
}
