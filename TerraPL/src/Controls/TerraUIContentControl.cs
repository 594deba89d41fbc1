/*
 * Base user control with an empty, overridable InitializeViewModel hook for subclasses.
 */
using System.Windows;
using System.Windows.Controls;

namespace TerraPL.Controls
{
    public class TerraUIContentControl : UserControl
    {
        public virtual void InitializeViewModel()
        {
        }
    }
}
