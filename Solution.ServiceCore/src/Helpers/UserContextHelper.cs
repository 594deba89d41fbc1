using System.Globalization;

namespace Solution.ServiceCore.Helpers
{
    public static class UserContextHelper
    {
        /// <summary>The user's language, which names the knowledge store to load.</summary>
        public static string Language
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }
    }
}
