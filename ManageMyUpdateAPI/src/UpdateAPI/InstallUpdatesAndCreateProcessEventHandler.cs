/*
 * Holds bit-valued update-check results, which can be combined with OR, and the update mechanism
 * kinds.
 */
using ManageMyUpdateAPI.DataContract;


namespace ManageMyUpdateAPI.UpdateAPI
{
	public enum AvailableUpdatesResult
	{
		NOUPDATE = 0x0,
		NOTIFICATION = 0x1,
		UPDATEMODULE = 0x2,
		NEWSOFTWARE = 0x4,
		AUTOUPDATE = 0x8
	}

	public enum UpdateMechanismType
	{
		SelfHeal,
		PELVOVANUpdate,
		PELVOVAN = PELVOVANUpdate
	}
}
