using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BackupLibrary;
using Xunit;
using F = Tests.BackupLibrary.BackupFixture;

namespace Tests.BackupLibrary
{
    public class CloneAndIndexTests
    {
        [Fact]
        public void CloneReplacesTargetTablesWithTheSources()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "A" : "B";
                    f.Create(backup, F.Notes,
                        "insert into Z_PRIMARYKEY values(7, 'Note', 0, 2), (8, 'NoteBody', 0, 2), (9, 'NoteChange', 0, 0)",
                        "insert into ZSTORE values(1, 'LOCAL_NOTES_STORE')", "insert into ZNEXTID values(1, 3, 1, " + (name == "A" ? 12 : 5) + ")",
                        "insert into ZNOTE(Z_PK, Z_ENT, ZBODY, ZSTORE, ZEXTERNALSEQUENCENUMBER, ZGUID, ZTITLE) values(1, 7, 1, 1, 0, 'g1', '" + name + "1'), (2, 7, 2, 1, 0, 'g2', '" + name + "2')",
                        "insert into ZNOTEBODY(Z_PK, Z_ENT, ZOWNER, ZCONTENT) values(1, 8, 1, 'body " + name + "1'), (2, 8, 2, 'body " + name + "2')");
                    f.Create(backup, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)",
                        "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZDATE, ZDURATION, ZADDRESS, ZNAME) values(2, 1, 500.0, 3, x'2B31', 'call " + name + "')");
                }
                BackupFixture.Exec(Path.Combine(f.B, F.Notes), "delete from ZNOTE where Z_PK=2", "delete from ZNOTEBODY where Z_PK=2");
                // The device declares its note dates TIMESTAMP and keeps seconds in them.
                BackupFixture.Exec(Path.Combine(f.A, F.Notes), "alter table ZNOTE drop column ZCREATIONDATE", "alter table ZNOTE add column ZCREATIONDATE TIMESTAMP", "update ZNOTE set ZCREATIONDATE=5.5 where Z_PK=1");
                BackupFixture.Exec(Path.Combine(f.A, F.NewCalls), "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZDATE, ZDURATION, ZADDRESS, ZNAME) values(2, 1, 600.0, 4, x'2B32', 'call A2')");
                List<string> results = new List<string>();
                DBCloneTool tool = new DBCloneTool { sourceDeviceName = "A", targetDeviceName = "B" };
                tool.CloneDataResultEvent += (kind, isSuccess) => results.Add(kind + ":" + isSuccess);

                tool.CopyDBWhileCloneData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "9.1", TargetIOSVersion = "9.0",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Notes, BackupDataBaseEnum.Calls, BackupDataBaseEnum.Safari }
                });

                Assert.Equal(new[] { "Notes:True", "Calls:True" }, results);
                string notes = Path.Combine(f.B, F.Notes);
                Assert.Equal("A1,A2", F.Column(notes, "ZNOTE", "ZTITLE"));
                Assert.Equal("body A1,body A2", F.Column(notes, "ZNOTEBODY", "ZCONTENT"));
                Assert.Equal(5.5, F.Scalar(notes, "select ZCREATIONDATE + 0 from ZNOTE where Z_PK=1"));
                Assert.Equal(12L, F.Scalar(notes, "select ZCOUNTER from ZNEXTID"));
                Assert.Equal("call A,call A2", F.Column(Path.Combine(f.B, F.NewCalls), "ZCALLRECORD", "ZNAME"));
                Assert.Equal("+1,+2", F.Scalar(Path.Combine(f.B, F.NewCalls), "select group_concat(cast(ZADDRESS as text)) from ZCALLRECORD"));
                Assert.Equal(new FileInfo(notes).Length, mbdb.ReadMBDB(f.B).Single(r => r.key == F.Notes).FileLength);
            }
        }

        [Fact]
        public void CloneOfCallsKeepsACallWithoutDate()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)", "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZDURATION, ZADDRESS, ZNAME) values(2, 1, 3, x'2B31', 'no date')");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 0)");
                List<string> results = new List<string>();
                DBCloneTool tool = new DBCloneTool();
                tool.CloneDataResultEvent += (kind, isSuccess) => results.Add(kind + ":" + isSuccess);

                tool.CopyDBWhileCloneData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "9.0", TargetIOSVersion = "9.0",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Calls }
                });

                Assert.Equal(new[] { "Calls:True" }, results);
                Assert.Equal("no date", F.Scalar(Path.Combine(f.B, F.NewCalls), "select ZNAME from ZCALLRECORD where ZDATE is null"));
            }
        }

        [Fact]
        public void CloneOfCallsToAnOldDeviceSkipsACallWithoutAddress()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 2)",
                    "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZORIGINATED, ZDATE, ZDURATION, ZNAME) values(2, 1, 0, 500.0, 3, 'hidden')",
                    "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZORIGINATED, ZDATE, ZDURATION, ZADDRESS, ZNAME) values(2, 1, 1, 600.0, 4, x'2B31', 'known')");
                f.Create(f.B, F.OldCalls);
                f.Create(f.B, F.AddressBook);
                List<string> results = new List<string>();
                DBCloneTool tool = new DBCloneTool();
                tool.CloneDataResultEvent += (kind, isSuccess) => results.Add(kind + ":" + isSuccess);

                tool.CopyDBWhileCloneData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "9.0", TargetIOSVersion = "7.1",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Calls }
                });

                Assert.Equal(new[] { "Calls:True" }, results);
                Assert.Equal("+1", F.Column(Path.Combine(f.B, F.OldCalls), "call", "address"));
            }
        }

        [Fact]
        public void CloneOfIOS9CallsToAnIOS8DeviceWritesTheAddressAsText()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 0)");
                }
                BackupFixture.Exec(Path.Combine(f.A, F.NewCalls), "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZDATE, ZDURATION, ZADDRESS, ZNAME) values(2, 1, 500.0, 3, x'2B31', 'A')");

                new DBCloneTool().CopyDBWhileCloneData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "9.0", TargetIOSVersion = "8.4",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Calls }
                });

                Assert.Equal("text:+1", F.Scalar(Path.Combine(f.B, F.NewCalls), "select typeof(ZADDRESS) || ':' || ZADDRESS from ZCALLRECORD"));
            }
        }

        [Fact]
        public void CloneOfOldCallsToANewDeviceKeepsTheirCountry()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, country_code, read) values('+100', 100, 5, 5, -1, 'out', 460, 1), ('+200', 200, 5, 4, -1, 'in', 310, 1)");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 0)");
                List<string> results = new List<string>();
                DBCloneTool tool = new DBCloneTool();
                tool.CloneDataResultEvent += (kind, isSuccess) => results.Add(kind + ":" + isSuccess);

                tool.CopyDBWhileCloneData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "6.1", TargetIOSVersion = "9.0",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Calls }
                });

                Assert.Equal(new[] { "Calls:True" }, results);
                Assert.Equal("cn,310", F.Column(Path.Combine(f.B, F.NewCalls), "ZCALLRECORD", "ZISO_COUNTRY_CODE"));
            }
        }

        [Fact]
        public void CloneOfOldCallsGivesAFaceTimeCallItsOwnDirection()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, country_code, read) values('+100', 100, 5, 5, -1, 'out', 460, 1), ('+200', 200, 5, 16, -1, 'facetime', 460, 1)");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 0)");

                new DBCloneTool().CopyDBWhileCloneData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "6.1", TargetIOSVersion = "9.0",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Calls }
                });

                Assert.Equal("1,0", F.Column(Path.Combine(f.B, F.NewCalls), "ZCALLRECORD", "ZORIGINATED"));
            }
        }

        [Fact]
        public void CloneOfMessagesKeepsTheirLinks()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "A" : "B";
                    f.Create(backup, F.Sms, "insert into chat(guid, chat_identifier) values('c', '+100')", "insert into handle(id) values('+100')",
                        "insert into message(guid, text, handle_id) values('m1', '" + name + "1', 1), ('m2', '" + name + "2', 1)", "insert into attachment(guid, filename) values('a', 'none')",
                        "insert into chat_handle_join values(1, 1)", "insert into chat_message_join values(1, 1), (1, 2)", "insert into message_attachment_join values(2, 1)");
                }

                new DBCloneTool().CopyDBWhileCloneData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "9.0", TargetIOSVersion = "9.0",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Sms }
                });

                string db = Path.Combine(f.B, F.Sms);
                Assert.Equal("A1,A2", F.Column(db, "message", "text"));
                Assert.Equal("1,1,2,2", F.Scalar(db, "select (select count(*) from chat_handle_join) || ',' || (select group_concat(message_id) from chat_message_join) || ',' || (select message_id from message_attachment_join)"));
            }
        }

        [Fact]
        public void ManifestRoundTrip()
        {
            using (F f = new F())
            {
                // Two records as a device writes them: one with a SHA-1 and a property, one without.
                MemoryStream bytes = new MemoryStream();
                Action<byte[]> put = b => bytes.Write(b, 0, b.Length);
                Action<string> text = s => { if (s == null) { put(new byte[] { 0xFF, 0xFF }); } else { put(new[] { (byte)(s.Length >> 8), (byte)s.Length }); put(Encoding.ASCII.GetBytes(s)); } };
                byte[] hash = Enumerable.Range(0, 20).Select(i => (byte)(i * 13)).ToArray();
                put(Encoding.ASCII.GetBytes("mbdb")); put(new byte[] { 5, 0 });
                text("HomeDomain"); text("Library/Notes/notes.sqlite"); text(null);
                put(new byte[] { 0, 20 }); put(hash); text(null);
                put(new byte[] { 0x81, 0xA4, 0, 0, 0, 0, 0, 0, 0x30, 0x39, 0, 0, 0x01, 0xF5, 0, 0, 0x01, 0xF5, 0x57, 0, 0, 0, 0x57, 0, 0, 1, 0x57, 0, 0, 2, 0, 0, 0, 0, 0, 0, 0x10, 0, 4, 1 });
                text("com.apple.backup"); text("yes");
                text("MediaDomain"); text("Library/SMS"); text(null); text(null); text(null);
                put(new byte[] { 0x41, 0xED, 0, 0, 0, 0, 0, 0, 0, 7, 0, 0, 0, 0, 0, 0, 0, 0, 0x57, 0, 0, 0, 0x57, 0, 0, 0, 0x57, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
                File.WriteAllBytes(Path.Combine(f.B, "Manifest.mbdb"), bytes.ToArray());

                List<MBFileRecord> records = mbdb.ReadMBDB(f.B);
                Assert.Equal(2, records.Count);
                MBFileRecord notes = records[0];
                Assert.Equal(F.Notes, notes.key);
                Assert.Equal(BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant(), notes.DataHash);
                Assert.Equal(0x81A4, notes.Mode);
                Assert.Equal(12345u, notes.inode);
                Assert.Equal(0x1000L, notes.FileLength);
                Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(0x57000001), notes.bTime);
                Assert.Equal("yes", notes.Properties.Single(p => p.Name == "com.apple.backup").Value);
                Assert.Null(records[1].DataHash);

                File.WriteAllText(Path.Combine(f.B, notes.key), "merged notes");
                string newHash = mbdb.UpdateMBDBContentFileInfo(Path.Combine(f.B, notes.key), notes);
                notes.DataHash = newHash;
                string manifest = Path.Combine(f.B, "Manifest.mbdb");
                mbdb.WriteMBDB(records, manifest, manifest);

                List<MBFileRecord> again = mbdb.ReadMBDB(f.B);
                Assert.Equal(newHash, again[0].DataHash);
                Assert.Equal(12L, again[0].FileLength);
                Assert.Equal("yes", again[0].Properties.Single().Value);
                Assert.Equal(new[] { "Library/Notes/notes.sqlite", "Library/SMS" }, again.Select(r => r.Path));
                Assert.Equal(0x41ED, again[1].Mode);
                Assert.Null(again[1].DataHash);
            }
        }

        [Fact]
        public void RenameOldBackupFolderUsesTheLastBackupDateUnlessThatNameIsTaken()
        {
            using (F f = new F())
            {
                string plist = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>Last Backup Date</key><date>2016-03-04T12:06:07Z</date></dict></plist>";
                File.WriteAllText(Path.Combine(f.A, "Info.plist"), plist);
                BackupAndRestoreTool.RenameOldBackupFolder(f.A);
                Assert.False(Directory.Exists(f.A));
                string renamed = Directory.GetDirectories(f.Root, "A-20160304-*").Single();
                Assert.Matches(@"^A-20160304-\d{6}$", Path.GetFileName(renamed));

                // A second backup of that date finds its name taken and falls back to its creation time.
                Directory.CreateDirectory(f.A);
                File.WriteAllText(Path.Combine(f.A, "Info.plist"), plist);
                DateTime created = new DirectoryInfo(f.A).CreationTime;
                BackupAndRestoreTool.RenameOldBackupFolder(f.A);
                Assert.True(Directory.Exists(f.A + created.ToString("-yyyyMMdd-HHmmss")));
                Assert.True(Directory.Exists(renamed));
            }
        }

        [Fact]
        public void CheckCloneIsHighToLow()
        {
            Assert.True(Utils.CheckCloneIsHighToLow("8.4", "9.0"));
            Assert.False(Utils.CheckCloneIsHighToLow("10.3", "9.3"));
            Assert.True(Utils.CheckCloneIsHighToLow("9.1.2", "9.1"));
            Assert.True(Utils.CheckCloneIsHighToLow("9.1", "9.3"));
            Assert.False(Utils.CheckCloneIsHighToLow("9.3", "9.1"));
            Assert.Null(Utils.CheckCloneIsHighToLow("", "9.1"));
        }
    }
}
