// Stand-in for the Windows Update Agent's COM type library (WUApiLib): an update session whose
// searcher asks the Windows Update service. That service is Windows': here a search fails as it
// does where the service is stopped (WU_E_SERVICE_STOP).
using System.Runtime.InteropServices;

namespace WUApiLib
{
    public interface IUpdateCollection
    {
        int Count { get; }
    }

    public interface ISearchResult
    {
        IUpdateCollection Updates { get; }
    }

    public interface IUpdateSearcher
    {
        ISearchResult Search(string criteria);
    }

    public class UpdateSessionClass
    {
        public IUpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcher();
        }

        private class UpdateSearcher : IUpdateSearcher
        {
            private const int WU_E_SERVICE_STOP = unchecked((int)0x8024001E);

            public ISearchResult Search(string criteria)
            {
                throw new COMException("The Windows Update service is not available.", WU_E_SERVICE_STOP);
            }
        }
    }
}
