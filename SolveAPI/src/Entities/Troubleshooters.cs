namespace SolveAPI.Entities
{
    /// <summary>A troubleshooter: what it is for and the command (Action) that runs it.</summary>
    public class TroubleshooterEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Action { get; set; }
        public bool RequiresElevation { get; set; }
    }

    /// <summary>A category of troubleshooters, by its name (Input, Storage, Applications, Network, System).</summary>
    public class TroubleshooterCategory
    {
        public TroubleshooterCategory(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class TroubleshootersCategories
    {
        public enum TroubleshooterCategoriesEnum
        {
            Input,
            Storage,
            Applications,
            Network,
            System
        }
    }
}
