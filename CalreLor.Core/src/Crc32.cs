/*
 * Computes a table-driven CRC-32 as a HashAlgorithm: the constructor fills a 256-entry lookup
 * table, HashCore folds each byte into the running crc, and HashFinal inverts it.
 */
using System.Security.Cryptography;

namespace CalreLor.Core
{
    public class Crc32 : HashAlgorithm
    {

        uint[] table;
        uint hash;
        uint crc;

        public Crc32()
        {
            uint poly = 0xedb88320;
            table = new uint[256];
            uint temp = 0;
            for (uint i = 0; i < table.Length; ++i)
            {
                temp = i;
                // Eight shift steps per entry precompute the effect of a whole byte, so HashCore
                // needs one lookup per byte.
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (uint)((temp >> 1) ^ poly);
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                table[i] = temp;
            }
            crc = 0xffffffff;
        }

        public override void Initialize()
        {
            // Resets the register to all ones so a reused instance starts a fresh checksum.
            crc = 0xffffffff;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; ++i)
            {
                byte index = (byte)(((crc) & 0xff) ^ array[i]);
                crc = (uint)((crc >> 8) ^ table[index]);
            }
        }

        protected override byte[] HashFinal()
        {
            hash = ~crc;
            // BitConverter emits bytes in the machine's byte order.
            return System.BitConverter.GetBytes(hash);
        }
    }
}
