using System.Collections.Generic;
using System.Windows.Threading;
using MiteVelToolkit.App;

namespace MiteVelToolkit.App.AppCore
{
    /// <summary>
    /// The process-wide state every part of the suite shares: which host process this is, the
    /// service that resolves exports, the UI dispatcher, a property bag, the state manager and the
    /// WCF hosts the plug-ins open.
    /// </summary>
    public static class AppCore
    {
        private static readonly Dictionary<string, object> _propertyBag = new Dictionary<string, object>();
        private static readonly WcfHostRegistry _wcfHosts = new WcfHostRegistry();

        /// <summary>
        /// Set by each program's bootstrapper (ConfigureHost); plug-ins branch on it.
        /// </summary>
        public static VCHostProcess HostProcess { get; set; }

        /// <summary>
        /// Resolves exports from the program's composition container. Set by the bootstrapper (or
        /// the plug-in harness) before any plug-in runs.
        /// </summary>
        public static IApplicationService ApplicationService { get; set; }

        /// <summary>
        /// The dispatcher of the shell's UI thread. The main window sets it once it exists.
        /// </summary>
        public static Dispatcher UIDispatcher { get; set; }

        /// <summary>
        /// Values shared between parts that don't know each other, such as "PluginsLoading" (an
        /// EventWaitHandle set while no plug-in is loading) and "IsVideoTestActive".
        /// </summary>
        public static IDictionary<string, object> PropertyBag
        {
            get { return _propertyBag; }
        }

        public static MiteVelToolkit.StateManager.StateManager StateManager { get; set; }

        /// <summary>
        /// The WCF hosts the plug-ins of this process have opened, by name.
        /// </summary>
        public static WcfHostRegistry WcfHosts
        {
            get { return _wcfHosts; }
        }
    }
}
