using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace MiteVelToolkit.Search
{
    /// <summary>A part that answers the shell's search box.</summary>
    public interface ISearchProvider
    {
        void Search(string searchTerms);
    }

    /// <summary>
    /// Hands what the user types in the shell's search box to every search provider loaded.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SearchProviderManager
    {
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<ISearchProvider> _providers = new ISearchProvider[0];

        public void Search(string searchTerms)
        {
            foreach (var provider in _providers)
            {
                provider.Search(searchTerms);
            }
        }
    }
}
