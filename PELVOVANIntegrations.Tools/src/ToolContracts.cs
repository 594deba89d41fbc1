using System.Collections.Specialized;
using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    /// <summary>A third-party tool as the suite shows it: its name, text, branding, and whether its licence lets it run.</summary>
    public interface ICommonTool
    {
        string ToolName { get; }
        string ToolDescription { get; }
        string ToolBranding { get; }
        bool CanRun { get; }
    }

    /// <summary>
    /// The memory optimizer. The tool runs in the administrative service; a client sets LocalCallback
    /// (its own process) or gets the callbacks over the duplex channel.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IMemoryOptimizerCallback))]
    public interface IMemoryOptimizer
    {
        IMemoryOptimizerCallback LocalCallback { get; set; }

        [OperationContract(IsOneWay = true)]
        void StartAnalyze(StringDictionary options);

        /// <summary>Options: "deep" = "True" or "False".</summary>
        [OperationContract(IsOneWay = true)]
        void StartCompaction(StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void Cancel();
    }

    public interface IMemoryOptimizerCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate);

        /// <summary>The tool's analysis, an XML report (summary@free_memory, used_memory), or empty when it failed.</summary>
        [OperationContract(IsOneWay = true)]
        void OnAnalyzeComplete(string result);

        [OperationContract(IsOneWay = true)]
        void OnCompactionComplete(string result);

        [OperationContract(IsOneWay = true)]
        void OnToolStart(ToolTypes tool, ToolOperations operation);

        [OperationContract(IsOneWay = true)]
        void OnToolEnd(ToolTypes tool, ToolOperations operation);
    }

    /// <summary>The network optimizer, run in the administrative service like the memory optimizer.</summary>
    [ServiceContract(CallbackContract = typeof(INetworkOptimizerCallBack))]
    public interface INetworkOptimizer
    {
        INetworkOptimizerCallBack LocalCallback { get; set; }

        [OperationContract(IsOneWay = true)]
        void StartAnalyze(NetworkConnectionTypes type, StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void StartOptimize(NetworkConnectionTypes type, StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void Cancel();
    }

    public interface INetworkOptimizerCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate);

        [OperationContract(IsOneWay = true)]
        void OnToolStart(ToolTypes tool, ToolOperations operation);

        [OperationContract(IsOneWay = true)]
        void OnToolEnd(ToolTypes tool, ToolOperations operation);

        [OperationContract(IsOneWay = true)]
        void OnOptimizeComplete();

        /// <summary>True when the connection's settings are already optimized.</summary>
        [OperationContract(IsOneWay = true)]
        void OnAnalyzeComplete(bool result);
    }

    /// <summary>The program optimizer (defragments and places a drive's program files), run in the administrative service.</summary>
    [ServiceContract(CallbackContract = typeof(IProgramOptimizerCallBack))]
    public interface IProgramOptimizer
    {
        IProgramOptimizerCallBack LocalCallback { get; set; }

        [OperationContract]
        bool IsOptimizing();

        [OperationContract]
        bool IsAnalyzing();

        /// <summary>The drive being worked on, as its letter.</summary>
        [OperationContract]
        string GetCurrentDrive();

        [OperationContract(IsOneWay = true)]
        void StartAnalyze(char drive, StringDictionary options);

        /// <summary>Options: "deep" and "DeleteJunkFiles" = "True" or "False".</summary>
        [OperationContract(IsOneWay = true)]
        void StartOptimize(char drive, StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void Cancel();
    }

    public interface IProgramOptimizerCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate);

        /// <summary>The drive's analysis, an XML report (summary@volume_letter, entropy_pct, ...), or empty.</summary>
        [OperationContract(IsOneWay = true)]
        void OnAnalyzeComplete(string result);

        /// <summary>The optimization's report; empty when the service saved it to OptimizeResult.xml or it failed.</summary>
        [OperationContract(IsOneWay = true)]
        void OnOptimizeComplete(string result);

        [OperationContract(IsOneWay = true)]
        void OnToolStart(ToolTypes tool, ToolOperations operation);

        [OperationContract(IsOneWay = true)]
        void OnToolEnd(ToolTypes tool, ToolOperations operation);

        /// <summary>A new picture of the drive's layout (volume = the drive letter's code).</summary>
        [OperationContract(IsOneWay = true)]
        void OnImageChanged(byte volume, byte[] bitmap);

        [OperationContract(IsOneWay = true)]
        void OnImageComplete(byte volume, string data);
    }

    public enum ToolOperations
    {
        None,
        Compatibility,
        QuickScan,
        Scan
    }

    public enum ToolTypes
    {
        DiskDefrag,
        ProgramAccelerator,
        MemoryMechanic,
        PCCleanup,
        RegistryCleaner,
        RegistryCompactor,
        NetBooster
    }

    public enum NetworkConnectionTypes
    {
        Ethernet,
        Wired,
        Wireless
    }
}
