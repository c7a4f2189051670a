/*
 * Reads and writes Manifest.mbdb, the index of a device backup: after the header "mbdb" 5 0 each
 * record holds domain, path, link target, data hash and encryption key as strings (big-endian
 * 16-bit length, 0xFFFF for none), then mode, inode, user and group ids, three Unix times, the
 * file length, a flag byte and a count of name/value properties. A record's key, the name of its
 * file in the backup folder, is the SHA-1 of "domain-path". Hash, key and property values that
 * are not printable ASCII are kept as lower-case hex and written back as the bytes they stand for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ToolsHelper.SysLog;

namespace BackupLibrary
{
    public static class mbdb
    {
        const string MBDB_FILE_NAME = "Manifest.mbdb";
        static readonly byte[] MBDB_HEADER = new byte[] { 0x6d, 0x62, 0x64, 0x62, 0x05, 0x00 };
        static readonly DateTime UNIX_START = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Reads the records of backupPath's Manifest.mbdb (backupPath may also name the file
        /// itself). A missing or unreadable file gives the records read so far, or an empty list.
        /// </summary>
        public static List<MBFileRecord> ReadMBDB(string backupPath)
        {
            List<MBFileRecord> records = new List<MBFileRecord>();
            string mbdbPath = Directory.Exists(backupPath) ? Path.Combine(backupPath, MBDB_FILE_NAME) : backupPath;
            if (string.IsNullOrEmpty(mbdbPath) || !File.Exists(mbdbPath))
            {
                LogMessager.WriteInfo("ReadMBDB - Not find " + mbdbPath);
                return records;
            }

            byte[] data = File.ReadAllBytes(mbdbPath);
            if (data.Length < MBDB_HEADER.Length || Encoding.ASCII.GetString(data, 0, 4) != "mbdb")
            {
                LogMessager.WriteInfo("ReadMBDB - not a mbdb file:" + mbdbPath);
                return records;
            }

            int offset = MBDB_HEADER.Length;
            try
            {
                while (offset < data.Length)
                {
                    MBFileRecord record = new MBFileRecord();
                    record.DomainBytes = ReadBytes(data, ref offset, out record.DomainByte0, out record.DomainByte1);
                    record.Domain = ToText(record.DomainBytes);
                    record.PathBytes = ReadBytes(data, ref offset, out record.PathByte0, out record.PathByte1);
                    record.Path = ToText(record.PathBytes);
                    record.LinkBytes = ReadBytes(data, ref offset, out record.LinkByte0, out record.LinkByte1);
                    record.LinkTarget = ToText(record.LinkBytes);

                    byte hashByte0, hashByte1;
                    TextModel hash = ToTextModel(ReadBytes(data, ref offset, out hashByte0, out hashByte1));
                    record.DataHash = hash.TextContent;
                    record.IsHashASCII = hash.IsASCII;

                    record.AlwaysBytes = ReadBytes(data, ref offset, out record.AlwaysByte0, out record.AlwaysByte1);
                    TextModel always = ToTextModel(record.AlwaysBytes);
                    record.alwaysNull = always.TextContent;
                    record.IsAlwaysASCII = always.IsASCII;

                    record.Mode = BigEndianBitConverter.ToUInt16(data, offset);
                    record.alwaysZero = BigEndianBitConverter.ToInt32(data, offset + 2);
                    record.inode = BigEndianBitConverter.ToUInt32(data, offset + 6);
                    record.UserId = BigEndianBitConverter.ToUInt32(data, offset + 10);
                    record.GroupId = BigEndianBitConverter.ToUInt32(data, offset + 14);
                    record.aTime = UNIX_START.AddSeconds(BigEndianBitConverter.ToUInt32(data, offset + 18));
                    record.bTime = UNIX_START.AddSeconds(BigEndianBitConverter.ToUInt32(data, offset + 22));
                    record.cTime = UNIX_START.AddSeconds(BigEndianBitConverter.ToUInt32(data, offset + 26));
                    record.lengbyte = Sub(data, offset + 30, 8);
                    record.FileLength = BigEndianBitConverter.ToInt64(data, offset + 30);
                    record.flagbyte = Sub(data, offset + 38, 1);
                    record.flag = data[offset + 38];
                    record.propertybyte = Sub(data, offset + 39, 1);
                    record.PropertyCount = data[offset + 39];
                    offset += 40;

                    record.Properties = new MBFileRecord.Property[record.PropertyCount];
                    for (int i = 0; i < record.PropertyCount; i++)
                    {
                        MBFileRecord.Property property = new MBFileRecord.Property();
                        property.NameBytes = ReadBytes(data, ref offset, out property.NameByte0, out property.NameByte1);
                        property.Name = ToText(property.NameBytes);
                        property.ValueBytes = ReadBytes(data, ref offset, out property.ValueByte0, out property.ValueByte1);
                        TextModel value = ToTextModel(property.ValueBytes);
                        property.Value = value.TextContent;
                        property.IsPropertyASCII = value.IsASCII;
                        record.Properties[i] = property;
                    }

                    record.key = GetRecordKey(record.Domain, record.Path);
                    records.Add(record);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("ReadMBDB error at {0}---StackTrace:{1}---Message:{2}", offset, ex.StackTrace, ex.Message));
            }
            return records;
        }

        /// <summary>
        /// Writes records to newMbdbPath under the header of oldMbdbPath (the standard header when
        /// that file is missing or no mbdb); both may be the same file.
        /// </summary>
        public static void WriteMBDB(List<MBFileRecord> records, string oldMbdbPath, string newMbdbPath)
        {
            byte[] header = MBDB_HEADER;
            if (File.Exists(oldMbdbPath))
            {
                using (FileStream oldStream = File.OpenRead(oldMbdbPath))
                {
                    byte[] oldHeader = new byte[MBDB_HEADER.Length];
                    if (oldStream.Read(oldHeader, 0, oldHeader.Length) == oldHeader.Length && Encoding.ASCII.GetString(oldHeader, 0, 4) == "mbdb")
                    {
                        header = oldHeader;
                    }
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(header, 0, header.Length);
                foreach (MBFileRecord record in records)
                {
                    WriteBytes(stream, FromText(record.Domain));
                    WriteBytes(stream, FromText(record.Path));
                    WriteBytes(stream, FromText(record.LinkTarget));
                    WriteBytes(stream, FromTextModel(record.DataHash, record.IsHashASCII));
                    WriteBytes(stream, FromTextModel(record.alwaysNull, record.IsAlwaysASCII));
                    WriteNumber(stream, record.Mode, 2);
                    WriteNumber(stream, (uint)record.alwaysZero, 4);
                    WriteNumber(stream, record.inode, 4);
                    WriteNumber(stream, record.UserId, 4);
                    WriteNumber(stream, record.GroupId, 4);
                    WriteNumber(stream, ToUnixTime(record.aTime), 4);
                    WriteNumber(stream, ToUnixTime(record.bTime), 4);
                    WriteNumber(stream, ToUnixTime(record.cTime), 4);
                    WriteNumber(stream, (ulong)record.FileLength, 8);
                    stream.WriteByte(record.flag);
                    int propertyCount = record.Properties == null ? 0 : record.Properties.Length;
                    stream.WriteByte((byte)propertyCount);
                    for (int i = 0; i < propertyCount; i++)
                    {
                        WriteBytes(stream, FromText(record.Properties[i].Name));
                        WriteBytes(stream, FromTextModel(record.Properties[i].Value, record.Properties[i].IsPropertyASCII));
                    }
                }
                File.WriteAllBytes(newMbdbPath, stream.ToArray());
            }
        }

        /// <summary>
        /// Brings record up to date with the file at filePath (length and modification times) and
        /// returns the file's SHA-1 as lower-case hex, the form DataHash is kept in.
        /// </summary>
        public static string UpdateMBDBContentFileInfo(string filePath, MBFileRecord record)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            record.FileLength = fileInfo.Length;
            record.aTime = fileInfo.LastWriteTimeUtc;
            record.cTime = fileInfo.LastWriteTimeUtc;
            record.IsHashASCII = false;
            using (SHA1 sha1 = SHA1.Create())
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    return ToHex(sha1.ComputeHash(stream));
                }
            }
        }

        private static string GetRecordKey(string domain, string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + path)));
            }
        }

        /// <summary>
        /// Reads one length-prefixed string; null stands for the 0xFFFF "none" length.
        /// </summary>
        private static byte[] ReadBytes(byte[] data, ref int offset, out byte byte0, out byte byte1)
        {
            byte0 = data[offset];
            byte1 = data[offset + 1];
            offset += 2;
            if (byte0 == 0xFF && byte1 == 0xFF)
            {
                return null;
            }
            int length = (byte0 << 8) | byte1;
            byte[] bytes = Sub(data, offset, length);
            offset += length;
            return bytes;
        }

        private static byte[] Sub(byte[] data, int offset, int count)
        {
            if (offset + count > data.Length)
            {
                throw new EndOfStreamException("mbdb record cut short");
            }
            byte[] bytes = new byte[count];
            Array.Copy(data, offset, bytes, 0, count);
            return bytes;
        }

        private static string ToText(byte[] bytes)
        {
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        private static TextModel ToTextModel(byte[] bytes)
        {
            TextModel text = new TextModel();
            if (bytes != null)
            {
                text.IsASCII = Array.TrueForAll(bytes, b => b >= 0x20 && b < 0x7F);
                text.TextContent = text.IsASCII ? Encoding.ASCII.GetString(bytes) : ToHex(bytes);
            }
            return text;
        }

        private static byte[] FromText(string text)
        {
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        private static byte[] FromTextModel(string text, bool isASCII)
        {
            if (text == null)
            {
                return null;
            }
            if (isASCII)
            {
                return Encoding.ASCII.GetBytes(text);
            }
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        private static void WriteBytes(Stream stream, byte[] bytes)
        {
            if (bytes == null)
            {
                stream.WriteByte(0xFF);
                stream.WriteByte(0xFF);
                return;
            }
            WriteNumber(stream, (ulong)bytes.Length, 2);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteNumber(Stream stream, ulong value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                stream.WriteByte((byte)(value >> (8 * i)));
            }
        }

        private static uint ToUnixTime(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                return 0;
            }
            return (uint)(time.ToUniversalTime() - UNIX_START).TotalSeconds;
        }
    }
}
