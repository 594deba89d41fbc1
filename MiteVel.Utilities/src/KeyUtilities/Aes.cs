using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MiteVelToolkit.App;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// The suite's AES: 256-bit key, CBC, PKCS7; encrypted content is Base64 text of the IV
    /// followed by the cipher text, in strings and files alike. The key is the setting Key
    /// (Base64) of section "Aes" in Configuration.xml beside the program. The files the suite
    /// ships encrypted were made with the maker's key, which is not part of this source: without
    /// a key, or with another, they fail to decrypt as with a wrong key. What the suite writes
    /// and reads back itself (metrics, the hot topics cache, user context) round-trips with the
    /// configured key.
    /// </summary>
    public class Aes
    {
        public static Aes CreateAESEncryptionObject()
        {
            return new Aes();
        }

        public string Encrypt(string plainText)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plainText ?? string.Empty)));
        }

        /// <summary>FormatException when the text isn't Base64, CryptographicException for a wrong or missing key.</summary>
        public string Decrypt(string cipherText)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(cipherText)));
        }

        /// <summary>Decrypts the file into content (rewound); false when it is missing or can't be decrypted.</summary>
        public static bool DecryptFile(string filePath, ref MemoryStream content)
        {
            try
            {
                byte[] plain = new Aes().Decrypt(Convert.FromBase64String(File.ReadAllText(filePath)));
                content.Write(plain, 0, plain.Length);
                content.Position = 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The decrypted text of the file; throws as Decrypt does.</summary>
        public static string GetDecryptedContent(string filePath)
        {
            return new Aes().Decrypt(File.ReadAllText(filePath));
        }

        /// <summary>Writes sourceFile encrypted to encryptedFile; false when it can't.</summary>
        public static bool EncryptFile(string sourceFile, string encryptedFile)
        {
            try
            {
                File.WriteAllText(encryptedFile, Convert.ToBase64String(new Aes().Encrypt(File.ReadAllBytes(sourceFile))));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private byte[] Encrypt(byte[] plain)
        {
            using (var aes = CreateAlgorithm())
            {
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return output.ToArray();
                }
            }
        }

        private byte[] Decrypt(byte[] cipher)
        {
            using (var aes = CreateAlgorithm())
            {
                int ivLength = aes.BlockSize / 8;
                if (cipher.Length < ivLength)
                {
                    throw new CryptographicException("The content is too short to be encrypted.");
                }
                byte[] iv = new byte[ivLength];
                Array.Copy(cipher, iv, ivLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(cipher, ivLength, cipher.Length - ivLength);
                }
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm()
        {
            string key = new ConfigManager().GetConfig("Aes", "Key");
            if (string.IsNullOrEmpty(key))
            {
                throw new CryptographicException("No key is set.");
            }
            var aes = new AesManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
            aes.Key = Convert.FromBase64String(key);
            return aes;
        }
    }
}
