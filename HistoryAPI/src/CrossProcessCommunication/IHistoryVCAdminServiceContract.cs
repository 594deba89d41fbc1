/*
 * Defines a WCF contract whose single operation returns the rescue list as one string.
 */
namespace HistoryAPI.CrossProcessCommunication
{
    using System.ServiceModel;

    using HistoryAPI;

    [ServiceContract]
    public interface IHistoryVCAdminServiceContract
    {
        [OperationContract]
        string GetRescueList();
    }
}
