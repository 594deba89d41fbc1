/*
 * Exposes five registry root key values as static read-only long properties, each returning a
 * fixed constant.
 */
namespace NetworkDiagnosticsBL.RegistryMgr
{
    public class RegRootKey
    {
        /// <summary>
        /// Root key for registry
        /// </summary>
        public static long HKEY_CLASSES_ROOT
        {
            // The literal 0x80000000 is a uint, so converting to long keeps it positive as
            // 2147483648 rather than a negative int.
            get { return (long)0x80000000; }
        }

        public static long HKEY_CURRENT_USER
        {
            get { return (long)0x80000001; }
        }

        public static long HKEY_LOCAL_MACHINE
        {
            get { return (long)0x80000002; }
        }


        public static long HKEY_USERS
        {
            get { return (long)0x80000003; }
        }

        public static long HKEY_CURRENT_CONFIG
        {
            get { return (long)0x80000005; }
        }
    }
}
