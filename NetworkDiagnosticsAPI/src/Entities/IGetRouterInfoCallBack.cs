using System.ServiceModel;

namespace NetworkDiagnosticsAPI.Entities
{
    public interface IGetRouterInfoCallBack
    {
        /// <summary>
        /// Receives the router list once the asynchronous lookup completes. Across processes it is
        /// the callback contract of INetworkDiagnosticsServiceContract.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void FindComplete(RouterInfo[] routerInfo);
    }
}
