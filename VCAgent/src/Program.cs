using Solution.Updater.Utility;

namespace VCAgent
{
    /// <summary>
    /// The high-privilege agent: it opens the high-privilege helper, the network diagnostics, the
    /// metrics store and the advanced tools' agent services. "VCAgent.exe /haltall" stops it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return HostProcessHarness.Main("VCAgent", args);
        }
    }
}
