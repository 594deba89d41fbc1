using System.ServiceModel;
using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsAPI.CrossProcessCommunication
{
    /// <summary>
    /// Only part of INetworkDiagnosticsAPI is exposed to other processes. Events are left out
    /// because a WCF contract carries operations, not .NET events. Callers in another process only
    /// see what is listed here. GetRouterInfoAsync's callback object can't be sent: the client's
    /// callback is this contract's callback channel, and the service calls it there.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IGetRouterInfoCallBack))]
    public interface INetworkDiagnosticsServiceContract
    {
        [OperationContract]
        bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo);
        /// <summary>
        /// A WCF out parameter is returned to the client inside the reply message.
        /// </summary>
        [OperationContract]
        bool GetRouterInfoSync(out RouterInfo[] routerInfo);
        [OperationContract]
        bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo);
        [OperationContract]
        bool IsIPAddressValid();
        [OperationContract]
        bool ReleaseIP();
        [OperationContract]
        bool RenewIP();
        [OperationContract]
        bool StartDHCPService();
        [OperationContract]
        bool StartDNSService();
        [OperationContract]
        bool EnableLAN();
        [OperationContract]
        bool DisableLAN();
        [OperationContract]
        bool EnableWLAN();
        [OperationContract]
        bool DisableWLAN();
        [OperationContract]
        bool EnableWWAN();
        [OperationContract]
        bool DisableWWAN();
        [OperationContract]
        bool InitializeConnectivityNotifications();
        [OperationContract]
        bool FinalizeConnectivityNotifications();
    }
}
