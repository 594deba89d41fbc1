namespace MiteVelToolkit
{
    /// <summary>
    /// The application, and the id of its main category, that the Learn pages are to open on
    /// (the Data of CrossPluginCommandXME "display" to "learn").
    /// </summary>
    public class LearnSelection
    {
        public string Application { get; set; }

        public string Category { get; set; }
    }
}
