/*
 * Defines three states for whether a process exists, and for which user.
 */
namespace VCSystemTray
{
    public enum ProcessStatus
    {
        EXIST_CURRENTUSER,
        EXIST_NOT_CURRENTUSER,
        NOT_EXIST
    }
}
