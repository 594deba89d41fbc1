namespace MiteVelToolkit.PubSub
{
    /// <summary>
    /// Asks a plug-in (EventTarget) for one of its settings; the answers come back through Ask.
    /// The advanced tools answer "AdvancedTools" with the pay-as-you-go flag.
    /// </summary>
    public class QueryConfigSettingXME : BaseXME
    {
    }

    /// <summary>Asks the diagnostics page (EventTarget "hardwarediagnostics") to start the drive test.</summary>
    public class SeagateTestXME : BaseXME
    {
        public bool ShortTest { get; set; }
    }
}
