using System;
using System.Security.Cryptography;
using System.IO;

namespace MetricsLogging
{
    /// <summary>
    /// The Encryption class.
    /// </summary>
    static class Encryption
    {
        /// <summary>
        /// Encrypt with aes
        /// </summary>
        /// <param name="plainText">The PlainText</param>
        /// <param name="key">The key represented hexdecimal</param>
        /// <param name="iv">The Initial Value</param>
        /// <returns>byte[]</returns>
        public static byte[] Encrypt(string plainText, string key, byte[] iv)
        {
            // The key must be exactly 32 hex characters, giving 16 bytes, which selects AES-128.
            byte[] byteKey = Encryption.HexToBytes(key, 16);
            byte[] bytes = EncryptStringToBytes_AES(plainText, byteKey, iv);
            return bytes;
        }

        /// <summary>
        /// Gets the random Initial Value.
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] GetRandomIv()
        {
            // 16 bytes matches the 128-bit block size RijndaelManaged uses by default, which is
            // the IV length AES requires.
            byte[] bytes = new byte[16];
            RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            provider.GetBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Encrypt with AES algorithm
        /// </summary>
        /// <param name="plainText">The PlainText</param>
        /// <param name="Key">The keys</param>
        /// <param name="IV">The iv</param>
        /// <returns>byte[]</returns>
        private static byte[] EncryptStringToBytes_AES(string plainText, byte[] Key, byte[] IV)
        {
            MemoryStream msEncrypt = null;
            RijndaelManaged aesAlg = null;

            // Create an RijndaelManaged object with the specified key and IV.
            aesAlg = new RijndaelManaged();
            aesAlg.Key = Key;
            aesAlg.IV = IV;
            // PKCS7 always adds 1 to 16 bytes, so the output is a multiple of 16; an empty string
            // encrypts to one 16-byte block.
            aesAlg.Padding = PaddingMode.PKCS7;

            // Create an encryptor to perform the stream transform.
            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            msEncrypt = new MemoryStream();
            // The writers must be disposed before ToArray so the final padded block is flushed;
            // reading msEncrypt inside the using blocks would return a truncated result.
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                // StreamWriter writes UTF-8 without a byte order mark here, so the plaintext bytes
                // are UTF-8.
                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                {
                    //Write all data to the stream.
                    swEncrypt.Write(plainText);
                }
            }

            aesAlg.Clear();

            // Return the encrypted bytes from the memory stream.
            return msEncrypt.ToArray();
        }

        /// <summary>
        /// Conver hex into byte
        /// </summary>
        /// <param name="hex">The string hexdecimal</param>
        /// <param name="sizeInBytes">Size of byte array</param>
        /// <returns>byte[]</returns>
        public static byte[] HexToBytes(string hex, int sizeInBytes)
        {

            // An odd length is rounded down by the shift, so 33 characters pass for size 16 and
            // the last character is ignored.
            if ((hex.Length >> 1) != sizeInBytes)
            {
                throw new ApplicationException("(hexString.Length >> 1) != " + sizeInBytes);
            }

            // conver hex string to byte array
            byte[] bytes = new byte[sizeInBytes];
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Each byte takes two characters, for example "1F" at offset 2·i gives 31; a
                // non-hex pair throws FormatException.
                bytes[i] = System.Convert.ToByte(hex.Substring(i << 1, 2), 16);
            }

            return bytes;
        }
    }
}
