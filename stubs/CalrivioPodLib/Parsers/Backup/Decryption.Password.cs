// Stand-in for the maker's device library: the password of an encrypted backup. No Apple encryption is
// rebuilt, so no password opens one here: the check refuses, as for a wrong password.
namespace CalrivioPodLib.Parsers.Backup
{
    public partial class Decryption
    {
        /// <summary>Refuses every password: false, and the backup stays locked.</summary>
        public bool CheckPassword(string password)
        {
            return false;
        }
    }
}
