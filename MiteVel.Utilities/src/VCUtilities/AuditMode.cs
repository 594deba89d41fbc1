using System;
using System.ComponentModel.Composition;
using Microsoft.Win32;
using MiteVelToolkit.AuditMode;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Whether Windows runs in audit mode, the maker's set-up before the first user: Windows
    /// sets HKLM\SYSTEM\Setup\AuditInProgress to 1 then. Exported as the parts' IAuditMode.
    /// </summary>
    [Export(typeof(IAuditMode))]
    public class AuditMode : IAuditMode
    {
        private const string SETUP_KEY = @"SYSTEM\Setup";
        private const string AUDIT_IN_PROGRESS = "AuditInProgress";

        public static bool InAudit()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SETUP_KEY))
                {
                    object value = key != null ? key.GetValue(AUDIT_IN_PROGRESS) : null;
                    return value != null && Convert.ToInt32(value) == 1;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsInAuditMode()
        {
            return InAudit();
        }
    }
}
