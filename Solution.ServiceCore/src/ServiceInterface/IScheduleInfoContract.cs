/*
 * Declares the WCF service where a client starts or stops schedule synchronization; sessions are
 * required, and updates come back through IScheduleInfoCallback.
 */
using System.ServiceModel;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Wcf;

namespace Solution.ServiceCore.ServiceInterface
{
    [ServiceContract(
        CallbackContract = typeof(IScheduleInfoCallback),
        SessionMode = SessionMode.Required)]
    public interface IScheduleInfoContract
    {
        [OperationContract(IsOneWay = true)]
        void StartSynchronization();

        [OperationContract(IsOneWay = true)]
        void StopSynchronization();
    }
}
