namespace NetworkDiagnosticsAPI.Entities
{
    public interface IGetRouterInfoCallBack
    {
        /// <summary>
        /// Receives the router list once the asynchronous lookup completes.
        /// </summary>
        void FindComplete(RouterInfo[] routerInfo);
    }
}
