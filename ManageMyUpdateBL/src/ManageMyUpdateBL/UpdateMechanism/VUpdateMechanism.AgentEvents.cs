using System;
using System.Runtime.InteropServices.ComTypes;
using VUAgentLib;

namespace ManageMyUpdateBL.UpdateMechanism
{
    public partial class VUpdateMechanism
    {
        /// <summary>The agent's connection point for its events, and this object's cookie on it.</summary>
        private IConnectionPoint _eventConnectionPoint;
        private int _eventCookie;

        /// <summary>
        /// Advises (registry true) or unadvises this object as the sink of the agent's events
        /// (_IMiteVelObjectEvents) on the agent object's connection point.
        /// </summary>
        private void RegistryCallbackEvent(bool registry)
        {
            if (registry)
            {
                if (_eventConnectionPoint == null)
                {
                    Guid eventsId = typeof(_IMiteVelObjectEvents).GUID;
                    IConnectionPoint connectionPoint;
                    ((IConnectionPointContainer)_objectVUpdate).FindConnectionPoint(ref eventsId, out connectionPoint);
                    connectionPoint.Advise(this, out _eventCookie);
                    _eventConnectionPoint = connectionPoint;
                }
            }
            else if (_eventConnectionPoint != null)
            {
                IConnectionPoint connectionPoint = _eventConnectionPoint;
                _eventConnectionPoint = null;
                connectionPoint.Unadvise(_eventCookie);
            }
        }
    }
}
