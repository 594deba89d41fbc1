/*
 * Stores and loads the user context through CryptFileHelper at the configured user-context path,
 * which each member reads from ConfigHelper every time it runs.
 */
namespace Solution.ServiceCore.Helpers
{
    public class UserContextFileHelper : BaseFileHelper
    {
        public static void WriteContext(string content)
        {
            var filePath = ConfigHelper.UserContextFullPath;
            CryptFileHelper.WriteFile(filePath, content);
        }

        public static string ReadContext()
        {
            return CryptFileHelper.ReadFile(ConfigHelper.UserContextFullPath);
        }

        public static string UserContextFilePath
        {
            get { return ConfigHelper.UserContextFullPath; }
        }
    }
}
