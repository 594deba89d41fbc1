using System.ComponentModel.Composition;
using MiteVelToolkit.BaseClasses;
using TerraPL.View;

namespace TerraPL.ViewModel
{
    /// <summary>The view model of the Solution Center's settings page.</summary>
    [Export]
    public class UnhideConfigViewModel : BaseViewModel
    {
        public UnhideConfigView ConfigView { get; set; }
    }
}
