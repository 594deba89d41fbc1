/*
 * Handles enrollment for the collector service by keeping a "run" value in the same
 * HKEY_LOCAL_MACHINE key that EsrvRegistryReader reads. The value's presence is the enrollment
 * state: IsEnrolled checks it, Enroll writes it, and Unenroll deletes it. Unenroll first asks each
 * collector endpoint to stop, using the port from the service command line and the ports from
 * CollectorInterface's registry subkeys. An Unenroll.tdt marker file under the data directory's
 * UpldReports folder records unenrollment with data deletion. Enroll removes that marker, and
 * Unenroll writes it when deleteData is true.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Analyzer
{
    public class ParticipationController
    {
        const string UnenrollmentFileName = "Unenroll.tdt";
        const string EnrollRegistryValue = "run";
        string EnrollRegistryKey = "";

        public ParticipationController()
        {
            EnrollRegistryKey = globalData.EsrvRegistryPath + globalData.EsrvRegistryKey;            
        }

        public bool Enroll(string intelDataDirectory)
        {
            bool retStatus = false;

            // This does nothing and returns false when already enrolled. It also returns false
            // when the service key does not exist or cannot be opened for writing.
            if(!IsEnrolled())
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey))
                {
                    if (key != null)
                    {
                        // The key is opened again writable because the first handle is read-only.
                        // Errors from SetValue, such as missing write rights, are not caught here.
                        RegistryKey keyWrite = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey, true);
                        if (keyWrite != null)
                        {
                            keyWrite.SetValue(EnrollRegistryValue, 1, RegistryValueKind.DWord);
                            retStatus = true;

                            // Removing the marker only after the value is written means the marker
                            // survives if enrollment fails.
                            DeleteUnenrollmentFile(intelDataDirectory);
                        }
                    }
                }
            }

            return retStatus;
        }

        public bool Unenroll(bool deleteData, string intelDataDirectory, string guid)
        {
            bool retStatus = false;
            if (IsEnrolled())
            {
                CollectorInterface collectorInterface = new CollectorInterface();
                EsrvRegistryReader esrvRegistryReader = new EsrvRegistryReader();

                CollectorStatusObject collectorStatusObject = new CollectorStatusObject(esrvRegistryReader);
                // The port comes from the quoted --port argument in the service command line. It
                // is empty when that argument is absent.
                collectorStatusObject.cmdArgs = "--stop --address 127.0.0.1 --port " + esrvRegistryReader.ExtractPort();                

                // A failed stop request is only logged, so unenrollment goes on even if the
                // collector is still running.
                if (!collectorInterface.RequestESRVCommand(ref collectorStatusObject))
                    globalData.addmsg("Warning: Esrv interface requesting stop failed. Code=" + collectorStatusObject.exitCode);

                CollectorStatusObject collectorStatusObject2 = new CollectorStatusObject(esrvRegistryReader);
                collectorStatusObject2.ports = collectorInterface.GetRegistrySubKeys();
                // One status object is reused for every port, and each request overwrites its
                // cmdArgs before the call.
                foreach (string port in collectorStatusObject2.ports)
                {
                    collectorStatusObject2.cmdArgs = "--stop --address 127.0.0.1 --port " + port;
                    if (!collectorInterface.RequestESRVCommand(ref collectorStatusObject2))
                        globalData.addmsg("Warning: User Esrv interface requesting stop failed. Code=" + collectorStatusObject2.exitCode);
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey))
                {
                    if (key != null)
                    {
                        RegistryKey keyWrite = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey, true);
                        if (keyWrite != null)
                        {
                            try
                            {
                                keyWrite.DeleteValue(EnrollRegistryValue);
                                // True is returned only when the run value is actually deleted.
                                // DeleteValue throws when the value is absent, and that case is
                                // logged as a warning.
                                retStatus = true;
                            }
                            catch (Exception ex)
                            {
                                globalData.addmsg("Warning: Optout cannot delete the reg value " + EnrollRegistryKey + "\\run");
                                globalData.addmsg("Warning: Exception: " + ex.Message.ToString());
                            }
                        }
                        else globalData.addmsg("Warning: Optout cannot open the reg key " + EnrollRegistryKey);
                    }
                    else globalData.addmsg("Warning: Optout cannot open the reg key " + EnrollRegistryKey);
                }

                // The marker is written whether or not deleting the registry value succeeded,
                // provided the method got past the IsEnrolled check.
                if (deleteData)
                {
                    CreateUnenrollmentFile(intelDataDirectory, guid);
                }
            }

            return retStatus;
        }

        public bool IsEnrolled()
        {
            bool retStatus = false;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey))
            {
                if (key != null)
                {
                    // Any value named run counts as enrolled, whatever its type or content,
                    // including a DWORD of 0.
                    if (key.GetValue(EnrollRegistryValue) != null)
                        retStatus = true;
                }
            }
            return retStatus;
        }

        internal void CreateUnenrollmentFile(string intelDataDirectory, string guid)
        {
            string uploadDirectory = Path.Combine(intelDataDirectory, "UpldReports");
            if (!Directory.Exists(uploadDirectory))
            {
                Directory.CreateDirectory(uploadDirectory);
            }

            string unenrollmentFile = Path.Combine(uploadDirectory, UnenrollmentFileName);
            if (File.Exists(unenrollmentFile))
            {
                // The existing file is removed so the new one holds only the two lines written
                // below.
                File.Delete(unenrollmentFile);
            }

            using (TextWriter tw = File.CreateText(unenrollmentFile))
            {
                tw.WriteLine(guid);
                // The timestamp is local time, formatted with the current culture's default
                // DateTime format.
                tw.WriteLine(DateTime.Now);
            }
        }

        internal void DeleteUnenrollmentFile(string intelDataDirectory)
        {
            // Nothing happens when the folder or the file is absent.
            string uploadDirectory = Path.Combine(intelDataDirectory, "UpldReports");
            if (Directory.Exists(uploadDirectory))
            {
                string unenrollmentFile = Path.Combine(uploadDirectory, UnenrollmentFileName);
                if (File.Exists(unenrollmentFile))
                {
                    File.Delete(unenrollmentFile);
                }
            }
        }
    }
}
