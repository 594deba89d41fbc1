using System;

namespace Analyzer
{
    /// <summary>
    /// A Wi-Fi state as the collector's wifi_state string names it, e.g. "connected", "scanning",
    /// "not_ready" or "no_intf". Case, '_', '-' and spaces are ignored; any other string is unknown.
    /// </summary>
    public class WifiState
    {
        public enum Types { unknown, noIntf, notReady, scanning, connected, adHocNetworkFormed, disconnecting, disconnected, associating, discovering, authenticating };

        public Types state = Types.unknown;

        public WifiState(string stateString)
        {
            string name = (stateString ?? "").Replace("_", "").Replace("-", "").Replace(" ", "");
            foreach (Types t in Enum.GetValues(typeof(Types)))
            {
                if (String.Equals(t.ToString(), name, StringComparison.OrdinalIgnoreCase))
                    state = t;
            }
        }
    }
}
