/*
 * Copies calendar stores, calendars and notes from a source SQLite backup database into a target
 * one, picking column lists by an OS version string from "5" to "9". Stores are merged first and
 * give a map from source store rowids to target rowids; the calendar merge needs that map to set
 * each new calendar's store_id, and it returns its own source-to-target calendar map. Notes are
 * copied one key at a time inside one target transaction: the note row first, then its body, whose
 * new key is written back into the note. Every method reuses the commands it is given, replaces
 * CommandText before each statement, and reads new keys back with a follow-up select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data.Common;
using System.Data.OleDb;
using System.Data;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// Returns a map from source Calendar rowid to target Calendar rowid. A source calendar
        /// either reuses a target calendar with the same title and flags, or is inserted and then
        /// looked up again. The store map must already cover every store_id that a source calendar
        /// uses, so InsertStoreTable has to run first.
        /// </summary>
        private static Dictionary<int, int> InsertCalendarTable(SQLiteCommand sourceCmd,
            SQLiteCommand targetCmd, Dictionary<int, int> sourceTagetStoreIDs, string minIOSVersion)
        {
            // Key is the source ROWID and value is the target ROWID. Each source row is added at
            // most once, and source rowids are unique, so Add never meets a duplicate key from
            // this loop.
            Dictionary<int, int> calendarForeignKeyStore = new Dictionary<int, int>();
            // The three selects differ only in columns. iOS 6 adds sharing_invitation_response
            // through owner_identity_email to the iOS 5 set, and iOS 7 to 9 also add
            // symbolic_color_name and notes through digest. Each insert below matches its select
            // column for column.
            string sqlForIos78 = "SELECT ROWID, store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key, digest FROM Calendar;";
            string sqlForIos6 = "SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email FROM Calendar;";
            string sqlForIos5 = "SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status FROM Calendar;";
            // The inserts leave out ROWID, so the target assigns a fresh key and a source key
            // never clashes with an existing target row.
            string sqlInsertForIos78 = @"insert into Calendar ( store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key, digest)
                                        values( @store_id, @title, @flags, @color, @symbolic_color_name, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email, @notes, @bulk_requests, @subcal_account_id, @push_key, @digest)";
            string sqlInserForIos6 = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email)";
            string sqlInsertForIos5 = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status)";
            // Exact string comparison: only "5" through "9" select a query, and a value such as
            // "7.1" matches none of these branches.
            if(minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
            {
                sourceCmd.CommandText = sqlForIos78;
            }
            if(minIOSVersion == "6")
            {
                sourceCmd.CommandText = sqlForIos6;
            }
            if(minIOSVersion == "5")
            {
                sourceCmd.CommandText = sqlForIos5;
            }
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    // An existing target calendar is reused when both title and flags match. For
                    // example, a source calendar at rowid 3 titled "Home" with flags 0 maps to
                    // target rowid 7 if target row 7 has that title and those flags, and nothing
                    // is inserted.
                    targetCmd.CommandText = "select rowid from calendar where title=@title and flags=@flags ";
                    targetCmd.Parameters.AddWithValue("@title", sourceReader["title"]);
                    targetCmd.Parameters.AddWithValue("@flags", sourceReader["flags"]);
                    // ExecuteScalar gives the first column of the first row, or null when no row
                    // matches, so null means the calendar must be inserted.
                    object targetRowID = targetCmd.ExecuteScalar();
                    if (targetRowID != null)
                    {
                        // Two source calendars with the same title and flags both map to the same
                        // target row, so duplicates in the source collapse into one target
                        // calendar.
                        calendarForeignKeyStore.Add(Convert.ToInt32(sourceReader["rowid"]), Convert.ToInt32(targetRowID));
                    }
                    else
                    {
                        // The insert statement follows the same version rule as the select, so
                        // every column read above has a place to go.
                        if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.CommandText = sqlInsertForIos78;
                        }
                        if (minIOSVersion == "6")
                        {
                            targetCmd.CommandText = sqlInserForIos6;
                        }
                        if (minIOSVersion == "5")
                        {
                            targetCmd.CommandText = sqlInsertForIos5;
                        }
                        // The source store_id is translated through the store map. A store_id
                        // missing from that map makes the Dictionary indexer throw
                        // KeyNotFoundException, which ends the whole calendar loop.
                        int sourceStoreRowID = Convert.ToInt32(sourceReader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@store_id", sourceTagetStoreIDs[sourceStoreRowID]);
                        targetCmd.Parameters.AddWithValue("@title", sourceReader["title"]);
                        targetCmd.Parameters.AddWithValue("@flags", sourceReader["flags"]);
                        targetCmd.Parameters.AddWithValue("@color", sourceReader["color"]);
                        // symbolic_color_name exists only in the iOS 7 to 9 select, so reading it
                        // for 5 or 6 would fail on the reader.
                        if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.Parameters.AddWithValue("@symbolic_color_name", sourceReader["symbolic_color_name"]);
                        }
                        targetCmd.Parameters.AddWithValue("@color_is_display", sourceReader["color_is_display"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceReader["type"]);
                        targetCmd.Parameters.AddWithValue("@supported_entity_types", sourceReader["supported_entity_types"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", sourceReader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", sourceReader["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", sourceReader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@display_order", sourceReader["display_order"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@shared_owner_name", sourceReader["shared_owner_name"]);
                        targetCmd.Parameters.AddWithValue("@shared_owner_email", sourceReader["shared_owner_email"]);
                        targetCmd.Parameters.AddWithValue("@sharing_status", sourceReader["sharing_status"]);
                        // These nine columns are in the iOS 6 and iOS 7 to 9 selects but not in
                        // the iOS 5 one.
                        if(!(minIOSVersion == "5"))
                        {
                            targetCmd.Parameters.AddWithValue("@sharing_invitation_response", sourceReader["sharing_invitation_response"]);
                            targetCmd.Parameters.AddWithValue("@published_URL", sourceReader["published_URL"]);
                            targetCmd.Parameters.AddWithValue("@is_published", sourceReader["is_published"]);
                            targetCmd.Parameters.AddWithValue("@invitation_status", sourceReader["invitation_status"]);
                            targetCmd.Parameters.AddWithValue("@sync_token", sourceReader["sync_token"]);
                            targetCmd.Parameters.AddWithValue("@self_identity_id", sourceReader["self_identity_id"]);
                            targetCmd.Parameters.AddWithValue("@self_identity_email", sourceReader["self_identity_email"]);
                            targetCmd.Parameters.AddWithValue("@owner_identity_id", sourceReader["owner_identity_id"]);
                            targetCmd.Parameters.AddWithValue("@owner_identity_email", sourceReader["owner_identity_email"]);
                        }
                        // notes, bulk_requests, subcal_account_id, push_key and digest are read
                        // only by the iOS 7 to 9 select.
                        if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.Parameters.AddWithValue("@notes", sourceReader["notes"]);
                            targetCmd.Parameters.AddWithValue("@bulk_requests", sourceReader["bulk_requests"]);
                            targetCmd.Parameters.AddWithValue("@subcal_account_id", sourceReader["subcal_account_id"]);
                            targetCmd.Parameters.AddWithValue("@push_key", sourceReader["push_key"]);
                            targetCmd.Parameters.AddWithValue("@digest", sourceReader["digest"]);
                        }
                        targetCmd.ExecuteNonQuery();

                        // The new rowid is read back as the last rowid inserted on this
                        // connection.
                        targetCmd.CommandText = "select last_insert_rowid()";
                        targetCmd.Parameters.AddWithValue("@title", sourceReader["title"]);
                        targetCmd.Parameters.AddWithValue("@supported_entity_types",sourceReader["supported_entity_types"]);
                        object newRowID = targetCmd.ExecuteScalar();
                        // When the lookup finds nothing, no entry is added, and that source
                        // calendar is absent from the returned map.
                        if (newRowID != null)
                        {
                            calendarForeignKeyStore.Add(Convert.ToInt32(sourceReader["rowid"]), Convert.ToInt32(newRowID));
                        }
                    }
                }
            }
            return calendarForeignKeyStore;
        }

        /// <summary>
        /// Returns a map from source Store rowid to target Store rowid, matching stores by name
        /// alone. A store with an unknown name is inserted with the column set for the version and
        /// then found again by name. The calendar merge uses the result to translate store_id
        /// values.
        /// </summary>
        private static Dictionary<int, int> InsertStoreTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            // Column sets grow by version. iOS 7 adds creator_bundle_id,
            // creator_code_signing_identity, only_creator_can_modify and external_mod_tag to the
            // iOS 5/6 set, and iOS 8/9 further add preferred_event_private_value and
            // strictest_event_private_value.
            string sqlIos89 = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value FROM Store;";
            //iOS 7
            string sqlIos7 = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag FROM Store;";
            //iOS 5,6
            string sqlIos56 = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags FROM Store;";

            string insertStatementforIOS89 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag ,@preferred_event_private_value,@strictest_event_private_value)";
            string insertStatementforIOS7 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag )";
            string insertStatementforIOS56 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags)";

            Dictionary<int, int> dictstore = new Dictionary<int, int>();
            // The version split is not the calendar one: "7" has its own store columns, while "8"
            // and "9" share one set.
            if (minIosVersion == "8" || minIosVersion == "9")
            {
                sourceCmd.CommandText = sqlIos89;
            }
            if (minIosVersion == "7")
            {
                sourceCmd.CommandText = sqlIos7;
            }
            if (minIosVersion == "5" || minIosVersion == "6")
            {
                sourceCmd.CommandText = sqlIos56;
            }
            using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Only the name decides a match. Type, flags and other columns are not
                    // compared, so a target store with the same name absorbs the source store.
                    targetCmd.CommandText = "select rowid from store where name=@name";
                    targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                    object targetRowID = targetCmd.ExecuteScalar();
                    if (targetRowID != null)
                    {
                        // For example, source store rowid 2 named "Default" maps to target rowid 1
                        // if the target already has a store with that name.
                        dictstore.Add(Convert.ToInt32(reader["rowid"]), Convert.ToInt32(targetRowID));
                    }
                    else
                    {
                        if (minIosVersion == "8" || minIosVersion == "9")
                        {
                            targetCmd.CommandText = insertStatementforIOS89;
                        }
                        if (minIosVersion == "7")
                        {
                            targetCmd.CommandText = insertStatementforIOS7;
                        }
                        if (minIosVersion == "5" || minIosVersion == "6")
                        {
                            targetCmd.CommandText = insertStatementforIOS56;
                        }
                        // These eight columns are read by every version's select.
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        targetCmd.Parameters.AddWithValue("@default_alarm_offset", reader["default_alarm_offset"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@constraint_path", reader["constraint_path"]);
                        targetCmd.Parameters.AddWithValue("@disabled", reader["disabled"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@persistent_id", reader["persistent_id"]);
                        targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);

                        // The nested check gives three tiers: 5/6 adds nothing here, 7 adds four
                        // columns, and 8/9 adds those four plus two more.
                        if (minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9")
                        {
                            targetCmd.Parameters.AddWithValue("@creator_bundle_id", reader["creator_bundle_id"]);
                            targetCmd.Parameters.AddWithValue("@creator_code_signing_identity", reader["creator_code_signing_identity"]);
                            targetCmd.Parameters.AddWithValue("@only_creator_can_modify", reader["only_creator_can_modify"]);
                            targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                            if (minIosVersion == "8" || minIosVersion == "9")
                            {
                                targetCmd.Parameters.AddWithValue("@preferred_event_private_value", reader["preferred_event_private_value"]);
                                targetCmd.Parameters.AddWithValue("@strictest_event_private_value", reader["strictest_event_private_value"]);
                            } 
                        }

                        targetCmd.ExecuteNonQuery();

                        // The inserted row is found again by name. A later source store with the
                        // same name then finds this row on its own first lookup and maps to it
                        // rather than being inserted again.
                        targetCmd.CommandText = "select rowid from store where name=@name";
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        object newRowID = targetCmd.ExecuteScalar();
                        // A null result leaves the source store out of the map, and
                        // InsertCalendarTable would then fail on any calendar that refers to it.
                        if (newRowID != null)
                        {
                            dictstore.Add(Convert.ToInt32(reader["rowid"]), Convert.ToInt32(newRowID));
                        }
                    }
                }
            }
            return dictstore;
        }

        /// <summary>
        /// Collects every ZNOTE key from the source, then copies each note and its body into the
        /// target within one transaction on the target connection. The keys are appended to the
        /// caller's list, so the caller can see which source notes were processed.
        /// </summary>
        private static void MergeNoteRecords(List<int> sourceTableKeyList, SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion)
        {
            using (SQLiteCommand cmdSelectTable = new SQLiteCommand(sourceConn))
            {
                // All source notes are taken, with no filter on ZDELETEDFLAG or store.
                cmdSelectTable.CommandText = "select z_pk from znote";
                // This reader is closed before the per-note selects run on the same source
                // connection.
                using (SQLiteDataReader sqlDataReader = cmdSelectTable.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        // Keys are appended, so keys already in the list are processed as well,
                        // and any key already present is processed twice.
                        sourceTableKeyList.Add(sqlDataReader.GetInt32(0));
                    }
                }
            }
            if (sourceTableKeyList != null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge Note start");
                using (SQLiteCommand cmdSelect = new SQLiteCommand(sourceConn))
                {
                    using (SQLiteCommand cmdInsert = new SQLiteCommand(targetConn))
                    {
                        // The transaction is opened on the target connection, which cmdInsert
                        // uses, so every note and body insert is committed together at the end.
                        using (SQLiteTransaction trans = cmdInsert.Connection.BeginTransaction())
                        {
                            foreach (int item in sourceTableKeyList)
                            {
                                try
                                {
                                    // The note is inserted before its body because the body needs
                                    // the new note key as ZOWNER, and the note's ZBODY is updated
                                    // only once the body exists.
                                    int id = InsertZNOTERecords(item, cmdSelect, cmdInsert, minIosVersion);
                                    InsertZNOTEBODYRecords(item, id, cmdSelect, cmdInsert,minIosVersion);
                                }
                                catch (Exception ex)
                                {
                                    // The failure is logged with its stack trace and message, and
                                    // the transaction is rolled back.
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:Merge insert note error:" + ex.StackTrace.ToString() + ex.Message);
                                    trans.Rollback();
                                    return;
                                }
                            }
                            trans.Commit();
                        }

                    }

                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge Note finished");
            }
        }

        /// <summary>
        /// Copies the body of source note item into the target, owned by newNoteID, then sets that
        /// note's ZBODY to the new body key. When the source note has no body, nothing is written
        /// and the note keeps the ZBODY value copied from the source.
        /// </summary>
        private static void InsertZNOTEBODYRecords(int item, int newNoteID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            // Z_ENT is the entity number the target's own Z_PRIMARYKEY table gives NoteBody, so
            // the copied row follows the target's numbering rather than the source's.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='NoteBody'";
            object entValue = targetCmd.ExecuteScalar();
            // The body is found through the source note's zbody column. A subquery that returns
            // nothing gives no row, and the if below then skips the copy.
            sourceCmd.CommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION FROM ZNOTEBODY where z_pk in(select zbody from znote where z_pk=@z_pk);";
            sourceCmd.Parameters.AddWithValue("@z_pk", item);

            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                // Only the first row is read, so at most one body is copied per note.
                if (sourceReader.Read())
                {
                    // Z_PK is not in the column list, so the target assigns the body its own key.
                    targetCmd.CommandText = @"insert into ZNOTEBODY( Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION)
                values( @Z_ENT, @Z_OPT, @ZOWNER, @ZCONTENT, @ZEXTERNALCONTENTREF, @ZEXTERNALREPRESENTATION )";
                    targetCmd.Parameters.AddWithValue("@Z_PK", sourceReader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", entValue);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                    // ZOWNER is the new target note key, not the source key, which ties the body
                    // to the copied note.
                    targetCmd.Parameters.AddWithValue("@ZOWNER", newNoteID);
                    targetCmd.Parameters.AddWithValue("@ZCONTENT", sourceReader["ZCONTENT"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALCONTENTREF", sourceReader["ZEXTERNALCONTENTREF"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALREPRESENTATION", sourceReader["ZEXTERNALREPRESENTATION"]);
                    targetCmd.ExecuteNonQuery();
                    // The new body key is found by owner, and ExecuteScalar returns the first body
                    // whose ZOWNER equals newNoteID.
                    targetCmd.CommandText = "select z_pk from znotebody where ZOWNER=@zowner";
                    targetCmd.Parameters.AddWithValue("@zowner", newNoteID);
                    object insertedpk = targetCmd.ExecuteScalar();
                    // Convert.ToInt32 turns a null result into 0, so a failed lookup writes 0 into
                    // ZBODY.
                    int newpk = Convert.ToInt32(insertedpk);
                    // This replaces the source body key that InsertZNOTERecords copied into ZBODY
                    // with the target's body key.
                    targetCmd.CommandText = "update znote set zbody=@zbody where z_pk=@z_pk";
                    targetCmd.Parameters.AddWithValue("@zbody", newpk);
                    targetCmd.Parameters.AddWithValue("@z_pk", newNoteID);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies source note item into the target and returns its new target key, or -1 when the
        /// source has no such note or the new key cannot be read back. The note always goes
        /// into the target's local notes store and takes the target's Note entity number.
        /// </summary>
        private static int InsertZNOTERecords(int item, SQLiteCommand sourceCmd,SQLiteCommand targetCmd, string minIOSVersion)
        {
            // -1 stays when no source row is read or when the key lookup returns null.
            int targetNoteId = -1;
            //iOS 7,8,9
            string sqlIos7 = @"SELECT  Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE where Z_PK=@Z_PK;";
            // The iOS 5/6 select lacks ZEXTERNALSEQUENCENUMBER, so every later column sits one
            // index lower than in the iOS 7 to 9 select. The date reads below rely on that shift.
            string sqlIos56 = @"SELECT  Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS,ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE where Z_PK=@Z_PK;";

            // Neither insert names Z_PK or ZAUTHOR. The target assigns the key, and the author
            // that the selects read is not copied.
            string insertstatment = @"insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE,ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values( @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSEQUENCENUMBER, @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";
            string insertstatmentForIos5 = @"insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE,ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values( @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE,@ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";
            // The entity number comes from the target's Z_PRIMARYKEY, as in the body copy.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='Note'";
            object entValue = targetCmd.ExecuteScalar();

            // Every copied note gets the target store named LOCAL_NOTES_STORE, whatever ZSTORE the
            // source note had.
            targetCmd.CommandText = "select Z_PK from ZSTORE where ZNAME='LOCAL_NOTES_STORE'";
            object zstore = targetCmd.ExecuteScalar();

            if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
            {
                sourceCmd.CommandText = sqlIos7;
            }
            if (minIOSVersion == "5" || minIOSVersion == "6")
            {
                sourceCmd.CommandText = sqlIos56;
            }
            // The key parameter is bound after CommandText is chosen. Either select names @Z_PK.
            sourceCmd.Parameters.AddWithValue("@Z_PK", item);

            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {

                // A key with no matching source row inserts nothing and leaves the result at -1.
                if (sourceReader.Read())
                {
                    if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        targetCmd.CommandText = insertstatment;
                    }
                    if (minIOSVersion == "5" || minIOSVersion == "6")
                    {
                        targetCmd.CommandText = insertstatmentForIos5;
                    }

                    targetCmd.Parameters.AddWithValue("@Z_ENT", entValue);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZCONTAINSCJK", sourceReader["ZCONTAINSCJK"]);
                    targetCmd.Parameters.AddWithValue("@ZCONTENTTYPE", sourceReader["ZCONTENTTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", sourceReader["ZDELETEDFLAG"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALFLAGS", sourceReader["ZEXTERNALFLAGS"]);


                    if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALSEQUENCENUMBER", sourceReader["ZEXTERNALSEQUENCENUMBER"]);
                    }
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALSERVERINTID", sourceReader["ZEXTERNALSERVERINTID"]);
                    targetCmd.Parameters.AddWithValue("@ZINTEGERID", sourceReader["ZINTEGERID"]);
                    targetCmd.Parameters.AddWithValue("@ZISBOOKKEEPINGENTRY", sourceReader["ZISBOOKKEEPINGENTRY"]);
                    // ZBODY still holds the source body key at this point, and
                    // InsertZNOTEBODYRecords overwrites it with the target key afterward.
                    targetCmd.Parameters.AddWithValue("@ZBODY", sourceReader["ZBODY"]);
                    targetCmd.Parameters.AddWithValue("@ZSTORE", zstore);

                    // Dates are read by ordinal. In the iOS 7 to 9 select, Z_ENT is 0 and
                    // ZEXTERNALSEQUENCENUMBER is 6, so ZCREATIONDATE falls at 12 and
                    // ZMODIFICATIONDATE at 13.
                    if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        double zcreateDate = sourceReader.IsDBNull(12) ? 0 : sourceReader.GetDouble(12);
                        // A date of zero or below is stored as NULL. For example, 4.5E8 is copied
                        // as it is, while 0 becomes DBNull.
                        if (zcreateDate > 0)
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", zcreateDate);
                        }
                        else
                        {

                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", DBNull.Value);
                        }
                        double zmodifyDate = sourceReader.IsDBNull(13) ? 0 : sourceReader.GetDouble(13);
                        if (zmodifyDate > 0)
                        {
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", zmodifyDate);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", DBNull.Value);
                        }
                    }
                    if (minIOSVersion == "6" || minIOSVersion == "5")
                    {
                        // Without ZEXTERNALSEQUENCENUMBER the dates move down one place, to 11 and
                        // 12.
                        double zcreateDate = sourceReader.IsDBNull(11) ? 0 : sourceReader.GetDouble(11);
                        if (zcreateDate > 0)
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", zcreateDate);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", DBNull.Value);
                        }
                        // The same rule applies here: a modification date greater than 0 is kept,
                        // and 0 or below becomes NULL.
                        double zmodifyDate = sourceReader.IsDBNull(12) ? 0 : sourceReader.GetDouble(12);
                        if (zmodifyDate > 0)
                        {
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", zmodifyDate);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", DBNull.Value);
                        }
                    }
                    
                    targetCmd.Parameters.AddWithValue("@ZGUID", sourceReader["ZGUID"]);
                    targetCmd.Parameters.AddWithValue("@ZSERVERID", sourceReader["ZSERVERID"]);
                    targetCmd.Parameters.AddWithValue("@ZSUMMARY", sourceReader["ZSUMMARY"]);
                    targetCmd.Parameters.AddWithValue("@ZTITLE", sourceReader["ZTITLE"]);
                    targetCmd.ExecuteNonQuery();
                    // The new note key is read back as the last rowid inserted on this
                    // connection.
                    targetCmd.CommandText = "select last_insert_rowid()";
                    targetCmd.Parameters.AddWithValue("@zguid", sourceReader["zguid"]);
                    object newrowid = targetCmd.ExecuteScalar();
                    if (newrowid != null)
                    {
                        targetNoteId = Convert.ToInt32(newrowid);
                    }
                }
            }
            return targetNoteId;
        }


    }

}
