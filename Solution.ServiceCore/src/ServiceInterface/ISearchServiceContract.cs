/*
 * Declares a WCF service operation that accepts search terms as a string.
 */
namespace Solution.ServiceCore.ServiceInterface
{
    using System.ServiceModel;

    [ServiceContract]
    public interface ISearchServiceContract
    {
        [OperationContract]
        void SearchPacket(string searchTerms);
    }
}
