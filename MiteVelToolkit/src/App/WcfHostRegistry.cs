using System.Collections.Generic;
using MiteVelToolkit.Logger;

namespace MiteVelToolkit.App
{
    /// <summary>
    /// The WCF hosts that the plug-ins of a process open, kept by name so that they live as long as
    /// the process and a second registration under the same name replaces the first. Each one is
    /// logged, so a process's log tells which of its services opened.
    /// </summary>
    public class WcfHostRegistry
    {
        private readonly Dictionary<string, object> _hosts = new Dictionary<string, object>();

        public void RegisterHost(string name, object host)
        {
            lock (_hosts)
            {
                _hosts[name] = host;
            }
            var service = AppCore.AppCore.ApplicationService;
            ILogger logger = service != null ? service.GetInstanceOf<ILogger>() : null;
            if (logger != null)
            {
                logger.Log("WCF host " + name + " registered", Category.Info, Priority.Low);
            }
        }
    }
}
