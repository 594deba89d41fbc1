/*
 * Declares the WCF contracts between the client and the agent service: a generic program launcher,
 * the Iolo scan contract with its callback interface, two Seagate diagnostic contracts and the
 * tools agent contract.
 */
namespace AdvancedToolsBL.ServiceInterface
{
    using AdvancedToolsAPI;


    #region Generic Define
    [System.ServiceModel.ServiceContract]
    public interface IAdvancedToolsServiceContract
    {
        [System.ServiceModel.OperationContract]
        string LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow);
    }
   
    #endregion

    #region Iolo

    /// <summary>
    /// All callbacks are one-way, so the service sends progress, status and finish notices without
    /// waiting for the client.
    /// </summary>
    public interface IIoloToolCallBack
    {
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void OnProgressCallBack(int progress);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void OnStatusCallBack(string status);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void OnScanFinishCallBack(string result);
    }

    /// <summary>
    /// Duplex contract: a client must supply an IIoloToolCallBack implementation, and scan results
    /// come back through OnScanFinishCallBack rather than as return values.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(CallbackContract = typeof(IIoloToolCallBack))]
    public interface IIoloToolSeviceContract
    {
        [System.ServiceModel.OperationContract]
        void StartScan(int item);

        [System.ServiceModel.OperationContract]
        void StopScan();
    }

    #endregion

    #region Seagate

    [System.ServiceModel.ServiceContractAttribute]
    public interface ISeagateFinishServiceContract
    {
        [System.ServiceModel.OperationContract]
        void OnSeagateFinish(FinishStatus status, string reportFileNum);
    }

    [System.ServiceModel.ServiceContractAttribute]
    public interface ISeagateServiceContract
    {
        /// <summary>
        /// One-way, so the caller gets no result or fault back from this call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true)]
        void StartSeagateHDDDiag(bool isShortTest);
    }

    #endregion

    #region Tools Service

    [System.ServiceModel.ServiceContractAttribute]
    public interface IToolsAgentServiceContract
    {
        [System.ServiceModel.OperationContract]
        void RebootToPE();

        [System.ServiceModel.OperationContract]
        bool AbortCurrentHWTest();

        /// <summary>
        /// bIsSSD is passed by ref, so the service's value travels back to the caller separately
        /// from the bool return.
        /// </summary>
        [System.ServiceModel.OperationContract]
        bool IS_SSD(uint index, ref bool bIsSSD);
    }

    #endregion
}
