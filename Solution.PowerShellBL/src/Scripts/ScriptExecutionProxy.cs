/*
 * Declares an internal class that has no members.
 */
namespace Solution.PowerShellBL.Scripts
{
    class ScriptExecutionProxy
    {
    }
}
