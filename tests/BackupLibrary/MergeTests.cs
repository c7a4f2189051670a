using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackupLibrary;
using Xunit;
using F = Tests.BackupLibrary.BackupFixture;

namespace Tests.BackupLibrary
{
    /// <summary>
    /// Each merge kind: the records of backup A land in backup B beside B's own; where the merge
    /// looks for a twin in B, a second merge adds nothing more.
    /// </summary>
    public class MergeTests
    {
        private static bool Merge(F f, BackupDataBaseEnum kind, string version = "9.0")
        {
            return DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, version, version, kind);
        }

        [Fact]
        public void MessagesWithAttachmentFile()
        {
            using (F f = new F())
            {
                string attachment = "Library/SMS/Attachments/ab/12/photo.jpg";
                string attachmentKey = F.Key("MediaDomain", attachment);
                f.Create(f.A, F.Sms,
                    "insert into chat(guid, chat_identifier, service_name) values('c1', '+100', 'SMS')",
                    "insert into handle(id, service) values('+100', 'SMS')", "insert into chat_handle_join values(1, 1)",
                    "insert into message(guid, text, handle_id, date) values('m1', 'from A', 1, 1)", "insert into chat_message_join values(1, 1)",
                    "insert into attachment(guid, filename) values('a1', '~/" + attachment + "')", "insert into message_attachment_join values(1, 1)");
                File.WriteAllText(Path.Combine(f.A, attachmentKey), "jpeg");
                f.AddToManifest(f.A, attachmentKey, "MediaDomain", attachment);
                f.Create(f.B, F.Sms,
                    "insert into chat(guid, chat_identifier, service_name) values('c9', '+900', 'SMS')",
                    "insert into handle(id, service) values('+900', 'SMS')", "insert into chat_handle_join values(1, 1)",
                    "insert into message(guid, text, handle_id, date) values('m9', 'B own', 1, 1)", "insert into chat_message_join values(1, 1)");
                // The device's attachment triggers call functions only the device has; the merge must lift them.
                foreach (string trigger in new[] { "delete_attachment_files", "before_delete_attachment_files", "before_delete_on_attachment", "after_delete_on_attachment" })
                {
                    F.Exec(Path.Combine(f.B, F.Sms), "create trigger " + trigger + " before delete on attachment begin select delete_attachment_path(old.filename); end");
                }

                Assert.True(Merge(f, BackupDataBaseEnum.Message));

                string db = Path.Combine(f.B, F.Sms);
                Assert.Equal("B own,from A", F.Column(db, "message", "text"));
                Assert.Equal("+900,+100", F.Column(db, "chat", "chat_identifier"));
                Assert.Equal("'~/" + attachment + "'", "'" + F.Column(db, "attachment", "filename") + "'");
                Assert.Equal(2L, F.Scalar(db, "select message_id from message_attachment_join"));
                Assert.Equal("jpeg", File.ReadAllText(Path.Combine(f.B, attachmentKey)));
                List<MBFileRecord> manifest = mbdb.ReadMBDB(f.B);
                Assert.Contains(manifest, r => r.key == attachmentKey && r.Domain == "MediaDomain");
                Assert.Equal(new FileInfo(db).Length, manifest.Single(r => r.key == F.Sms).FileLength);

                Assert.True(Merge(f, BackupDataBaseEnum.Message));
                Assert.Equal("+900,+100", F.Column(db, "chat", "chat_identifier"));
                Assert.Equal("+900,+100", F.Column(db, "handle", "id"));
                Assert.Equal(1L, F.Scalar(db, "select count(*) from attachment"));
                Assert.Equal(3L, F.Scalar(db, "select message_id from message_attachment_join where attachment_id=(select rowid from attachment)"));
                Assert.Equal(4L, F.Scalar(db, "select count(*) from sqlite_master where type='trigger'"));
            }
        }

