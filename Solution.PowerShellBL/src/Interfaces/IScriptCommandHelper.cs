/*
 * Contract for building a PowerShell runspace Command from a script file and its parameter
 * strings.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Solution.PowerShellBL.Interfaces
{
    public interface IScriptCommandHelper
    {
        Command CreateCommand(string scriptFile, IEnumerable<string> parameters);
    }

}
