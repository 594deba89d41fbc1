/*
 * Gives the base host CrossProcessCommunication and its contract as type arguments; all hosting
 * behaviour comes from ProcessWCFHost.
 */
using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.CrossProcessCommunication;

namespace NorlaLia.Wcf
{
    class CrossProcessCommunicationHost : ProcessWCFHost<CrossProcessCommunication,
                                               ICrossProcessCommunicationContract>
    {
        public CrossProcessCommunicationHost() : base() {}
    }
}
