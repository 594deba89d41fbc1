using System.ServiceModel;
namespace ManageMySoftwareAPI.CrossProcessCommunication
{

    //Duplex communication is event-driven communication between client and service.
    //Duplex communication provides the ability of bi-directional communication between the client and the service. In this form of communication, there is a widespread contract between the client and the service. This communication mechanism is also called as event based system, where the server can call operations on client application.
    //Duplex contracts must specify a type other than the service type, which is referred as call back type, for the callback contract. 
    [ServiceContract(CallbackContract = typeof(IManageMySoftwareCallBack))]
    public interface ISoftwareServiceContract
    {
        /// <summary>
        /// Every call may be answered through IManageMySoftwareCallBack; the client must supply
        /// that callback, which needs a duplex binding.
        /// </summary>
        [OperationContract]
        bool LaunchProgram(string strUninstaller, string strUninsallParameter, string path, bool bWait, SoftwareItem softwareItem, bool bIsRestore);

        [OperationContract]
        bool InstallSoftwareItem(SoftwareItem softwareItem, bool bRestoreClicked);

        [OperationContract]
        bool RestoreSoftwareItem(SoftwareItem softwareItem);
    }

    /// <summary>
    /// A plain request-reply contract with no callback, separate from the duplex software service.
    /// </summary>
    [ServiceContract]
    public interface ISoftwareManagerCompleteContract
    {
        [OperationContract]
        void NotifyCompletedStatus(bool bSuccess);

        [OperationContract]
        void RefeshUpdateBtn();
    }


    
    /// <summary>
    /// Callback side of ISoftwareServiceContract. OnFinishCallBack is one-way, so the service does
    /// not wait for the client to handle it and gets back no result or fault.
    /// </summary>
    public interface IManageMySoftwareCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnFinishCallBack(bool result);
    }
}
