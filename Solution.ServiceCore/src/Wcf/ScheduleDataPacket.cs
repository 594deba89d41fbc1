using System.Runtime.Serialization;
using Solution.ServiceCore.Inferfaces;

namespace Solution.ServiceCore.Wcf
{
    /// <summary>
    /// The schedule data the engine sends to a client that asked to be kept in step.
    /// </summary>
    [DataContract]
    public class ScheduleDataPacket : BasePacket
    {
        public ScheduleDataPacket(string data)
            : base(data)
        {
        }

        public override string GetData()
        {
            return Data;
        }
    }
}
