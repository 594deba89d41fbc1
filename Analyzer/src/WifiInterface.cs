using System;

namespace Analyzer
{
    /// <summary>
    /// The Wi-Fi summary of one interface: its states and their changes, its connections and its
    /// errors, built from the samples in time order.
    /// </summary>
    public class WifiInterface
    {
        /// <summary>
        /// A gap between sample files longer than this ends the open connection, and the time of
        /// the gap is not counted in any state.
        /// </summary>
        static readonly TimeSpan MaxFileGap = TimeSpan.FromMinutes(5);

        public WifiSampleState currState = new WifiSampleState();
        public WifiStateTable wifiStateTable = new WifiStateTable();
        public WifiConnectedTable wifiConnectedTable = new WifiConnectedTable();
        public WifiErrorTable wifiErrorTable = new WifiErrorTable();

        private DateTime lastSampleTime = DateTime.MinValue;
        private ApData connAp;
        private DateTime connStart;
        private int connLevel;

        /// <summary>
        /// The hash and platform are the summary's own; the registry that StoreSample is handed
        /// maps BSSIDs to access points with them, so the interface keeps neither.
        /// </summary>
        public WifiInterface(ApHash hash, Platformisms platform)
        {
        }

        /// <summary>
        /// The sample state is the caller's running state of the file, so it is copied.
        /// </summary>
        public void StoreSample(WifiSampleState sampleState, ApRegistry apRegistry, DateTime sampleTime)
        {
            string lastState = lastSampleTime == DateTime.MinValue ? null : currState.State.state.ToString();
            string lastError = currState.Error;
            currState = new WifiSampleState().CopyFrom(sampleState);

            string state = currState.State.state.ToString();
            wifiStateTable.stateTable.Store(sampleTime, state, lastState == null ? TimeSpan.Zero : sampleTime - lastSampleTime);
            if (lastState != null && lastState != state)
                wifiStateTable.stateTransitTable.Store(sampleTime, lastState + "->" + state);

            // Connected means a BSSID is named in a state that is not down.
            WifiState.Types s = currState.State.state;
            bool connected = currState.ConnBssid != WifiConnectedTable.unkAp && s != WifiState.Types.noIntf
                && s != WifiState.Types.notReady && s != WifiState.Types.disconnected && s != WifiState.Types.disconnecting;
            if (connAp != null && (!connected || connAp.apBSSID != currState.ConnBssid))
                CloseConnection(sampleTime);
            if (connected)
            {
                ApData ap = apRegistry.GetAp(currState.ConnBssid);
                if (connAp == null)
                {
                    connAp = ap;
                    connStart = sampleTime;
                }
                ap.StoreConnection(currState, sampleTime);
                connLevel = currState.ConnLevel;
            }

            // An error is counted when it is first reported, not in every sample that still carries it.
            if (currState.Error != lastError && currState.Error != "NoError")
                wifiErrorTable.Store(sampleTime, currState.Error, connAp == null ? WifiConnectedTable.unkAp : connAp.apId);
            lastSampleTime = sampleTime;
        }

        /// <summary>
        /// Called at the end of each sample file with the gap to the next one (TimeSpan.MaxValue
        /// after the last file).
        /// </summary>
        public void CloseStates(TimeSpan gap, WifiSampleState lastState, DateTime lastTime)
        {
            if (gap <= MaxFileGap)
                return;
            if (connAp != null)
                CloseConnection(lastTime);
            lastSampleTime = DateTime.MinValue;
        }

        private void CloseConnection(DateTime endTime)
        {
            wifiConnectedTable.StoreConnection(connAp.apId, endTime - connStart, connLevel);
            connAp = null;
        }
    }
}
