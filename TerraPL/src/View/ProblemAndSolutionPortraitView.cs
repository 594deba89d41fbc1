using System.ComponentModel.Composition;
using TerraPL.ViewModel;

namespace TerraPL.View
{
    /// <summary>The problems and solutions on a portrait screen: one page at a time.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProblemAndSolutionPortraitView : ProblemAndSolutionView
    {
        [ImportingConstructor]
        public ProblemAndSolutionPortraitView(ProblemAndSolutionViewModel viewModel)
            : base(viewModel, true)
        {
        }
    }
}
