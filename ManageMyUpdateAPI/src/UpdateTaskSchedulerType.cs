/*
 * Names two scheduled task kinds; the Task-suffixed names are aliases.
 */
namespace ManageMyUpdateAPI
{
	public enum UpdateTaskSchedulerType
	{
		RebootOrShutdownPatch, 
		SelfUpdatePatch,
		VuInstallTask = RebootOrShutdownPatch,
		SelfPatchTask = SelfUpdatePatch
	}

}
