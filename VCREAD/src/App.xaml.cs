using System.Windows;

namespace VCREAD
{
    /// <summary>
    /// Started as "VCREAD.exe RegionFolder" (e.g. US\en-US); the bootstrapper shows the reinstall
    /// wizard, and the program ends when its last window closes.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            VCReadBootstrapper bootstrapper = new VCReadBootstrapper(e.Args);
            bootstrapper.Run();
        }
    }
}
