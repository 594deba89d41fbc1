/*
 * Acts as the module entry point. In the VCAdmin host process it starts a background thread that
 * opens and registers four WCF hosts: the program optimizer, memory and network tools, and
 * IoloCommon. It also listens for the admin shutdown message so the COM objects are released
 * before cleanup is reported. In any other process Initialize only marks the module as
 * initialized.
 */
using MiteVelToolkit.Logger;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.Plugins;
using System.ComponentModel.Composition;
using System.Threading;

 

namespace JalreZa
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IoloInit : IModuleInit
    {
        public void Initialize()
        {
            
            IsInitialized = true;

            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {

                // Opening the hosts on their own thread keeps Initialize from blocking.
                // IsBackground means this thread does not keep the process alive.
                Thread thread = new Thread(this.StartVCAdminIoloHosts);
                thread.IsBackground = true;
                thread.Name = "VCAdmin Iolo Host Thread";
                thread.Priority = ThreadPriority.Normal;
                thread.Start();
                // Subscribes only in VCAdmin, the process that owns the COM objects.
                CrossModuleCommunication<ShutdownVCAdmin>.Subscribe(this.ReleaseObjects);
            }

        }

        private void ReleaseObjects(object o)
        {
            // Reacts only to the "VCAdminShuttingDown" target. After releasing, it publishes
            // "CleanupComplete" on the same channel, so listeners learn the COM objects are gone.
            if (AppCore.HostProcess == VCHostProcess.VCAdmin && ((ShutdownVCAdmin)o).EventTarget == "VCAdminShuttingDown")
            {
                IoloSharedObjects.ReleaseObjects();
                CrossModuleCommunication<ShutdownVCAdmin>.Publish(new ShutdownVCAdmin() { EventTarget = "CleanupComplete" });
            }
        }

        private void StartVCAdminIoloHosts()
        {

            // Each host is opened before it is registered under its name, so a registered host is
            // already listening.
            ProgramAcceleratorWcf.ProgramAcceleratorHost optimizerWcf = new ProgramAcceleratorWcf.ProgramAcceleratorHost();
            optimizerWcf.Open();
            AppCore.WcfHosts.RegisterHost("ProgramOptimizer", optimizerWcf);

            MemoryMechanicWcf.MemoryMechanicHost memoryWcf = new MemoryMechanicWcf.MemoryMechanicHost();
            memoryWcf.Open();
            AppCore.WcfHosts.RegisterHost("MemoryOptimizer", memoryWcf);

            NetBoosterWcf.NetBoosterHost netWcf = new NetBoosterWcf.NetBoosterHost();
            netWcf.Open();
            AppCore.WcfHosts.RegisterHost("NetworkOptimizer", netWcf);

            IoloCommonWcf.IoloCommonHost commonWcf = new IoloCommonWcf.IoloCommonHost();
            commonWcf.Open();
            AppCore.WcfHosts.RegisterHost("IoloCommon", commonWcf);

            // These debug entries are written only after all four hosts have been opened and
            // registered.
            AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered NetworkOptimizer", Category.Debug, Priority.Low);
            AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered MemoryOptimizer", Category.Debug, Priority.Low);
            AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered ProgramOptimizer", Category.Debug, Priority.Low);
            AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered IoloCommon", Category.Debug, Priority.Low);
            
        }
        public void ConfigureLocalization()
        {
            
        }

        public bool IsInitialized { get; set; }
    }
}
