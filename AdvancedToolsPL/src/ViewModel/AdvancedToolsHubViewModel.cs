using System.ComponentModel.Composition;
using MiteVelToolkit.BaseClasses;

namespace AdvancedToolsPL.ViewModel
{
    /// <summary>
    /// The tiles of the advanced tools' hub: every IHubItem exported for "ADVANCED_TOOLS", by priority.
    /// </summary>
    [Export]
    public class AdvancedToolsHubViewModel : BaseHubViewModel
    {
        public AdvancedToolsHubViewModel()
            : base("ADVANCED_TOOLS")
        {
        }
    }
}
