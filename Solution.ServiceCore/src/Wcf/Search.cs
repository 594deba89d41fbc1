using MiteVelToolkit.Search;
using Solution.ServiceCore.ServiceInterface;

namespace Solution.ServiceCore.Wcf
{
    /// <summary>
    /// Receives what the user searches for from another process and hands it to the search
    /// providers of this one.
    /// </summary>
    public class Search : ISearchServiceContract
    {
        public void SearchPacket(string searchTerms)
        {
            var providers = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<SearchProviderManager>();
            if (providers != null)
            {
                providers.Search(searchTerms);
            }
        }
    }
}
