/*
 * Reads signed and unsigned integers that are stored most-significant byte first in byte arrays,
 * whatever the host's byte order. On a little-endian host, each To method has ReverseBytes copy
 * its slice backwards into a new array, then decodes that array at index 0. On a big-endian host,
 * it decodes the source array in place.
 */
using System;

namespace BackupLibrary
{
    class BigEndianBitConverter
    {
        public static Int16 ToInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, sizeof(Int16)), 0);
            else
                return BitConverter.ToInt16(value, startIndex);
        }

        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt16(ReverseBytes(value, startIndex, sizeof(UInt16)), 0);
            else
                return BitConverter.ToUInt16(value, startIndex);
        }

        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt32(ReverseBytes(value, startIndex, sizeof(Int32)), 0);
            else
                return BitConverter.ToInt32(value, startIndex);
        }

        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt32(ReverseBytes(value, startIndex, sizeof(UInt32)), 0);
            else
                return BitConverter.ToUInt32(value, startIndex);
        }

        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt64(ReverseBytes(value, startIndex, sizeof(Int64)), 0);
            else
                return BitConverter.ToInt64(value, startIndex);
        }

        /// <summary>
        /// Returns a new array holding count bytes taken from offset, in reverse order. For
        /// example, bytes 00 00 01 02 at offset 0 with count 4 become 02 01 00 00, which a
        /// little-endian ToInt32 reads as 258. If offset plus count runs past the array end, this
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int right;

            right = count;
            byte[] rePlaceArray = new byte[count];

            for (int i = offset; i < offset + count; i++)
            {
                // right counts down from count, so the first source byte lands in the last slot.
                rePlaceArray[--right] = inArray[i];
            }

            return rePlaceArray;
        }
    }
}
