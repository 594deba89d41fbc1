namespace MiteVel.Common.API
{
    /// <summary>The filter a page offers beside its filter box; the message pages keep one and set none.</summary>
    public class PlugInFilter
    {
    }
}
