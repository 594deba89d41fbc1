/*
 * Maps a language to its knowledge store file in the configured folder and reads or writes it
 * through CryptFileHelper, which decrypts on read and encrypts on write unless decrypted files are
 * allowed.
 */
using System.IO;

using Solution.Types.Logger;
using Solution.ServiceCore.ExtensionMethods;

namespace Solution.ServiceCore.Helpers
{
    public class KnowledgeStoreFileHelper : BaseFileHelper
    {
        public static string ReadContent(string language)
        {
            var filepath = FullFilePath(language);
            return CryptFileHelper.ReadFile(filepath);
        }

        public static string FullFilePath(string language)
        {
            var folder = ConfigHelper.KnowledgeStoreFolder;
            // For language "en" the file name is KnowledgeStore.en.ttl.
            var file = string.Format("KnowledgeStore.{0}.ttl", language);
            return Path.Combine(folder, file);
        }

        public static void WriteContent(string language, string contents)
        {
            var filepath = FullFilePath(language);
            CryptFileHelper.WriteFile(filepath, contents);
        }
    }
}
