using Solution.Updater.Utility;

namespace TerraMain
{
    /// <summary>
    /// The solution engine's host: it runs the inference engine and the fixes the Solution Center
    /// sends it through the process bridge. "TerraMain.exe /haltall" stops it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return HostProcessHarness.Main("TerraMain", args);
        }
    }
}
