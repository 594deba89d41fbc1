using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MiteVelToolkit.App;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// RSA decryption of content that was encrypted in blocks of the key's size (PKCS#1 v1.5)
    /// and written as Base64 text. The private key is the setting PrivateKey (the key's XML) of
    /// section "Rsa" in Configuration.xml beside the program; the maker's key is not part of this
    /// source, so without a key, or with another, decryption fails as with a wrong key.
    /// </summary>
    public static class Rsa
    {
        /// <summary>Fills content with the decrypted text; false, content unchanged, when it can't.</summary>
        public static bool DecryptFileToString(string filePath, ref string content)
        {
            try
            {
                string key = new ConfigManager().GetConfig("Rsa", "PrivateKey");
                if (string.IsNullOrEmpty(key))
                {
                    throw new CryptographicException("No key is set.");
                }
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(key);
                    byte[] cipher = Convert.FromBase64String(File.ReadAllText(filePath));
                    int blockSize = rsa.KeySize / 8;
                    using (MemoryStream plain = new MemoryStream())
                    {
                        for (int offset = 0; offset < cipher.Length; offset += blockSize)
                        {
                            byte[] block = new byte[Math.Min(blockSize, cipher.Length - offset)];
                            Array.Copy(cipher, offset, block, 0, block.Length);
                            byte[] decrypted = rsa.Decrypt(block, false);
                            plain.Write(decrypted, 0, decrypted.Length);
                        }
                        content = Encoding.UTF8.GetString(plain.ToArray());
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
