using System.Threading;
using System.Windows;

namespace VCSystemTray
{
    /// <summary>
    /// The tray program's start: it lives until it is shut down (by /haltall or the session's
    /// end), and the bootstrapper does the rest.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>Set by /haltall in any session to stop every tray.</summary>
        public static EventWaitHandle _interProcessGlobalEvent = null;

        /// <summary>Held by the tray of this session; a second start finds it and hands on its arguments.</summary>
        public static EventWaitHandle _interProcessEvent = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            new VCSystemTrayBootstrapper(e.Args).Run();
        }
    }
}
