using MiteVel.Controls;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// The button of the plug-ins' screens: the shell's touch button, which clicks once per touch
    /// as well as with the mouse.
    /// </summary>
    public class TouchButton : TouchPushButton
    {
    }
}
