using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BackupLibrary;

namespace Tests.BackupLibrary
{
    /// <summary>
    /// Two device backups A and B in a temp folder, with helpers that lay out the databases the
    /// merge and clone read (only the columns their SQL names) and a Manifest.mbdb indexing them.
    /// </summary>
    internal sealed class BackupFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "backuplib_" + Guid.NewGuid().ToString("N"));
        public string A { get { return Path.Combine(Root, "A"); } }
        public string B { get { return Path.Combine(Root, "B"); } }

        public BackupFixture()
        {
            Directory.CreateDirectory(A);
            Directory.CreateDirectory(B);
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        public static string Key(string domain, string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + path))).Replace("-", "").ToLowerInvariant();
            }
        }

        private static readonly Dictionary<string, string[]> KnownFiles = new Dictionary<string, string[]>();
        private static string Known(string domain, string path)
        {
            KnownFiles[Key(domain, path)] = new[] { domain, path };
            return Key(domain, path);
        }

        public static readonly string Sms = Known("HomeDomain", "Library/SMS/sms.db");
        public static readonly string AddressBook = Known("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb");
        public static readonly string AddressBookImages = Known("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb");
        public static readonly string Notes = Known("HomeDomain", "Library/Notes/notes.sqlite");
        public static readonly string OldCalls = Known("WirelessDomain", "Library/CallHistory/call_history.db");
        public static readonly string NewCalls = Known("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata");
        public static readonly string Calendar = Known("HomeDomain", "Library/Calendar/Calendar.sqlitedb");
        public static readonly string Voicemail = Known("HomeDomain", "Library/Voicemail/voicemail.db");
        public static readonly string Bookmarks = Known("HomeDomain", "Library/Safari/Bookmarks.db");

        /// <summary>Tables as "name: columns"; each gets ROWID as its integer key unless it names its own or starts with "-".</summary>
        public static readonly Dictionary<string, string[]> Schemas = new Dictionary<string, string[]>
        {
            { Sms, new[] {
                "chat: guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name, group_id",
                "handle: id, country, service, uncanonicalized_id",
                "-chat_handle_join: chat_id REFERENCES chat ON DELETE CASCADE, handle_id REFERENCES handle ON DELETE CASCADE",
                "-chat_message_join: chat_id REFERENCES chat ON DELETE CASCADE, message_id REFERENCES message ON DELETE CASCADE",
                "-message_attachment_join: message_id REFERENCES message ON DELETE CASCADE, attachment_id REFERENCES attachment ON DELETE CASCADE",
                "message: guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated, is_audio_message, is_played, date_played, item_type, other_handle, group_title, group_action_type, share_status, share_direction, is_expirable, expire_state, message_action_type, message_source",
                "attachment: guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes" } },
            { AddressBook, new[] {
                "ABPerson: First, Last, Middle, Organization, Note", "ABMultiValue: UID INTEGER PRIMARY KEY, record_id, property, identifier, label, value",
                "ABMultiValueEntry: parent_id, key, value", "ABMultiValueEntryKey: value", "ABMultiValueLabel: value", "ABPhoneLastFour: multivalue_id, value",
                "ABPersonFullTextSearch_docsize: docid INTEGER PRIMARY KEY, size",
                "ABPersonFullTextSearch_content: docid INTEGER PRIMARY KEY, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date" } },
            { AddressBookImages, new[] { "ABThumbnailImage: record_id, format, derived_from_format, data", "ABFullSizeImage: record_id, crop_x, crop_y, crop_width, data" } },
            { Notes, new[] {
                "Z_PRIMARYKEY: Z_ENT INTEGER PRIMARY KEY, Z_NAME, Z_SUPER, Z_MAX", "ZSTORE: Z_PK INTEGER PRIMARY KEY, ZNAME", "ZNEXTID: Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZCOUNTER",
                "ZNOTE: Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE TIMESTAMP, ZMODIFICATIONDATE TIMESTAMP, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE",
                "ZNOTEBODY: Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION",
                "ZNOTECHANGE: Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZCHANGETYPE, ZSTORE, ZNOTEINTEGERIDS, ZNOTESERVERIDS, ZNOTESERVERINTIDS" } },
            { OldCalls, new[] { "call: address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress, answered" } },
            { NewCalls, new[] {
                "Z_PRIMARYKEY: Z_ENT INTEGER PRIMARY KEY, Z_NAME, Z_SUPER, Z_MAX",
                "ZCALLRECORD: Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID" } },
            { Calendar, new[] {
                "Identity: display_name, address, first_name, last_name",
                "Store: name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag, preferred_event_private_value, strictest_event_private_value",
                "Calendar: store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key, digest",
                "Category: name, entity_type, hidden", "CategoryLink: owner_id, category_id", "ExceptionDate: owner_id, date, sync_order",
                "CalendarItem: summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id",
                "ScheduledTaskCache: day, date_for_sorting, completed, task_id, count",
                "OccurrenceCache: day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date",
                "Recurrence: frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID",
                "Location: title, address, latitude, longitude, address_book_id, radius, routing, item_owner_id, alarm_owner_id",
                "Alarm: trigger_date, trigger_interval, type, calendar_owner_id, calendaritem_owner_id, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id" } },
            { Voicemail, new[] { "voicemail: remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags" } },
            { Bookmarks, new[] {
                "bookmarks: id INTEGER PRIMARY KEY AUTOINCREMENT, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status",
                "bookmark_title_words: bookmark_id, word, word_index", "folder_ancestors: folder_id, ancestor_id", "generations: generation" } },
        };

        /// <summary>Creates the database of that key in backup, runs the inserts, and indexes it in the backup's Manifest.mbdb.</summary>
        public void Create(string backup, string dbKey, params string[] inserts)
        {
            string path = Path.Combine(backup, dbKey);
            string[] tables = Schemas[dbKey].Select(t =>
            {
                string[] parts = t.TrimStart('-').Split(new[] { ':' }, 2);
                string columns = t.StartsWith("-") || parts[1].Contains("PRIMARY KEY") ? parts[1] : "ROWID INTEGER PRIMARY KEY AUTOINCREMENT," + parts[1];
                return "create table " + parts[0] + "(" + columns + ")";
            }).ToArray();
            Exec(path, tables.Concat(inserts).ToArray());
            AddToManifest(backup, dbKey);
        }

        public void AddToManifest(string backup, string key, string domain = null, string relativePath = null)
        {
            List<MBFileRecord> records = mbdb.ReadMBDB(backup);
            records.Add(new MBFileRecord { Domain = domain ?? KnownFiles[key][0], Path = relativePath ?? KnownFiles[key][1], Mode = 0x81A4, key = key, aTime = DateTime.UtcNow, bTime = DateTime.UtcNow, cTime = DateTime.UtcNow });
            string manifest = Path.Combine(backup, "Manifest.mbdb");
            mbdb.WriteMBDB(records, manifest, manifest);
        }

        public static void Exec(string db, params string[] sqls)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    foreach (string sql in sqls)
                    {
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public static object Scalar(string db, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>The rows of one column, in rowid order, joined with commas.</summary>
        public static string Column(string db, string table, string column)
        {
            return Convert.ToString(Scalar(db, "select group_concat(" + column + ") from (select " + column + " from " + table + " order by rowid)"));
        }
    }
}
