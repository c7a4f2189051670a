/*
 * Holds one file record as public fields, with no logic of its own. Domain, path, link target,
 * alwaysNull and each property's name and value are each kept three ways: two separate bytes, a
 * raw byte array and a decoded string.
 */
using System;

namespace BackupLibrary
{
    public class MBFileRecord
    {
        public string key;
        public byte DomainByte0;

        public byte DomainByte1;
        public byte[] DomainBytes;
        public string Domain;

        public byte PathByte0;

        public byte PathByte1;
        public byte[] PathBytes;
        public string Path;

        public byte LinkByte0;

        public byte LinkByte1;
        public byte[] LinkBytes;
        public string LinkTarget;

        public string DataHash;
        /// <summary>
        /// The class does no decoding or checking, so flags such as IsHashASCII are only as
        /// accurate as the code that sets them.
        /// </summary>
        public bool IsHashASCII;

        public byte AlwaysByte0;

        public byte AlwaysByte1;
        public byte[] AlwaysBytes;
        public string alwaysNull;
        public bool IsAlwaysASCII;

        public byte[] dbyte;
        public string data;


        public ushort Mode;

        public int alwaysZero;

        public uint inode;

        public uint UserId;


        public uint GroupId;

        public DateTime aTime;

        public DateTime bTime;

        public DateTime cTime;

        public byte[] lengbyte;

        public long FileLength;

        public byte[] flagbyte;

        public byte flag;

        public byte[] propertybyte;

        
        /// <summary>
        /// Nothing ties PropertyCount to the length of Properties, so code that fills the record
        /// must keep the two consistent.
        /// </summary>
        public byte PropertyCount;
        public Property[] Properties;

        public struct Property
        {
            public byte NameByte0;

            public byte NameByte1;
            public byte[] NameBytes;
            public string Name;

            public byte ValueByte0;
            public byte ValueByte1;
            public byte[] ValueBytes;
            public string Value;

            public bool IsPropertyASCII;
        }
    }
}
