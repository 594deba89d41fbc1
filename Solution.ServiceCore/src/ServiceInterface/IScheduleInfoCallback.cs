/*
 * Declares the WCF callback that delivers schedule data packets or a clear signal to clients; both
 * calls are one-way, so senders get no reply.
 */
using System.ServiceModel;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Wcf;

namespace Solution.ServiceCore.ServiceInterface
{
    [ServiceContract]
    public interface IScheduleInfoCallback
    {
        [OperationContract(IsOneWay = true)]
        void UpdateScheduleData(ScheduleDataPacket data);

        [OperationContract(IsOneWay = true)]
        void ClearScheduleData();
    }

}
