using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackupAndRestoreCommon;
using BackupLibrary;
using CalrivioPodLib.Parsers.Information;
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Model;
using ToolsHelper.Plist;
using TransferUI.BackupData;
using TransferUI.ViewModel.ControlViewModel.Backup;
using Xunit;
using F = Tests.BackupLibrary.BackupFixture;

namespace Tests.TransferUI.Backup
{
    /// <summary>
    /// Backups as the backup page reads them: a backup folder is listed as a tree node, its manifest
    /// indexes the stored database of each kind and the backup readers read it; two backups are
    /// merged as MergeViewModel merges them; a damaged backup is not listed and indexes nothing, and a
    /// damaged message database is not read.
    /// (ManifestDataManage.GetDatabasePath, which copies the file out, may open the password window
    /// and so does not load without WPF: the tests read the stored file the manifest names.)
    /// </summary>
    public class BackupBrowseTests
    {
        private static void WriteBackupPlists(string backup, string deviceName, string version)
        {
            Dictionary<string, object> lockdown = new Dictionary<string, object>();
            lockdown.Add("DeviceName", deviceName);
            lockdown.Add("ProductVersion", version);
            Dictionary<string, object> manifest = new Dictionary<string, object>();
            manifest.Add("Date", new DateTime(2020, 1, 2, 3, 4, 5));
            manifest.Add("IsEncrypted", false);
            manifest.Add("Lockdown", lockdown);
            PListReadWrite.writeBinary(manifest, Path.Combine(backup, "Manifest.plist"));
            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("Device Name", deviceName);
            info.Add("Product Version", version);
            PListReadWrite.writeBinary(info, Path.Combine(backup, "Info.plist"));
        }

        private static TreeViewItemModel KindNode(TreeViewItemModel backup, BackupDisplayNode node)
        {
            return backup.Children.Single(c => c.Node == node);
        }

        /// <summary>The stored file of a device path, as the node's manifest read indexes it.</summary>
        private static string StoredFile(TreeViewItemModel backup, BackupDisplayNode node, string domain, string path)
        {
            Dictionary<string, List<ManifestDataModel>> manifest = new ManifestDataManage(KindNode(backup, node), true).ReadManifestDataBase();
            ManifestDataModel model = manifest[domain].Single(m => m.FilePath == path);
            Assert.Equal(Path.GetFileName(path), model.FileName);
            return model.FileBackUpPath;
        }

        private static List<Note> ReadNotes(TreeViewItemModel backup)
        {
            return new Backup_Note { databasePath = StoredFile(backup, BackupDisplayNode.Note, "HomeDomain", "Library/Notes/notes.sqlite") }.QueryNotes();
        }

        [Fact]
        public void BackupIsListedAndItsRecordsRead()
        {
            using (F f = new F())
            {
                WriteBackupPlists(f.A, "Ann's phone", "7.1");
                f.Create(f.A, F.Notes, "insert into ZNOTE(Z_PK, ZTITLE, ZCREATIONDATE) values(1, 'Shopping', 1)",
                    "insert into ZNOTEBODY(ZOWNER, ZCONTENT) values(1, 'milk')");
                f.Create(f.A, F.AddressBook, "insert into ABPerson(First, Last, Organization) values('Ann', 'Lee', 'Acme')",
                    "insert into ABMultiValue(record_id, property, identifier, label, value) values(1, 3, 0, 1, '555-1234')");
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags) values('555-1234', 1500000000, 65, 1)");

                TreeViewItemModel backup = TreeViewItemModel.CreateBackupItem(f.A);

                Assert.Equal("Ann's phone", backup.DisplayName);
                Assert.False(backup.IsEncrypted);
                Note note = ReadNotes(backup).Single();
                Assert.Equal("Shopping", note.Subject);
                Assert.Equal("milk", note.Content);

                CallHistory call = new Backup_CallHistory { databasePath = StoredFile(backup, BackupDisplayNode.CallHistory, "WirelessDomain", "Library/CallHistory/call_history.db") }.QueryCallHistory().Single();
                Assert.Equal("555-1234", call.Number);
                Assert.Equal(65, call.Duration);
                Assert.True(call.IsOutgoing);
                ContactEntity contact = new Backup_Contact { databasePath = StoredFile(backup, BackupDisplayNode.Contacts, "HomeDomain", "Library/AddressBook/AddressBook.sqlitedb") }.QueryContacts().Single();
                Assert.Equal("Ann", contact.FirstName);
                Assert.Equal("555-1234", contact.PhoneNumberList.Single().Value);
                // The vCard export writes "ORG:" with the company and the department of a contact that has a company.
                Assert.Equal("Acme", contact.CompanyName);
                Assert.Equal("", contact.Department);
            }
        }

