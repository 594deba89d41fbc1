/*
 * Builds a PowerShell command from a script file. The file is read through CryptFileHelper, and a
 * null read makes CreateCommand return null instead of a command. The script text is wrapped as a
 * script command, and each parameter string is attached as an unnamed argument in the order it was
 * given.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Management.Automation.Runspaces;
using Solution.ServiceCore.Helpers;
using Solution.PowerShellBL.Interfaces;

namespace Solution.PowerShellBL.Scripts
{
    [Export(typeof (IScriptCommandHelper))]
    public class ScriptCommandHelper : IScriptCommandHelper
    {
        #region Implementation of IScriptCommandHelper

        public Command CreateCommand(string scriptFile, IEnumerable<string> parameters)
        {
            string scriptText = CryptFileHelper.ReadFile(scriptFile);
            if (scriptText == null)
            {
                return null;
            }

            // The true flag makes PowerShell treat the text as script contents, not as the name of
            // a command to look up.
            var scriptCommand = new Command(scriptText, true);
            if (parameters != null)
            {
                var parametersList = new Collection<CommandParameter>();
                // Because the parameters have no names, PowerShell binds them by position, so the
                // caller's order must match the script's parameter order.
                foreach(var unnamedParameter in parameters)
                {
                    var commandParameter = new CommandParameter(null, unnamedParameter); // unnamed param
                    parametersList.Add(commandParameter);
                    scriptCommand.Parameters.Add(commandParameter);
                }
            }
            return scriptCommand;
        }

        #endregion
    }
}
