using System.Collections.Generic;

namespace MiteVelToolkit.App
{
    /// <summary>
    /// The WCF hosts that the plug-ins of a process open, kept by name so that they live as long as
    /// the process and a second registration under the same name replaces the first.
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
        }
    }
}
