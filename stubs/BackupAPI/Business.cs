// Stand-in for the backup product's API (BackupAPI.Business, "My Memory Center"): the account, the
// files of the last backup and its date. Its account service can't be had here, so, like an
// account that was never activated, the account is not activated and there is no backup.
using System;

namespace BackupAPI
{
    public static class Business
    {
        public static void GetAccountStatus(ref string accountId, ref bool activated)
        {
            accountId = string.Empty;
            activated = false;
        }

        public static void GetFilesInfo(ref int files, ref int failures, ref int status)
        {
            files = 0;
            failures = 0;
            status = 0;
        }

        public static void GetLastBackupDate(ref DateTime lastBackup)
        {
            lastBackup = DateTime.MinValue;
        }
    }
}
