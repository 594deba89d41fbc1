using System;
using System.Linq;

using MiteVel.Utilities.KeyUtilities;
using Solution.ServiceCore.ExtensionMethods;
using Solution.Types.Logger;



namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// Reads and writes files through Aes; a registry switch allows plain text instead.
    /// </summary>
    public class CryptFileHelper : BaseFileHelper
    {
        /// <summary>
        /// Reads content string from a ciphertext file. If the file content is empty, returns it as is.
        /// If unable to decrypt, returns the raw content when decrypted files are allowed, otherwise null.
        /// </summary>
        public static string ReadFile(string filename)
        {
            var logger = LoggerEx.Instance;
            var cipherText = ReadFileToString(filename);
            // Empty or whitespace content skips decryption and comes back as read, which may be
            // null.
            if (string.IsNullOrWhiteSpace(cipherText))
            {
                return cipherText;
            }

            try
            {
                var aes = new Aes();
                var decryptedText = aes.Decrypt(cipherText);
                return decryptedText;
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Format("Failed to decode content of {0}", filename), e);
                // When decrypted files are allowed, content that fails to decrypt is treated as
                // plain text, so files written in plain mode can still be read.
                if (RegistryHelper.AllowDecrypted())
                {
                    return cipherText;
                }
            }

            // Callers must handle null: it means the content could not be decrypted and plain text
            // is not allowed.
            return null;
        }

        /// <summary>
        /// If decrypted files are allowed,
        /// writes content to a file. Otherwise,
        /// encrypts content to ciphertext and writes the output to a file.
        /// </summary>
        public static void WriteFile(string filename, string content)
        {
            var logger = LoggerEx.Instance;
            // This check must match ReadFile; a file written in plain mode can only be read back
            // while plain mode is still allowed.
            if (RegistryHelper.AllowDecrypted())
            {
                WriteStringToFile(filename, content);
                return;
            }

            try
            {
                var aes = new Aes();
                var cipherText = aes.Encrypt(content);
                WriteStringToFile(filename, cipherText);
            }
            catch (Exception e)
            {
                // A failed encryption is only logged, so the caller cannot tell that nothing was
                // written.
                logger.ErrorException(string.Format("Failed to encode content to {0}", filename), e);
            }
        }
    }
}
