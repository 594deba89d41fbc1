using System;
using System.IO;
using MiteVel.Utilities.KeyUtilities;

namespace MiteVel.Utilities.VCUtilities.FileSecurity
{
    /// <summary>
    /// Hands out a decrypted copy of a file the suite ships encrypted (the launcher batch, task
    /// definitions) for the moment a program needs it, and deletes it again.
    /// </summary>
    public class FileSecurityManager
    {
        /// <summary>
        /// Decrypts the file into a temporary file of the same name and returns its path; an empty
        /// string when the file is missing or can't be decrypted.
        /// </summary>
        public string GetDecryptFilePath(string encryptFilePath)
        {
            MemoryStream content = new MemoryStream();
            try
            {
                if (File.Exists(encryptFilePath) && Aes.DecryptFile(encryptFilePath, ref content))
                {
                    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(folder);
                    string decryptFilePath = Path.Combine(folder, Path.GetFileName(encryptFilePath));
                    File.WriteAllBytes(decryptFilePath, content.ToArray());
                    return decryptFilePath;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                content.Dispose();
            }
            return string.Empty;
        }

        /// <summary>Deletes a copy GetDecryptFilePath made, with its folder.</summary>
        public void DeleteDecryptFile(string decryptFilePath)
        {
            if (string.IsNullOrEmpty(decryptFilePath))
            {
                return;
            }
            try
            {
                File.Delete(decryptFilePath);
                Directory.Delete(Path.GetDirectoryName(decryptFilePath));
            }
            catch (Exception)
            {
            }
        }
    }
}
