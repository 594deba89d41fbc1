/*
 * Hosts Search under its search contract through the generic WCF host base, adding no members.
 */
using Solution.ServiceCore.ServiceInterface;

namespace Solution.ServiceCore.Wcf
{
    public class SearchHost : MiteVelToolkit.WcfHelper.AbstractWcfHost<Search, ISearchServiceContract>
    {
    }
}
