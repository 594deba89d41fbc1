/*
 * Key for a day's process dictionary: equal when both name and version strings match, with the
 * hash cached and recomputed whenever either property is set.
 */
using System;

namespace Analyzer
{
    class ProcessNameNVer
    {
        private string procName;
        private string version;
        private int hash = 17;

        public ProcessNameNVer(string procName, string version)
        {
            this.procName = procName;
            this.version = version;
            updateHash();
        }

        public string ProcName
        {
            get { return procName; }
            set { procName = value; updateHash(); }
        }

        public string Version
        {
            get { return version; }
            set { version = value; updateHash(); }
        }

        private void updateHash()
        {
            // With both strings non-null, the hash is (17*23 + name hash)*23 + version hash. A
            // null name makes the partial value 0, and a null version makes the whole hash 0.
            hash = 17;
            hash = procName != null ? hash * 23 + procName.GetHashCode() : 0;
            hash = version != null ? hash * 23 + version.GetHashCode() : 0;
        }

        public override bool Equals(object other)
        {
            if (other == null) return false;
            ProcessNameNVer otherProcNNVer = (ProcessNameNVer) other;
            return (this.procName == otherProcNNVer.procName &&
                   this.version == otherProcNNVer.version);
        }

        public override int GetHashCode()
        {
            return hash;
        }

    }
}
