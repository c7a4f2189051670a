// Stand-in for the maker's device library and the device: reading encrypted backups. The stand-in device
// never makes one and no Apple encryption is rebuilt, so a file of an encrypted backup is never decrypted.
using BackupLibrary;

namespace CalrivioPodLib.Parsers.Backup
{
    public partial class Decryption
    {
        protected readonly string BackupPath;

        protected Decryption(string backupPath)
        {
            BackupPath = backupPath;
        }

        /// <summary>Writes nothing and gives false: the file stays unread, as when a wrong password was given.</summary>
        public bool DecryptSingleFile(MBFileRecord record, string encryptedFile, string outputFile)
        {
            return false;
        }

        /// <summary>Backups made with a keybag (iOS 4 and later).</summary>
        public class DecriptionAbove4 : Decryption
        {
            public DecriptionAbove4(string backupPath)
                : base(backupPath)
            {
            }
        }

        /// <summary>Backups made before iOS 4.</summary>
        public class DecriptionBelow4 : Decryption
        {
            public DecriptionBelow4(string backupPath)
                : base(backupPath)
            {
            }
        }
    }
}
