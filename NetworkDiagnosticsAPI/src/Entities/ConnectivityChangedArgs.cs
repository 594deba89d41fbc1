/*
 * Event data for the connectivity-changed events, holding a single IsConnected flag.
 */
using System;

namespace NetworkDiagnosticsAPI.Entities
{
    public class ConnectivityChangedArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
