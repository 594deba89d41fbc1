using System.Windows;
using MiteVelToolkit.PubSub;

namespace SolveAPI
{
    /// <summary>Shows or hides one entry of the troubleshooter hub (EventTarget names it).</summary>
    public class TSEvent : BaseXME
    {
        public Visibility ItemVisibility { get; set; }
    }

    /// <summary>Tells the troubleshooter pages to change what they show (EventTarget: "hide", "NotListed_Close").</summary>
    public class UIEvent : BaseXME
    {
    }
}
