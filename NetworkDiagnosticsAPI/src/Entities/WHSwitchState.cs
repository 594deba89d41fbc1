/*
 * Switch states plus the event data carrying one; On aliases WHSwitchStateOn (1), so
 * WHSwitchStateOff gets value 2.
 */
using System;

namespace NetworkDiagnosticsAPI.Entities
{
    public enum WHSwitchState
    {
        WHSwitchStateUnknown,
        WHSwitchStateOn,
        On = WHSwitchStateOn,
        WHSwitchStateOff
    }
    public class WHSwitchStateArgs : EventArgs
    {
        private WHSwitchState _state;
        public WHSwitchState State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
}
