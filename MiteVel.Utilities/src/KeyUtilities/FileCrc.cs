/*
 * Computes a file's CRC-32 by streaming it in 64 KB blocks through a 256-entry lookup table built
 * once and shared by every call.
 */
using System.IO;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>The CRC-32 (IEEE 802.3) of a file, which the patch catalogs give in hexadecimal.</summary>
    public static class FileCrc
    {
        private static readonly uint[] Table = CreateTable();

        public static uint FileCRC(string fileName)
        {
            // Starting from all ones and inverting at the end makes an empty file return 0.
            uint crc = 0xFFFFFFFF;
            byte[] buffer = new byte[64 * 1024];
            using (FileStream stream = File.OpenRead(fileName))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        // The low byte of the running value, XORed with the input byte, picks the
                        // table entry; the rest shifts down eight bits.
                        crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                }
            }
            return ~crc;
        }

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    // This is the IEEE polynomial in bit-reflected form, so bits are taken least
                    // significant first.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
