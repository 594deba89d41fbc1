using System;
using MiteVelToolkit.App;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Settings of the network diagnostics, from the suite's configuration (IConfigManager, section
    /// NetworkDiagnostics).
    /// </summary>
    static class NDSettings
    {
        /// <summary>
        /// The hosts the internet check asks, separated by ';' (host or host:port), from the setting
        /// ProbeHosts; the given ones when it is not set.
        /// </summary>
        public static string[] ProbeHosts(params string[] defaults)
        {
            IApplicationService service = AppCore.ApplicationService;
            IConfigManager config = service != null ? service.GetInstanceOf<IConfigManager>() : null;
            string hosts = config != null ? config.GetConfig("NetworkDiagnostics", "ProbeHosts") : null;
            return string.IsNullOrEmpty(hosts) ? defaults : hosts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
