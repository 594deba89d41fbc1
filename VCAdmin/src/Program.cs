using Solution.Updater.Utility;

namespace VCAdmin
{
    /// <summary>
    /// The administrative service: it opens the self-heal, update, software and premium tools'
    /// services, the drive test's launch services and the licence facade. "VCAdmin.exe /haltall"
    /// stops it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return HostProcessHarness.Main("VCAdmin", args);
        }
    }
}
