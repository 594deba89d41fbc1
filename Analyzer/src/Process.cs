/*
 * Holds machine- and user-wide facts gathered once, in a static constructor, on the first use of
 * sysinfo. It finds the folder that holds the loaded analyzer.dll and reads the application table
 * apptable.csv from it, which maps executable names to a process type and an aggregation flag. It
 * also records the current user's SID and name, and the processor count and names from the
 * registry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics;

namespace Analyzer
{
    /// <summary>
    /// processIgnore is not produced by readProcTable. The table yields only the other three
    /// values.
    /// </summary>
    public enum processType
    {
        processUnknown,
        processApplication,
        processSystem,
        processIgnore
    };

    struct procTableEntry
    {
        internal string exename;
        internal processType type;
        internal bool stop_aggregation;
    }

    static class sysinfo
    {
        internal static int ncores;
        internal static string[] processors;
        internal static System.Security.Principal.SecurityIdentifier sid;
        internal static string username;
        internal static Dictionary<string, procTableEntry> procTable;

        /// <summary>
        /// Each line is exe,kind[,yes]. The name is lowercased. "bg" means system and "fg" means
        /// application, in any case, and any other kind gives processUnknown. A third field of
        /// "yes" sets stop_aggregation. A missing file leaves an empty table with a warning.
        /// </summary>
        private static void readProcTable(string filename)
        {
            procTable = new System.Collections.Generic.Dictionary<string, procTableEntry>();

            if (!System.IO.File.Exists(filename))
            {
                globalData.addmsg("Warning: Application table " + filename + " does not exist.");
                return;
            }
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(filename);
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Any exception, such as a line without a comma, ends reading with a warning
                    // and keeps the entries already added.
                    string[] colons = line.Split(',');
                    procTableEntry pte;
                    pte.exename = colons[0].ToLowerInvariant();
                    if (colons[1].Equals("bg", StringComparison.InvariantCultureIgnoreCase))
                        pte.type = processType.processSystem;
                    else if (colons[1].Equals("fg", StringComparison.InvariantCultureIgnoreCase))
                        pte.type = processType.processApplication;
                    else
                        pte.type = processType.processUnknown;
                    pte.stop_aggregation = false;

                    if (colons.Length > 2)
                    {
                        if (colons[2].Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                            pte.stop_aggregation = true;
                    }

                    // When a name appears more than once, the first line wins.
                    if (!procTable.ContainsKey(pte.exename))
                        procTable.Add(pte.exename, pte);
                }

            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Could not read Application table " + filename + ": Exception " + e.ToString());
            }
        }

        static sysinfo()
        {

            Microsoft.Win32.RegistryKey key;
            Microsoft.Win32.RegistryKey key1;
            System.Security.Principal.WindowsIdentity wi = System.Security.Principal.WindowsIdentity.GetCurrent();
            string dname = null;

            System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
            // The table is looked for beside analyzer.dll as loaded in this process. If that
            // module is not found, "." resolves against the current directory.
            foreach (ProcessModule m in p.Modules)
            {
                if (m.ModuleName.ToLowerInvariant().Equals("analyzer.dll"))
                {
                    dname = m.FileName;
                    break;
                }
            }

            if (dname != null)
            {
                int i = dname.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                dname = dname.Substring(0, i);
            }
            else
                dname = ".";

            readProcTable(dname + "\\apptable.csv");

            try
            {
                sid = wi.User;
            }
            catch (NotImplementedException)
            {
                // Runtimes without Windows accounts have no user SID; the null SID stands for it.
                sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NullSid, null);
            }
            username = wi.Name;

            key = Microsoft.Win32.Registry.LocalMachine;
            // Each numbered subkey counts as one core. If the key is missing, ncores is 0 and
            // processors stays null.
            key1 = key.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor");
            if (key1 != null)
            {
                // subkeys are numbered with 0,1,2..
                ncores = key1.SubKeyCount;
                // each has a registry value "ProcessorNameString"
                processors = new string[ncores];
                for (int i = 0; i < ncores; i++)
                {
                    Microsoft.Win32.RegistryKey key2 = key1.OpenSubKey(i.ToString());
                    // Uses "NONE" when a subkey has no name value.
                    processors[i] = (string)key2.GetValue("ProcessorNameString", "NONE");
                }
            }
            else
                ncores = 0;
        }
    }
}
