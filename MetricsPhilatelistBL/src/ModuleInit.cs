/*
 * Initializes the metrics module. In the agent process it opens the metrics WCF host and registers
 * it, so other processes can forward uploads to it. In every process it subscribes to the
 * plugin-load notification on the UI thread.
 */
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using System.ComponentModel.Composition;
using MetricsPhilatelistBL.MetricsWCF;


namespace MetricsPhilatelistBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit:IModuleInit
	{
		public bool IsInitialized
		{
			get;
			set;
		}

	    public bool IsPublished
	    {
	        get;
	        set;
	    }


        public void Initialize()
		{
			IsInitialized = true;
			IsPublished = false;

            // Only the agent hosts the service, which matches UploadMetrics: it uploads directly
            // in the agent and uses the proxy everywhere else.
            if (AppCore.HostProcess == VCHostProcess.agent)
			{
				// Open the metrics host so 
                // PELVOVAN Care Module can communicate with it.
                MetricsHost metricsHost = new MetricsHost();
                metricsHost.Open();
                AppCore.WcfHosts.RegisterHost("MetricsPhilatelist", metricsHost);
            }

			CrossModuleCommunication<PluginLoadXME>.Subscribe(OnPluginsLoadedAndInitialized, DispatchThread.UiThread);
			
		}

        private void OnPluginsLoadedAndInitialized(PluginLoadXME obj)
        {
        }

        public void ConfigureLocalization()
        {
            // do nothing currently.
        }
        
    }
}
