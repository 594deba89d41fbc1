/*
 * Exposes the Win32 registry change-notification filter flags as read-only Int64 properties; each
 * is a distinct bit, so callers can combine them with bitwise OR.
 */
using System;

namespace NetworkDiagnosticsBL.RegistryMgr
{
    public class RegChangeNotifyFilter
    {
        public static Int64 REG_NOTIFY_CHANGE_NAME { get { return 0x00000001L; } }
        public static Int64 REG_NOTIFY_CHANGE_ATTRIBUTES { get { return 0x00000002L; } }
        public static Int64 REG_NOTIFY_CHANGE_LAST_SET { get { return 0x00000004L; } }
        public static Int64 REG_NOTIFY_CHANGE_SECURITY { get { return 0x00000008L; } }
    }
}
