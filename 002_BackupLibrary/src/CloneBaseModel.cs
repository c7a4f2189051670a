/*
 * What a merge or clone is asked to do: the source and target backup folders with their iOS
 * versions, and the kinds of database chosen. IsBothIphone and AppKeys are handed on by the
 * callers as they found them.
 */
using System.Collections.Generic;

namespace BackupLibrary
{
    public class CloneBaseModel
    {
        private string _sourceBackupPath;
        private string _targetBackupPath;
        private string _sourceIOSVersion;
        private string _targetIOSVersion;
        private List<BackupDataBaseEnum> _selectedBackupDBs = new List<BackupDataBaseEnum>();
        private bool _isBothIphone;
        private List<string> _appKeys;

        public string SourceBackupPath
        {
            get { return _sourceBackupPath; }
            set { _sourceBackupPath = value; }
        }

        public string TargetBackupPath
        {
            get { return _targetBackupPath; }
            set { _targetBackupPath = value; }
        }

        public string SourceIOSVersion
        {
            get { return _sourceIOSVersion; }
            set { _sourceIOSVersion = value; }
        }

        public string TargetIOSVersion
        {
            get { return _targetIOSVersion; }
            set { _targetIOSVersion = value; }
        }

        public List<BackupDataBaseEnum> SelectedBackupDBs
        {
            get { return _selectedBackupDBs; }
            set { _selectedBackupDBs = value; }
        }

        public bool IsBothIphone
        {
            get { return _isBothIphone; }
            set { _isBothIphone = value; }
        }

        public List<string> AppKeys
        {
            get { return _appKeys; }
            set { _appKeys = value; }
        }
    }
}
