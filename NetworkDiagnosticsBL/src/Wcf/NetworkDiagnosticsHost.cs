/*
 * Hosts NetworkDiagnostics as the service for INetworkDiagnosticsServiceContract through
 * AgentWcfHost, adding nothing of its own.
 */
using NetworkDiagnosticsAPI;
using NetworkDiagnosticsAPI.Entities;
using System.ServiceModel;
using NetworkDiagnosticsAPI.CrossProcessCommunication;

using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.App.AppCore;

namespace NetworkDiagnosticsBL.Wcf
{
    public class NetworkDiagnosticsHost : AgentWcfHost<NetworkDiagnostics, INetworkDiagnosticsServiceContract>
    {
    }
}
