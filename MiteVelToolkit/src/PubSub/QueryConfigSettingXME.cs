namespace MiteVelToolkit.PubSub
{
    /// <summary>
    /// Asks for a setting another plug-in keeps; EventTarget names it ("UsePayAsYouGo", answered
    /// by the advanced tools with a bool).
    /// </summary>
    public class QueryConfigSettingXME : BaseXME
    {
    }
}
