using MiteVelToolkit.App;

namespace MiteVelToolkit.PubSub.ProcessBridge
{
    /// <summary>
    /// A command for another process of the suite. The process bridge plug-in hands it to
    /// TargetProcess, where it is published again.
    /// </summary>
    public class CrossProcessCommandXME : BaseXME
    {
        public string Command { get; set; }
        public string Parameter { get; set; }
        public object Data { get; set; }
        public VCHostProcess TargetProcess { get; set; }
    }
}
