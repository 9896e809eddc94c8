/*
 * Writes primitive values straight into an existing byte array at a given offset through a pinned
 * pointer, instead of returning a new array as BitConverter.GetBytes does. Bytes land in the
 * machine's native order. Float and double are written by reinterpreting their bits as int and
 * long.
 */
using System;

namespace LorsaRa.Common
{
    public static class FastBitConverter
    {
        public static void GetBytes(bool value, byte[] buffer, int offset)
        {
            // Writes a single byte, 1 or 0.
            buffer[offset] = (value) ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// The buffer must hold the value's full width from offset, which is two bytes here, four
        /// for int and eight for long.
        /// </summary>
        public static unsafe void GetBytes(short value, byte[] buffer, int offset)
        {
            fixed (byte* ptr = &buffer[offset])
            {
                *((short*)ptr) = value;
            }
        }

        public static unsafe void GetBytes(int value, byte[] buffer, int offset)
        {
            fixed (byte* ptr = &buffer[offset])
            {
                *((int*)ptr) = value;
            }
        }

        public static unsafe void GetBytes(uint value, byte[] buffer, int offset)
        {
            // The cast keeps the bit pattern, so 0xFFFFFFFF is written as the four bytes FF FF FF
            // FF.
            fixed (byte* ptr = &buffer[offset])
            {
                *((int*)ptr) = (int)value;
            }
        }

        public static unsafe void GetBytes(long value, byte[] buffer, int offset)
        {
            fixed (byte* ptr = &buffer[offset])
            {
                *((long*)ptr) = value;
            }
        }

        public static unsafe void GetBytes(float value, byte[] buffer, int offset)
        {
            // Reinterprets the IEEE bits without conversion: 1.0f is 0x3F800000, which a
            // little-endian machine stores as 00 00 80 3F.
            GetBytes(*((int*)(&value)), buffer, offset);
        }

        public static unsafe void GetBytes(double value, byte[] buffer, int offset)
        {
            GetBytes(*((long*)(&value)), buffer, offset);
        }

        private static void ValidateBuffer(byte[] buffer, int offset, int length)
        {
            if (buffer.Length < offset + length)
            {
                throw new InvalidOperationException("Buffer is too small.");
            }
        }
    }
}
