/*
 * Static helpers for reading the library's binary data: big-endian integers from byte arrays or a
 * BinaryReader, and four-character tags to and from int. Other helpers turn byte IDs into hex
 * strings, turn a path into a file URL, and check identifiers. The Get* readers reverse the bytes
 * and reinterpret them through a pointer, so the project must compile with unsafe code enabled.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;

namespace iTunesAnalyze.LibraryAnalyze
{
   
    public class Util
    {

        /// <summary>
        /// Matches one or more ASCII letters or digits. The \z anchor is the true end of the input,
        /// so a trailing newline fails, which it would not with $.
        /// </summary>
        private static Regex ID_PATTERN = new Regex("^[a-zA-Z0-9]+\\z");


        public static void assertEquals(string expected, string actual)
        {
            // Equals is called on expected, so expected must not be null; a mismatch throws a
            // plain Exception that names both values.
            if (!expected.Equals(actual))
            {
                throw new Exception("Expected: " + expected + " but was: " + actual);
            }
        }

        public static string toString(int tag)
        {
            char[] chars = new char[4];
            for (int i = 0; i < 4; ++i)
            {
                // Takes the bytes from most to least significant, so 0x41424344 becomes "ABCD".
                chars[i] = (char)((tag >> ((3 - i) * 8)) & 0xFF);
            }

            return new string(chars);
        }

        public static int fromString(string source)
        {
            char[] chars = source.ToCharArray();
            // Exactly four characters are required, each at most 0xFF; otherwise a plain Exception
            // is thrown. It is the inverse of toString: "ABCD" gives 0x41424344.
            if (chars.Length != 4)
            {
                throw new Exception();
            }
            int result = 0;
            for (int i = 0; i < 4; ++i)
            {
                int ch = chars[i];
                if (ch > 0xFF)
                {
                    throw new Exception();
                }
                // The first character lands in the top byte, so a first character of 0x80 or more
                // gives a negative result.
                result |= ch << ((3 - i) * 8);
            }
            return result;
        }

        public static string pidToString(byte[] libraryPersistentId)
        {
            StringBuilder result = new StringBuilder(libraryPersistentId.Length * 2);
            foreach(byte b in libraryPersistentId)
            {
                // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF".
                // ByteToHexString gives lowercase for the same input.
                result.Append(String.Format("{0:X2}", b & 0xff));
            }
            return result.ToString();
        }

        /**
         * Converts given (absolute) path to URL.
         */
        public static string toUrl(string p)
        {
            try
            {
                string path = "file://localhost";
                path = path + '/' + p.Replace('\\', '/');

                return path;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
        }

       

        public static bool isIdentifier(string id)
        {
            return ID_PATTERN.IsMatch(id);
        }

        public static int ToInt32(byte[] value, int startIndex, bool isReverse)
        {
            int result = 0;
            // With isReverse, the four bytes at startIndex are copied in reverse before
            // BitConverter reads them. On a little-endian host this reads them big-endian, so 00
            // 00 01 02 gives 258.
            if (isReverse)
            {
                try
                {
                    result = BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
            else
            {
                try
                {
                    result = BitConverter.ToInt32(value, startIndex);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
            return result;
        }

        public static int ToShort(byte[] value, int startIndex, bool isReverse)
        {
            if (isReverse)
            {
                // Same as ToInt32 but for two bytes. The short is widened to int with its sign, so
                // FF FE gives -2.
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            else
                return BitConverter.ToInt16(value, startIndex);
        }

        private static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCtr = count;
            byte[] tmp = new byte[count];

            // Copies inArray[offset .. offset+count) into a new array from last to first. A range
            // past the end of inArray throws IndexOutOfRangeException.
            for (int ctr = offset; ctr < offset + count; ctr++)
            {
                tmp[--highCtr] = inArray[ctr];
            }
            return tmp;
        }

        public static int GetInt32(BinaryReader reader)
        {
            int result = 0;
            unsafe
            {
                // The four bytes are consumed from the stream even when fewer come back and
                // EndOfStreamException is thrown.
                byte[] data = reader.ReadBytes(4).Reverse().ToArray<byte>();
                if (data.Length < 4)
                {
                    throw new EndOfStreamException();
                }
                fixed (byte* ptr = data)
                {
                    result = *(int*)ptr;
                }
            }
            return result;
        }

        public static int GetInt32(byte[] data)
        {
            int result = 0;
            unsafe
            {
                // The whole array is reversed and its first four bytes are read. The result is
                // therefore taken from the last four bytes of data, read big-endian: 00 00 00 2A
                // gives 42.
                fixed (byte* ptr = data.Reverse().ToArray())
                {
                    result = *(int*)ptr;
                }
            }
            return result;
        }

        public static int GetShort(BinaryReader reader)
        {
            short result = 0;
            unsafe
            {
                byte[] data = reader.ReadBytes(2).Reverse().ToArray<byte>();      //得到的数组需倒叙
                if (data.Length < 2)
                {
                    throw new EndOfStreamException();
                }
                fixed (byte* ptr = data)
                {
                    // The 16-bit value is sign-extended on return, like ToShort.
                    result = *(short*)ptr;
                }
            }

            return result;
        }

        public static byte[] GetBytes(int num, int len)
        {
            byte[] bytes = new byte[len];
            // Takes the big-endian bytes of num and keeps the low len bytes. For GetBytes(258, 2):
            // 00 00 01 02, copied from index 2, gives {0x01, 0x02}. len must be from 0 to 4.
            Array.Copy(BitConverter.GetBytes(num).Reverse().ToArray(), 4 - len, bytes, 0, len);
            return bytes;
        }

        public static string ByteToHexString(byte[] data)
        {
            string s = "";
            for (int index = 0; index < data.Length; index++)
            {
                string ss = Convert.ToString(data[index], 16);
                // Convert.ToString with base 16 gives lowercase with no padding, so one-digit
                // results get a leading zero.
                s = s + (ss.Length == 1 ? ("0" + ss) : ss);
            }
            return s;
        }

        
    }
}
