namespace MiteVelToolkit
{
    /// <summary>An entry of a page's filter list.</summary>
    public class FilterActionItem
    {
    }
}
