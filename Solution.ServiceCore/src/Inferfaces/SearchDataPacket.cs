/*
 * Wraps a search string as a packet: the constructor hands it to the base class and GetData
 * returns the stored Data.
 */
using System.Xml.Serialization;

namespace Solution.ServiceCore.Inferfaces
{
    public class SearchDataPacket : BasePacket
    {
            public SearchDataPacket(string data)
                : base(data)
            {
            }

            public override string GetData()
            {
                return Data;
            }
    }
}
