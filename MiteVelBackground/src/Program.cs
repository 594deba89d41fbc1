using Solution.Updater.Utility;

namespace MiteVelBackground
{
    /// <summary>
    /// The background collector: "-getcollectdata" collects the power-on times, "-uploaddata" logs
    /// them as metrics. "MiteVelBackground.exe /haltall" stops it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return HostProcessHarness.Main("MiteVelBackground", args);
        }
    }
}