        [Fact]
        public void GroupChatHandleNewToTheTargetIsAdded()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.Sms,
                    "insert into chat(guid, chat_identifier, service_name) values('c1', 'group', 'SMS')",
                    "insert into handle(id, service) values('+100', 'SMS'), ('+200', 'SMS')", "insert into chat_handle_join values(1, 1), (1, 2)",
                    "insert into message(guid, text, handle_id, date) values('m2', 'from 200', 2, 1)", "insert into chat_message_join values(1, 1)");
                f.Create(f.B, F.Sms, "insert into handle(id, service) values('+100', 'SMS')");

                Assert.True(Merge(f, BackupDataBaseEnum.Message));

                Assert.Equal("+200", F.Scalar(Path.Combine(f.B, F.Sms), "select h.id from message m join handle h on h.rowid=m.handle_id where m.text='from 200'"));
            }
        }

        [Fact]
        public void ContactsJoinThePersonOfTheSameName()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.AddressBook,
                    "insert into ABMultiValueLabel(value) values('_$!<Mobile>!$_')",
                    "insert into ABPerson(First, Last) values('Ann', 'Lee')", "insert into ABPerson(First) values('Bob')",
                    "insert into ABMultiValue(record_id, property, identifier, label, value) values(1, 3, 0, 1, '555-1234'), (1, 4, 0, null, 'ann@a.example'), (2, 3, 0, 1, '555-9999')",
                    "insert into ABPersonFullTextSearch_content(docid, c0First, c15Phone) values(1, 'Ann', '5551234'), (2, 'Bob', '5559999')");
                f.Create(f.B, F.AddressBook,
                    "insert into ABMultiValueLabel(value) values('_$!<Home>!$_'), ('_$!<Mobile>!$_')",
                    "insert into ABPerson(First, Last) values('Ann', 'Lee')",
                    "insert into ABMultiValue(record_id, property, identifier, label, value) values(1, 3, 0, 2, '555-1234')",
                    "insert into ABPersonFullTextSearch_content(docid, c0First, c15Phone) values(1, 'Ann', '5551234')",
                    // iOS 9 triggers call functions only the device has; the merge must lift them and put them back.
                    "create trigger person_changed after insert on ABPerson begin select ab_person_changed(new.ROWID); end");
                // Pictures of both people in A; Ann already has hers in B, so only Bob's are added.
                f.Create(f.A, F.AddressBookImages, "insert into ABThumbnailImage(record_id, data) values(1, x'01'), (2, x'02')", "insert into ABFullSizeImage(record_id, data) values(1, x'01'), (2, x'02')");
                f.Create(f.B, F.AddressBookImages, "insert into ABThumbnailImage(record_id, data) values(1, x'09')", "insert into ABFullSizeImage(record_id, data) values(1, x'09')");

                for (int i = 0; i < 2; i++)
                {
                    Assert.True(Merge(f, BackupDataBaseEnum.Contact));
                    string db = Path.Combine(f.B, F.AddressBook);
                    Assert.Equal("Ann,Bob", F.Column(db, "ABPerson", "First"));
                    Assert.Equal("555-1234,ann@a.example", F.Scalar(db, "select group_concat(value) from (select value from ABMultiValue where record_id=1 order by UID)"));
                    Assert.Equal(2L, F.Scalar(db, "select label from ABMultiValue where value='555-9999' and record_id=2"));
                    Assert.Equal("9999", F.Column(db, "ABPhoneLastFour", "value"));
                    Assert.Equal(1L, F.Scalar(db, "select count(*) from sqlite_master where type='trigger' and name='person_changed'"));
                    Assert.Equal("1,2", F.Column(Path.Combine(f.B, F.AddressBookImages), "ABThumbnailImage", "record_id"));
                    Assert.Equal("1,2", F.Column(Path.Combine(f.B, F.AddressBookImages), "ABFullSizeImage", "record_id"));
                }
            }
        }

        [Fact]
        public void ContactThatFailsLeavesTheTargetAndItsTriggersAsTheyWere()
        {
            using (F f = new F())
            {
                // Bob's address entry names a key the source has no row for, so merging him fails.
                f.Create(f.A, F.AddressBook, "insert into ABPerson(First) values('Ann'), ('Bob')",
                    "insert into ABMultiValue(record_id, property, identifier) values(2, 5, 0)", "insert into ABMultiValueEntry(parent_id, key, value) values(1, 7, 'Main St')");
                f.Create(f.B, F.AddressBook, "create trigger person_changed after insert on ABPerson begin select ab_person_changed(new.ROWID); end");
                f.Create(f.A, F.AddressBookImages);
                f.Create(f.B, F.AddressBookImages);

                Assert.False(Merge(f, BackupDataBaseEnum.Contact));

                string db = Path.Combine(f.B, F.AddressBook);
                Assert.Equal(0L, F.Scalar(db, "select count(*) from ABPerson"));
                Assert.Equal(1L, F.Scalar(db, "select count(*) from sqlite_master where type='trigger' and name='person_changed'"));
            }
        }

        [Fact]
        public void NotesWithTheirBodies()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "A" : "B";
                    f.Create(backup, F.Notes,
                        "insert into Z_PRIMARYKEY values(7, 'Note', 0, 1), (8, 'NoteBody', 0, 1)", "insert into ZSTORE values(1, 'LOCAL_NOTES_STORE')",
                        "insert into ZNOTE(Z_PK, Z_ENT, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZTITLE) values(1, 7, 1, 1, 5.0, 6.0, 'g" + name + "', 'note " + name + "')",
                        "insert into ZNOTEBODY(Z_PK, Z_ENT, ZOWNER, ZCONTENT) values(1, 8, 1, 'body " + name + "')");
                }

                Assert.True(Merge(f, BackupDataBaseEnum.Note));

                string db = Path.Combine(f.B, F.Notes);
                Assert.Equal("note B,note A", F.Column(db, "ZNOTE", "ZTITLE"));
                Assert.Equal("body A", F.Scalar(db, "select ZCONTENT from ZNOTEBODY b join ZNOTE n on n.ZBODY=b.Z_PK and b.ZOWNER=n.Z_PK where n.ZGUID='gA'"));
            }
        }

        [Fact]
        public void OldCallHistoryLinksCallsToContacts()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, read, answered) values('+1 555 0100 4321', 100, 5, 1, -1, 'A', 1, 1)");
                f.Create(f.B, F.OldCalls, "insert into call(address, date, duration, flags, id, name, read, answered) values('5550000', 200, 9, 0, -1, 'B', 1, 1)");
                f.Create(f.B, F.AddressBook, "insert into ABMultiValue(record_id, property, value) values(42, 3, '555-4321')");

                Assert.True(Merge(f, BackupDataBaseEnum.CallHistory, "7.1"));

                string db = Path.Combine(f.B, F.OldCalls);
                Assert.Equal("5550000,+1 555 0100 4321", F.Column(db, "call", "address"));
                Assert.Equal(42L, F.Scalar(db, "select id from call where name='A'"));
            }
        }

        [Fact]
        public void IOS6CallsAreMergedIntoAnIOS7Device()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, read) values('+100', 100, 5, 4, -1, 'A', 1), ('+200', 200, 0, 4, -1, 'C', 1)");
                f.Create(f.B, F.OldCalls);
                f.Create(f.B, F.AddressBook);

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "6.1", "7.1", BackupDataBaseEnum.CallHistory));

                Assert.Equal("A,C", F.Column(Path.Combine(f.B, F.OldCalls), "call", "name"));
                Assert.Equal("1,0", F.Column(Path.Combine(f.B, F.OldCalls), "call", "answered"));
            }
        }

        [Fact]
        public void OldCallThatCannotBeReadIsNotInsertedWithThePreviousCallsValues()
        {
            using (F f = new F())
            {
                // The second call has no country code, which the iOS 6 reading cannot convert.
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, country_code, read) values('+100', 100, 5, 4, -1, 'A', 460, 1), ('+200', 200, 5, 4, -1, 'C', null, 1)");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)");
                f.Create(f.B, F.AddressBook);

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "6.1", "9.0", BackupDataBaseEnum.CallHistory));

                Assert.Equal(1L, F.Scalar(Path.Combine(f.B, F.NewCalls), "select count(*) from ZCALLRECORD where ZNAME='A'"));
            }
        }

        [Fact]
        public void OldCallFromOutsideChinaIsMerged()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, country_code, read) values('+100', 100, 5, 4, -1, 'A', 310, 1)");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)");
                f.Create(f.B, F.AddressBook);

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "6.1", "9.0", BackupDataBaseEnum.CallHistory));

                Assert.Equal("A", F.Column(Path.Combine(f.B, F.NewCalls), "ZCALLRECORD", "ZNAME"));
            }
        }

        [Fact]
        public void OldFaceTimeCallDoesNotTakeThePreviousCallsDirection()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, country_code, read) values('+100', 100, 5, 5, -1, 'out', 460, 1), ('+200', 200, 5, 16, -1, 'facetime', 460, 1)");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)");
                f.Create(f.B, F.AddressBook);

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "6.1", "9.0", BackupDataBaseEnum.CallHistory));

                Assert.Equal("1,0", F.Column(Path.Combine(f.B, F.NewCalls), "ZCALLRECORD", "ZORIGINATED"));
            }
        }

        [Fact]
        public void OldCallIsMergedBesideATargetCallWithoutAddress()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.OldCalls, "insert into call(address, date, duration, flags, id, name, read, answered) values('+100', 100, 5, 1, -1, 'A', 1, 1)");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)", "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZDATE, ZDURATION, ZNAME) values(2, 1, 500.0, 3, 'hidden')");
                f.Create(f.B, F.AddressBook);

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "7.1", "9.0", BackupDataBaseEnum.CallHistory));

                Assert.Equal("hidden,A", F.Column(Path.Combine(f.B, F.NewCalls), "ZCALLRECORD", "ZNAME"));
            }
        }

        [Fact]
        public void NewCallWithoutAddressIsMergedIntoAnOldDevice()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)", "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZORIGINATED, ZDATE, ZDURATION, ZNAME) values(2, 1, 0, 500.0, 3, 'hidden')");
                f.Create(f.B, F.OldCalls);
                f.Create(f.B, F.AddressBook);

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "9.0", "7.1", BackupDataBaseEnum.CallHistory));

                Assert.Equal("hidden", F.Column(Path.Combine(f.B, F.OldCalls), "call", "name"));
            }
        }

        [Fact]
        public void NewCallsAreMergedIntoAnIOS5DeviceWithTheirDirection()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 2)",
                    "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZORIGINATED, ZDATE, ZDURATION, ZADDRESS, ZNAME) values(2, 1, 1, 500.0, 3, x'2B313030', 'out'), (2, 1, 0, 600.0, 4, x'2B323030', 'in')");
                f.Create(f.B, F.OldCalls);
                f.Create(f.B, F.AddressBook);

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "9.0", "5.1", BackupDataBaseEnum.CallHistory));

                string db = Path.Combine(f.B, F.OldCalls);
                Assert.Equal("out,in", F.Column(db, "call", "name"));
                Assert.Equal("5,4", F.Column(db, "call", "flags"));
            }
        }

        [Fact]
        public void IOS9CallAddressIsMergedAsTextIntoAnIOS8Device()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 0)");
                }
                F.Exec(Path.Combine(f.A, F.NewCalls), "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZDATE, ZDURATION, ZADDRESS, ZNAME, ZUNIQUE_ID) values(2, 1, 500.0, 3, x'2B313030', 'A', 'u')");

                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "9.0", "8.4", BackupDataBaseEnum.CallHistory));

                Assert.Equal("text:+100", F.Scalar(Path.Combine(f.B, F.NewCalls), "select typeof(ZADDRESS) || ':' || ZADDRESS from ZCALLRECORD"));
            }
        }

        [Fact]
        public void NewCallHistory()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)",
                        "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZDATE, ZDURATION, ZADDRESS, ZNAME, ZUNIQUE_ID) values(2, 1, 500.0, 3, x'2B313030', '" + (backup == f.A ? "A" : "B") + "', 'u')");
                }

                Assert.True(Merge(f, BackupDataBaseEnum.CallHistory));

                Assert.Equal("B,A", F.Column(Path.Combine(f.B, F.NewCalls), "ZCALLRECORD", "ZNAME"));
            }
        }

        [Fact]
        public void NewCallWithoutDateIsMerged()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 1)", "insert into ZCALLRECORD(Z_ENT, Z_OPT, ZORIGINATED, ZDURATION, ZADDRESS, ZNAME, ZUNIQUE_ID) values(2, 1, 0, 3, x'2B313030', 'no date', 'u')");
                f.Create(f.B, F.NewCalls, "insert into Z_PRIMARYKEY values(2, 'CallRecord', 0, 0)");
                f.Create(f.B, F.OldCalls);
                f.Create(f.B, F.AddressBook);

                Assert.True(Merge(f, BackupDataBaseEnum.CallHistory));
                Assert.True(DBMergeTool.MergeDBRecords(new List<int>(), f.A, f.B, "9.0", "7.1", BackupDataBaseEnum.CallHistory));

                Assert.Equal("no date", F.Scalar(Path.Combine(f.B, F.NewCalls), "select ZNAME from ZCALLRECORD where ZDATE is null"));
                Assert.Equal("no date", F.Column(Path.Combine(f.B, F.OldCalls), "call", "name"));
            }
        }

        [Fact]
        public void CalendarEventsKeepOneCalendarStoreAndCategory()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "A" : "B";
                    f.Create(backup, F.Calendar,
                        "insert into Store(name, type) values('Default', 0)",
                        "insert into Calendar(store_id, title, flags, supported_entity_types, UUID) values(1, 'Home', 0, 4, 'cal" + name + "')",
                        "insert into CalendarItem(summary, start_date, end_date, calendar_id, UUID, entity_type) values('event " + name + "', 10.0, 20.0, 1, 'ev" + name + "', 2)");
                }
                // A's event is in Home, which is the second category in A and the first in B.
                F.Exec(Path.Combine(f.A, F.Calendar), "insert into Category(name, entity_type) values('Work', 2), ('Home', 2)", "insert into CategoryLink(owner_id, category_id) values(1, 2)");
                F.Exec(Path.Combine(f.B, F.Calendar), "insert into Category(name, entity_type) values('Home', 2)");

                for (int i = 0; i < 2; i++)
                {
                    Assert.True(Merge(f, BackupDataBaseEnum.Calendar));
                }

                string db = Path.Combine(f.B, F.Calendar);
                Assert.Equal("event B,event A,event A", F.Column(db, "CalendarItem", "summary"));
                Assert.Equal("1,1,1", F.Column(db, "CalendarItem", "calendar_id"));
                Assert.Equal(1L, F.Scalar(db, "select count(*) from Calendar"));
                Assert.Equal(1L, F.Scalar(db, "select count(*) from Store"));
                Assert.Equal("Home,Home", F.Scalar(db, "select group_concat(name) from CategoryLink l join Category c on c.ROWID=l.category_id"));
            }
        }

        [Fact]
        public void CalendarNewToTheTargetKeepsItsEvents()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "A" : "B";
                    f.Create(backup, F.Calendar, "insert into Store(name, type) values('Default', 0)",
                        "insert into Calendar(store_id, title, flags, supported_entity_types, UUID) values(1, 'Home', " + (name == "A" ? 0 : 1) + ", 4, 'cal" + name + "')",
                        "insert into CalendarItem(summary, start_date, end_date, calendar_id, UUID, entity_type) values('event " + name + "', 10.0, 20.0, 1, 'ev" + name + "', 2)");
                }

                Assert.True(Merge(f, BackupDataBaseEnum.Calendar));

                Assert.Equal("calA", F.Scalar(Path.Combine(f.B, F.Calendar), "select c.UUID from CalendarItem i join Calendar c on c.ROWID=i.calendar_id where i.summary='event A'"));
            }
        }

        [Fact]
        public void CalendarEventKeepsAllItsExceptionDates()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.Calendar, "insert into Store(name, type) values('Default', 0)",
                        "insert into Calendar(store_id, title, flags, supported_entity_types, UUID) values(1, 'Home', 0, 4, 'cal')");
                }
                F.Exec(Path.Combine(f.A, F.Calendar),
                    "insert into CalendarItem(summary, start_date, end_date, calendar_id, UUID, entity_type) values('weekly', 10.0, 20.0, 1, 'ev', 2)",
                    "insert into ExceptionDate(owner_id, date, sync_order) values(1, 100.0, 0), (1, 200.0, 1), (1, 300.0, 2)");

                Assert.True(Merge(f, BackupDataBaseEnum.Calendar));

                Assert.Equal("100.0,200.0,300.0", F.Column(Path.Combine(f.B, F.Calendar), "ExceptionDate", "date"));
            }
        }

        [Fact]
        public void CalendarEventKeepsAllItsAlarms()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.Calendar, "insert into Store(name, type) values('Default', 0)",
                        "insert into Calendar(store_id, title, flags, supported_entity_types, UUID) values(1, 'Home', 0, 4, 'cal')");
                }
                F.Exec(Path.Combine(f.A, F.Calendar),
                    "insert into CalendarItem(summary, start_date, end_date, calendar_id, UUID, entity_type) values('event', 10.0, 20.0, 1, 'ev', 2)",
                    "insert into Alarm(trigger_interval, calendaritem_owner_id, UUID) values(-600, 1, 'al1'), (-60, 1, 'al2')");

                Assert.True(Merge(f, BackupDataBaseEnum.Calendar));

                Assert.Equal("al1,al2", F.Column(Path.Combine(f.B, F.Calendar), "Alarm", "UUID"));
            }
        }

        [Fact]
        public void CalendarMergeWithoutAKeyListChangesNothing()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.Calendar, "insert into CalendarItem(summary, calendar_id, UUID) values('event', 1, 'ev')");
                }

                Assert.True(DBMergeTool.MergeDBRecords(null, f.A, f.B, "9.0", "9.0", BackupDataBaseEnum.Calendar));

                Assert.Equal(1L, F.Scalar(Path.Combine(f.B, F.Calendar), "select count(*) from CalendarItem"));
            }
        }

        [Fact]
        public void Voicemail()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.Voicemail, "insert into voicemail(remote_uid, date, sender, duration, flags) values(1, 100, '+100', 4, 0)");
                f.Create(f.B, F.Voicemail, "insert into voicemail(remote_uid, date, sender, duration, flags) values(1, 200, '+900', 7, 0)");

                Assert.True(Merge(f, BackupDataBaseEnum.VoiceMail));

                Assert.Equal("+900,+100", F.Column(Path.Combine(f.B, F.Voicemail), "voicemail", "sender"));
            }
        }

        [Fact]
        public void VoicemailThatCannotBeAddedLeavesTheOthers()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.Voicemail, "insert into voicemail(remote_uid, date, sender) values(2, 100, '+200'), (1, 100, '+100')");
                // The target already holds voicemail 1, and keeps one row per remote_uid.
                f.Create(f.B, F.Voicemail, "insert into voicemail(remote_uid, date, sender) values(1, 100, '+100')", "create unique index voicemail_uid on voicemail(remote_uid)");

                Assert.True(Merge(f, BackupDataBaseEnum.VoiceMail));

                Assert.Equal("+100,+200", F.Column(Path.Combine(f.B, F.Voicemail), "voicemail", "sender"));
            }
        }

        [Fact]
        public void BookmarksUnderTheSameFolderAreNotDoubled()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "a" : "b";
                    f.Create(backup, F.Bookmarks, "insert into generations values(1, 1)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children) values(0, 0, null, 1, 'Root', 2)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children, external_uuid) values(1, 1, 0, 1, 'BookmarksBar', 0, 'bar" + name + "')",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children, external_uuid) values(2, 2, 0, 1, 'BookmarksMenu', 1, 'menu" + name + "')",
                        "insert into bookmarks(id, special_id, parent, type, title, url, external_uuid) values(3, 0, 2, 0, 'site " + name + "', 'http://" + name + ".example/', 'u" + name + "')");
                }

                for (int i = 0; i < 2; i++)
                {
                    Assert.True(Merge(f, BackupDataBaseEnum.Bookmarks));
                }

                string db = Path.Combine(f.B, F.Bookmarks);
                Assert.Equal("Root,BookmarksBar,BookmarksMenu,site b,site a", F.Column(db, "bookmarks", "title"));
                Assert.Equal(2L, F.Scalar(db, "select parent from bookmarks where title='site a'"));
            }
        }

        [Fact]
        public void BookmarkFolderNewToTheTargetKeepsItsChildren()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "a" : "b";
                    f.Create(backup, F.Bookmarks, "insert into generations values(1, 1)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children) values(0, 0, null, 1, 'Root', 1)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children, external_uuid) values(1, 1, 0, 1, 'BookmarksMenu', 1, 'menu" + name + "')",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children, external_uuid) values(2, 0, 1, 1, '" + (name == "a" ? "Work" : "News") + "', 0, 'f" + name + "')");
                }
                F.Exec(Path.Combine(f.A, F.Bookmarks), "insert into bookmarks(id, special_id, parent, type, title, url, external_uuid) values(3, 0, 2, 0, 'site a', 'http://a.example/', 'ua')");
                F.Exec(Path.Combine(f.B, F.Bookmarks), "insert into bookmarks(id, special_id, parent, type, title, url, external_uuid) values(3, 0, 2, 0, 'site b', 'http://b.example/', 'ub')");

                Assert.True(Merge(f, BackupDataBaseEnum.Bookmarks));

                string db = Path.Combine(f.B, F.Bookmarks);
                Assert.Equal("Work", F.Scalar(db, "select f.title from bookmarks s join bookmarks f on f.id=s.parent where s.title='site a'"));
                Assert.Equal("News", F.Scalar(db, "select f.title from bookmarks s join bookmarks f on f.id=s.parent where s.title='site b'"));
                Assert.Equal(2L, F.Scalar(db, "select num_children from bookmarks where title='BookmarksMenu'"));
            }
        }

        [Fact]
        public void BookmarkFoldersWithoutATwinAreCopied()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "a" : "b";
                    f.Create(backup, F.Bookmarks, "insert into generations values(1, 1)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children) values(0, 0, null, 1, 'Root', 1)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children, external_uuid) values(1, 1, 0, 1, '" + (name == "a" ? "BookmarksMenu" : "BookmarksBar") + "', 1, 'f" + name + "')",
                        "insert into bookmarks(id, special_id, parent, type, title, url, external_uuid) values(2, 0, 1, 0, 'site " + name + "', 'http://" + name + ".example/', 'u" + name + "')");
                }

                Assert.True(Merge(f, BackupDataBaseEnum.Bookmarks));

                Assert.Equal("BookmarksMenu", F.Scalar(Path.Combine(f.B, F.Bookmarks), "select f.title from bookmarks s join bookmarks f on f.id=s.parent where s.title='site a'"));
            }
        }

        [Fact]
        public void BookmarkFolderWithoutAUuidKeepsItsChildren()
        {
            using (F f = new F())
            {
                foreach (string backup in new[] { f.A, f.B })
                {
                    string name = backup == f.A ? "a" : "b";
                    f.Create(backup, F.Bookmarks, "insert into generations values(1, 1)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children) values(0, 0, null, 1, 'Root', 1)",
                        "insert into bookmarks(id, special_id, parent, type, title, num_children, external_uuid) values(1, 1, 0, 1, '" + (name == "a" ? "BookmarksMenu" : "BookmarksBar") + "', 1, " + (name == "a" ? "null" : "'fb'") + ")",
                        "insert into bookmarks(id, special_id, parent, type, title, url, external_uuid) values(2, 0, 1, 0, 'site " + name + "', 'http://" + name + ".example/', 'u" + name + "')");
                }

                Assert.True(Merge(f, BackupDataBaseEnum.Bookmarks));

                Assert.Equal("BookmarksMenu", F.Scalar(Path.Combine(f.B, F.Bookmarks), "select f.title from bookmarks s join bookmarks f on f.id=s.parent where s.title='site a'"));
            }
        }

        [Fact]
        public void MissingSourceDatabaseFailsOnlyItsOwnKind()
        {
            using (F f = new F())
            {
                f.Create(f.A, F.Voicemail, "insert into voicemail(remote_uid, date, sender) values(1, 100, '+100')");
                f.Create(f.B, F.Voicemail);
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.Notes, "insert into Z_PRIMARYKEY values(7, 'Note', 0, 1), (8, 'NoteBody', 0, 1)",
                        "insert into ZNOTE(Z_PK, Z_ENT, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZTITLE) values(1, 7, 5.0, 6.0, 'g', 'note')");
                }
                List<string> results = new List<string>();
                List<BackupDataBaseEnum> started = new List<BackupDataBaseEnum>();
                DBMergeTool tool = new DBMergeTool();
                tool.MergeDataResultEvent += (kind, isSuccess) => results.Add(kind + ":" + isSuccess);
                tool.MessageNotificationEvent += kind => started.Add(kind);

                tool.CopyDBWhileMergeData(new CloneBaseModel
                {
                    SourceBackupPath = f.A, TargetBackupPath = f.B, SourceIOSVersion = "9.0", TargetIOSVersion = "9.0",
                    SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.VoiceMail, BackupDataBaseEnum.Contact, BackupDataBaseEnum.Note }
                });

                Assert.Equal(new[] { "VoiceMail:True", "Contact:False", "Note:True" }, results);
                Assert.Equal(3, started.Count);
                Assert.Equal("+100", F.Column(Path.Combine(f.B, F.Voicemail), "voicemail", "sender"));
                // Each kind merges its own keys: the voicemail's rowid must not bring a second copy of the note.
                Assert.Equal(2L, F.Scalar(Path.Combine(f.B, F.Notes), "select count(*) from ZNOTE"));
            }
        }
    }
}
