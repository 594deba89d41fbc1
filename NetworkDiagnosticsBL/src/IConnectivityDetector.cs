namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// One check of whether a part of the way out (the gateway, the internet) can be reached.
    /// </summary>
    interface IConnectivityDetector
    {
        bool IsConnected();
    }
}
