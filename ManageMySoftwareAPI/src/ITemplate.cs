namespace ManageMySoftwareAPI
{
    /// <summary>
    /// A template that ManageSoftwareUtility.GetTemplate keeps one shared instance of per type.
    /// </summary>
    public interface ITemplate
    {
    }
}
