/*
 * Declares a WCF host for cross-process communication by closing ProcessWCFHost over its service
 * and contract types.
 */
using MiteVelToolkit.CrossProcessCommunication;
using MiteVelToolkit.WcfHelper;

namespace NorlaLia.Wcf
{
    class CrossProcessCommunicationHost : ProcessWCFHost<CrossProcessCommunication, ICrossProcessCommunicationContract>
    {
    }
}
