namespace Solution.ServiceCore.Helpers
{
    /// <summary>Writes a plain Turtle file for the symptoms watcher, with the base class's retries.</summary>
    public class SymptomFolderFileHelper : BaseFileHelper
    {
        public static void WriteFileToSymptomsFolder(string filePath, string content)
        {
            WriteStringToFile(filePath, content);
        }
    }
}
