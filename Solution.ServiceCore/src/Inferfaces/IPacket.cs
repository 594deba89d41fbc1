/*
 * Declares a packet that returns its payload as a string.
 */
namespace Solution.ServiceCore.Inferfaces
{
    public interface IPacket
    {
        string GetData();
    }
}
