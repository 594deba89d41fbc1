using System.Runtime.Serialization;

namespace Solution.ServiceCore.Inferfaces
{
    /// <summary>
    /// A packet of text data sent between the engine's processes.
    /// </summary>
    [DataContract]
    public abstract class BasePacket : IPacket
    {
        protected BasePacket(string data)
        {
            Data = data;
        }

        [DataMember]
        public string Data { get; set; }

        public abstract string GetData();
    }
}
