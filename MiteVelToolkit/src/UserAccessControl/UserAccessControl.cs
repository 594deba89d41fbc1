using System.ComponentModel.Composition;
using System.Security.Principal;
using Microsoft.Win32;

namespace MiteVelToolkit.UserAccessControl
{
    /// <summary>
    /// The state of Windows' User Account Control: whether it is switched off, and whether an
    /// action that needs administrator rights will ask for them (the shield on its button).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserAccessControl
    {
        private const string PolicyKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        /// <summary>True when UAC is switched off (EnableLUA is 0).</summary>
        public bool IsUACDisabled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(PolicyKey))
            {
                var value = key != null ? key.GetValue("EnableLUA") : null;
                return value is int && (int)value == 0;
            }
        }

        /// <summary>True when UAC is on and the program does not run with administrator rights.</summary>
        public bool RequireUACShield()
        {
            return !IsUACDisabled() && !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
