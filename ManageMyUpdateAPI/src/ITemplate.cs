namespace ManageMyUpdateAPI
{
    /// <summary>
    /// A template that ManageUpdateUtility keeps one shared instance of per type.
    /// </summary>
    public interface ITemplate
    {
    }
}
