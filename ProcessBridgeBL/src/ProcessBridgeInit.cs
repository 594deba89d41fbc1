using System;
using System.ComponentModel.Composition;
using System.Threading;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub.ProcessBridge;
using MiteVelToolkit.Plugins;

namespace ProcessBridgeBL
{
    /// <summary>
    /// This is the PB's entry point class and acts as a bridge to forward the command first to the target process
    /// if needed (either Download or Update) and next to the local process (either Notification or Installation).
    /// Also it associate the base PB's URLs with this process.
    /// To be loaded, this class should be in a seperate dll (ProcessBridgeBL.dll).
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProcessBridgeInit : IModuleInit
    {
        public bool IsInitialized
        {
            get;
            set;
        }

        public bool IsPublishedInstall { get; set; }

        /// <summary>
        /// Used to initialize the PB's proxy (mostly to associate its base URL per WCF host)
        /// </summary>
        public void Initialize()
        {
            // Set before subscribing and opening; cleared again if the host fails to open.
            IsInitialized = true;
            IsPublishedInstall = false;
            CrossModuleCommunication<CrossProcessCommandXME>.Subscribe(ParseCommandLine, DispatchThread.Dispatcher);
            OpenProcessBridgeHost();
        }

        public void ConfigureLocalization()
        {
        }
        /// <summary>
        /// Relays the command through the process bridge. We don't want the GUI to
        /// know anything about this.
        /// </summary>
        void ParseCommandLine(CrossProcessCommandXME xme)
        {
            string strCommand = xme.Command;

            // Null or empty commands are ignored, including ones already cleared after an earlier
            // forward.
            if (string.IsNullOrEmpty(strCommand))
                return;

            ProcessBridge processBridgeBC = new ProcessBridge();
            processBridgeBC.PublishCommandToTargetProcess(xme);  
            
            //We must null the command on the reverse chain to remove any ambiguities for a second processing
            xme.Command = string.Empty;            
        }

        /// <summary>
        /// Register WCF host
        /// </summary>
        private void OpenProcessBridgeHost()
        {
            // Opening runs on its own thread, so Initialize returns without waiting for the host
            // to open.
            Thread myThread = new Thread(delegate()
            {
                try
                {
                    ProcessBridgeBL.WCFServer.ProcessBridgeHost myHost = new ProcessBridgeBL.WCFServer.ProcessBridgeHost();
                    myHost.Open();
                    // Registration happens only after Open returns; if construction or Open
                    // throws, the host is not registered and the failure is logged.
                    AppCore.WcfHosts.RegisterHost("ProcessBridgeBL", myHost);
                }
                catch (Exception ex)
                {
                    IsInitialized = false;
                    var service = AppCore.ApplicationService;
                    ILogger logger = service != null ? service.GetInstanceOf<ILogger>() : null;
                    if (logger != null)
                    {
                        logger.Log("ProcessBridge: the bridge host failed to open: " + ex, Category.Exception, Priority.High);
                    }
                }
            });

            // Background, so this thread never keeps the process alive at shutdown.
            myThread.IsBackground = true;
            myThread.Start();
        }
    }
}
