namespace MiteVelToolkit.PubSub
{
    /// <summary>
    /// Asks for a setting another plug-in keeps; the answers come back through Ask. The advanced
    /// tools answer with the pay-as-you-go flag (a bool).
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