        [Fact]
        public void BackupMessagesKeepTheirTextInBothDatabaseForms()
        {
            using (F f = new F())
            {
                WriteBackupPlists(f.A, "A", "9.3.2");
                WriteBackupPlists(f.B, "B", "4.3");
                f.Create(f.A, F.Sms, "insert into chat(chat_identifier, service_name) values('555-0100', 'SMS')",
                    "insert into message(text, date, is_from_me, service) values('hello', 500000000, 0, 'SMS'), ('\uFFFC', 500000100, 1, 'SMS')",
                    "insert into chat_message_join values(1, 1), (1, 2)");
                F.Exec(Path.Combine(f.B, F.Sms), "create table message(address, text, date, flags)", "insert into message values('555-0100', 'old hello', 1300000000, 2)");
                f.AddToManifest(f.B, F.Sms);
                List<MessageModel> messages = new List<MessageModel>();
                foreach (string folder in new[] { f.A, f.B })
                {
                    // As BackupMessageViewModel.OnRefreshEvent reads the chosen backup's conversations
                    TreeViewItemModel backup = TreeViewItemModel.CreateBackupItem(folder);
                    MessageManager manager = new MessageManager(StoredFile(backup, BackupDisplayNode.Message, "HomeDomain", "Library/SMS/sms.db"), "", backup.BackupFolderPath);
                    Assert.Equal(0, manager.GetDeviceMessageInfo(false));
                    messages.AddRange(manager.SMSContactList.Single().MessageList);
                }

                // The exports and the page write a message's text only when IsTextMedia is set.
                Assert.Equal(new[] { "hello", "\uFFFC", "old hello" }, messages.Select(m => m.MsgText));
                Assert.Equal(new[] { true, false, true }, messages.Select(m => m.IsTextMedia));
            }
        }

        [Fact]
        public void MergeAddsTheSourceBackupsNotesToTheTarget()
        {
            using (F f = new F())
            {
                WriteBackupPlists(f.A, "A", "7.1");
                WriteBackupPlists(f.B, "B", "7.1");
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.Notes, "insert into Z_PRIMARYKEY values(7, 'Note', 0, 1), (8, 'NoteBody', 0, 1)", "insert into ZSTORE values(1, 'LOCAL_NOTES_STORE')",
                        "insert into ZNOTE(Z_PK, Z_ENT, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZTITLE) values(1, 7, 1, 1, 5.0, 6.0, 'g" + backup + "', '" + (backup == f.A ? "from A" : "B own") + "')",
                        "insert into ZNOTEBODY(Z_PK, Z_ENT, ZOWNER, ZCONTENT) values(1, 8, 1, 'body')");
                }
                TreeViewItemModel source = TreeViewItemModel.CreateBackupItem(f.A);
                TreeViewItemModel target = TreeViewItemModel.CreateBackupItem(f.B);

                // As MergeViewModel.MergeDeviceDatabase: the chosen kinds merged from the source backup into the target's.
                DBMergeTool mergeTool = new DBMergeTool();
                List<BackupDataBaseEnum> results = new List<BackupDataBaseEnum>();
                mergeTool.MergeDataResultEvent += (kind, isSuccess) => { if (isSuccess) results.Add(kind); };
                CloneBaseModel baseModel = new CloneBaseModel();
                baseModel.SourceBackupPath = source.BackupFolderPath;
                baseModel.TargetBackupPath = target.BackupFolderPath;
                baseModel.SourceIOSVersion = source.IosVersion;
                baseModel.TargetIOSVersion = target.IosVersion;
                baseModel.SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Note };
                baseModel.IsBothIphone = true;
                baseModel.AppKeys = new List<string>();
                mergeTool.CopyDBWhileMergeData(baseModel);

                Assert.Equal(BackupDataBaseEnum.Note, results.Single());
                Assert.Equal(new[] { "B own", "from A" }, ReadNotes(TreeViewItemModel.CreateBackupItem(f.B)).Select(n => n.Subject).OrderBy(s => s));
            }
        }

        [Fact]
        public void DamagedBackupGivesNoDatabase()
        {
            using (F f = new F())
            {
                WriteBackupPlists(f.A, "A", "7.1");
                f.Create(f.A, F.Notes, "insert into ZNOTE(Z_PK, ZTITLE) values(1, 'lost')");
                File.WriteAllBytes(Path.Combine(f.A, "Manifest.mbdb"), new byte[] { 0x6d, 0x62, 0x64, 0x62, 0xff });
                TreeViewItemModel noteNode = KindNode(TreeViewItemModel.CreateBackupItem(f.A), BackupDisplayNode.Note);

                ManifestDataManage manage = new ManifestDataManage(noteNode, true);

                Assert.Empty(manage.ReadManifestDataBase());
                Assert.Empty(manage.GetAppDomainMBFile("HomeDomain"));
                // A damaged message database answers -1 (MessageViewModel.ReadMessages then shows an empty list).
                File.WriteAllText(Path.Combine(f.A, F.Sms), "not a database");
                Assert.Equal(-1, new MessageManager(Path.Combine(f.A, F.Sms), "", f.A).GetDeviceMessageInfo(false));
                File.WriteAllText(Path.Combine(f.B, "Manifest.plist"), "<plist><dict><key>Lockdown");
                Assert.Null(TreeViewItemModel.CreateBackupItem(f.B));
            }
        }
    }
}
