/*
 * MEF startup hook, exported as a shared IModuleInit. Initialize marks the module as initialized
 * and gets a global named event. Only inside the VCAgent host does it open the network diagnostics
 * WCF host, register it under "ND", and then set that event.
 */
using System.ComponentModel.Composition;
using MiteVelToolkit.Plugins;
using MiteVel.Utilities.KeyUtilities;

namespace NetworkDiagnosticsBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class NDModuleInit : IModuleInit
    {
        bool _isInitialized;
        System.Threading.EventWaitHandle eventHandleNet = null;

        public void Initialize()
        {
            IsInitialized = true;
            // The event is set only after the host has been opened and registered. It is not set
            // if the handle comes back null.
            eventHandleNet = SimpleEventSync.GetEventHandle("Global\\VCAgent_ND_WCF_Ready");
            // for VCAgent host.
            if (MiteVelToolkit.App.AppCore.AppCore.HostProcess == MiteVelToolkit.App.VCHostProcess.VCAgent)
            {
                Wcf.NetworkDiagnosticsHost ndHost = new Wcf.NetworkDiagnosticsHost();
                ndHost.Open();
                MiteVelToolkit.App.AppCore.AppCore.WcfHosts.RegisterHost("ND", ndHost);
                // set wcf ready event
                if (eventHandleNet != null) eventHandleNet.Set();
            }
        }

        public void ConfigureLocalization()
        {
        }

        #region IModuleInit Members

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

        #endregion
    }
}
