/*
 * Copies the voicemail and message database files from a source backup folder into fixed
 * subfolders under the application data path. It also merges voicemail rows and calendar rows from
 * a source SQLite connection into a target connection. The calendar merge runs in a set order.
 * Identity rows go first (skipped for version "5"), then stores, calendars and categories, each of
 * which returns a map from source rowid to target rowid. Then each calendar item is inserted, and
 * its new rowid becomes the owner, event or task id of its dependent rows. All helpers reuse the
 * same two command objects and replace CommandText and parameters for each query, while version
 * strings such as "5" to "9" choose the column lists.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ToolsHelper.SysLog;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// 合并语音信箱
        /// </summary>
        /// <param name="minIosVersion"></param>
        /// <param name="sourceBackupPath"></param>
        private static void MergeVoiceMailRecords(string minIosVersion, string sourceBackupPath)
        {
            // Only the exact strings "8" or "9" take this path; any other value, including null,
            // leaves the application data folder untouched.
            if (minIosVersion == "8" || minIosVersion == "9")
            {
                // VOICE_DB_NAME is joined to the source backup folder, so it is read as a path
                // relative to that folder.
                string sourcePath = Path.Combine(sourceBackupPath, VOICE_DB_NAME);
                // A missing source database is not treated as an error; the method just returns
                // without creating any folder.
                if (File.Exists(sourcePath))
                {
                    var appDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                    string dbpath = "";
                    // Each folder level is checked and created on its own, so the copy target
                    // exists on a first run and CreateDirectory runs only when the folder is
                    // absent.
                    dbpath = Path.Combine(appDataPath, "Backup");
                    if (!Directory.Exists(dbpath))
                    {
                        Directory.CreateDirectory(dbpath);
                    }
                    dbpath = Path.Combine(dbpath, "VoiceMail");
                    if (!Directory.Exists(dbpath))
                    {
                        Directory.CreateDirectory(dbpath);
                    }
                    string targetPath = Path.Combine(dbpath, "voicemail.db");
                    // Overwrite is true, so a voicemail.db already in the VoiceMail folder is
                    // replaced instead of making File.Copy throw.
                    File.Copy(sourcePath, targetPath, true);
                }
            }
        }

        /// <summary>
        /// 拷贝信息
        /// </summary>
        /// <param name="minIosVersion"></param>
        /// <param name="sourceBackupPath"></param>
        private static void CopyMessageRecords(string minIosVersion, string sourceBackupPath)
        {
            // Unlike the voicemail copy, this runs for every version string; minIosVersion is
            // never read in this method.
            string sourcePath = Path.Combine(sourceBackupPath, MESSAGE_DB_NAME);
            if (File.Exists(sourcePath))
            {
                var appDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                string dbpath = "";
                dbpath = Path.Combine(appDataPath, "Backup");
                if (!Directory.Exists(dbpath))
                {
                    Directory.CreateDirectory(dbpath);
                }
                dbpath = Path.Combine(dbpath, "Message");
                if (!Directory.Exists(dbpath))
                {
                    Directory.CreateDirectory(dbpath);
                }
                string targetPath = Path.Combine(dbpath, "sms.db");
                // Any sms.db already in the Message folder is overwritten by the copy.
                File.Copy(sourcePath, targetPath, true);
            }
        }

        /// <summary>
        /// 合并语音信箱
        /// </summary>
        /// <param name="sourceTableKeyList"></param>
        /// <param name="sourceConn"></param>
        /// <param name="targetConn"></param>
        /// <param name="minIosVersion"></param>
        private static void MergeVoiceMailRecords(List<int> sourceTableKeyList, SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion)
        {
            // When a list is given, it is filled with every rowid of the source voicemail table,
            // appended after whatever the caller already put in it. Each entry then drives one
            // lookup and one insert below.
            if (sourceTableKeyList != null)
            {
                using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                {
                    sourceCmd.CommandText = @"select rowid from voicemail";
                    using (var reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            sourceTableKeyList.Add(reader.GetInt32(0));
                        }
                    }
                }
                // The rowid scan above has finished and its reader is disposed before the per-row
                // reads start on the same source connection.
                LogMessager.WriteInfo("----Step----:Merge voice mail start");
                using (var sourceCmd = new SQLiteCommand(sourceConn))
                {
                    using (var targetCmd = new SQLiteCommand(targetConn))
                    {
                        // All voicemail inserts share one transaction on the target connection and
                        // become durable only at the commit after the loop.
                        using (var transaction = targetCmd.Connection.BeginTransaction())
                        {
                            foreach (var item in sourceTableKeyList)
                            {
                                try
                                {
                                    // Each row is read by its own rowid. ROWID is selected but
                                    // never written, so the target assigns fresh rowids to the
                                    // copied rows.
                                    sourceCmd.CommandText = @"SELECT ROWID, remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags FROM voicemail where rowid=@rowid;";
                                    // The @rowid parameter is added again on each pass through the
                                    // loop on the same reused command object.
                                    sourceCmd.Parameters.AddWithValue("@rowid", item);
                                    using (var reader = sourceCmd.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            // Values go through exactly as the reader returns
                                            // them, so SQL nulls arrive as DBNull and are written
                                            // as nulls.
                                            targetCmd.CommandText = @"insert into voicemail( remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags )
                                        values( @remote_uid, @date, @token, @sender, @callback_num, @duration, @expiration, @trashed_date, @flags )";
                                            targetCmd.Parameters.AddWithValue("@remote_uid", reader["remote_uid"]);
                                            targetCmd.Parameters.AddWithValue("@date", reader["date"]);
                                            targetCmd.Parameters.AddWithValue("@token", reader["token"]);
                                            targetCmd.Parameters.AddWithValue("@sender", reader["sender"]);
                                            targetCmd.Parameters.AddWithValue("@callback_num", reader["callback_num"]);
                                            targetCmd.Parameters.AddWithValue("@duration", reader["duration"]);
                                            targetCmd.Parameters.AddWithValue("@expiration", reader["expiration"]);
                                            targetCmd.Parameters.AddWithValue("@trashed_date", reader["trashed_date"]);
                                            targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);
                                            // One source row produces exactly one target row; a
                                            // rowid whose read returns nothing inserts nothing.
                                            targetCmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Errors are logged with their stack trace and message, and
                                    // the loop goes on with the next rowid; the rows already
                                    // inserted stay in the transaction.
                                    LogMessager.WriteInfo("----error----:Merge voice mail error:" + ex.StackTrace.ToString() + ex.Message);
                                }
                            }
                            transaction.Commit();
                        }
                    }
                }

                // This point is reached only when a non-null list was passed in.
                LogMessager.WriteInfo("----Step----:Merge VoiceMail finished");
            }
        }

        /// <summary>
        /// 合并日历
        /// </summary>
        /// <param name="sourceTableKeyList"></param>
        /// <param name="sourceConn"></param>
        /// <param name="targetConn"></param>
        /// <param name="minIosVersion"></param>
        private static void MergeCalendarRecords(List<int> sourceTableKeyList, SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion)
        {
            // Every CalendarItem rowid in the source is appended to the caller's list, when one
            // is given, and the per-item loop below walks that whole list.
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                sourceCmd.CommandText = @"select rowid from CalendarItem";
                using (var reader = sourceCmd.ExecuteReader())
                {
                    while (sourceTableKeyList != null && reader.Read())
                    {
                        sourceTableKeyList.Add(reader.GetInt32(0));
                    }
                }
            }
            // The start is logged before the null check, so it is logged even when no item is
            // merged.
            LogMessager.WriteInfo("----Step----:Merge calendar start");
            if (sourceTableKeyList != null)
            {
                using (var sourceCmd = new SQLiteCommand(sourceConn))
                {
                    using (var targetCmd = new SQLiteCommand(targetConn))
                    {
                        //Merge Identity table.
                        if (minIosVersion != "5")
                        {
                            // Identity rows are merged for every version string except "5".
                            InsertIdentityTable(sourceCmd, targetCmd);
                        }
                        //Merge Store table.
                        var sourceTargetStoreIDs = InsertStoreTable(sourceCmd, targetCmd, minIosVersion);
                        //Merge Calendar table.
                        var sourceTargetCalendarIDs = InsertCalendarTable(sourceCmd, targetCmd, sourceTargetStoreIDs, minIosVersion);
                        //Merge Category table.
                        var sourceTargetCategoryIDs = InsertCategoryTable(sourceCmd, targetCmd);
                        // The three maps built above translate source store, calendar and category
                        // rowids into target rowids. They are handed to the per-item helpers so
                        // that copied rows point at target parents rather than source ones.
                        foreach (var item in sourceTableKeyList)
                        {
                            try
                            {
                                // The item is inserted first because every later step uses
                                // newItemId as the owner, event or task id of the rows it copies.
                                // For example, source item 12 stored as target rowid 340 gives its
                                // locations, alarms and exception dates an owner of 340.
                                int newItemId = InsertCalendarItemRecord(item, sourceTargetCalendarIDs, sourceCmd, targetCmd, minIosVersion);
                                // Scheduled task cache rows are copied only for the version
                                // strings "7", "8" and "9".
                                if (minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9")
                                {
                                    // The source item id finds the source rows, while newItemId is
                                    // used both to check the target and to write the copies.
                                    InsertScheduledTaskCacheRecord(item, newItemId, sourceCmd, targetCmd);
                                }
                                // The maps are passed along, but the occurrence rows take their
                                // calendar and store ids from the target item just inserted.
                                InsertOccurrenceCacheRecord(item, newItemId, sourceTargetCalendarIDs, sourceTargetStoreIDs, sourceCmd, targetCmd);
                                InsertRecurrenceRecord(item, newItemId, sourceCmd, targetCmd);
                                InsertLocationRecord(item, newItemId, sourceCmd, targetCmd, minIosVersion);
                                InsertAlarmRecord(item, newItemId, sourceCmd, targetCmd, minIosVersion);
                                InsertCategoryLinkRecord(item, newItemId, sourceCmd, targetCmd, sourceTargetCategoryIDs);
                                InsertExceptionDateRecord(item, newItemId, sourceCmd, targetCmd);
                            }
                            catch (Exception ex)
                            {
                                // A failure in any step for one item is logged, and the loop moves
                                // on to the next item. Rows already written for that item stay,
                                // because no transaction wraps this loop.
                                LogMessager.WriteInfo("----error----:Merge insert calendar error:" + ex.StackTrace.ToString() + ex.Message);
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("----Step----:Merge Calendar finished");
            }
        }

        /// <summary>
        /// 合并日历异常日期
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void InsertExceptionDateRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Source rows are matched by the source item rowid, while the owner_id that gets
            // written is the new target rowid.
            sourceCmd.CommandText = @"SELECT date, sync_order FROM ExceptionDate where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (var reader = sourceCmd.ExecuteReader())
            {
                // Every exception date of the item is copied.
                while (reader.Read())
                {
                    targetCmd.CommandText = @"insert into ExceptionDate (owner_id,date, sync_order)values(@owner_id,@date, @sync_order)";
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    // GetDouble requires a numeric date. A value of 0 or less skips the row with
                    // no insert: a date of 0.0 is skipped, while 450000000.0 is written.
                    var date = reader.GetDouble(0);
                    if (date > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@date", date);
                        targetCmd.Parameters.AddWithValue("@sync_order", reader["sync_order"]);
                    }
                    else continue;

                    // The insert is reached only with a positive date, after both remaining
                    // parameters have been bound.
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 合并身份表
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void InsertIdentityTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            sourceCmd.CommandText = @"SELECT display_name, address, first_name, last_name FROM Identity;";
            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Target identities are matched on address alone. When any target row has the
                    // same address, the source row is skipped and the existing display and name
                    // values are kept.
                    targetCmd.CommandText = @"SELECT count(address) FROM Identity where address=@address;";
                    targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                    var sameRecord = targetCmd.ExecuteScalar();
                    // count() always yields one row, so the insert runs exactly when the count is
                    // 0. For example, two source rows sharing an unseen address give one insert,
                    // then a count of 1 for the second row, because the first insert is already
                    // visible.
                    if (sameRecord != null && Convert.ToInt32(sameRecord) <= 0)
                    {
                        targetCmd.CommandText = @"insert into Identity( display_name, address, first_name, last_name) values(@display_name, @address, @first_name, @last_name)";
                        targetCmd.Parameters.AddWithValue("@display_name", reader["display_name"]);
                        targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                        targetCmd.Parameters.AddWithValue("@first_name", reader["first_name"]);
                        targetCmd.Parameters.AddWithValue("@last_name", reader["last_name"]);
                        // The target command's text is switched back to the count query on the
                        // next source row, so each row gets its own check.
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 合并缓存
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceTargetCalendarIDs"></param>
        /// <param name="sourceTagetStoreIDs"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void InsertOccurrenceCacheRecord(int item, int newItemID, Dictionary<int, int> sourceTargetCalendarIDs, Dictionary<int, int> sourceTagetStoreIDs, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            sourceCmd.CommandText = @"SELECT day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date FROM OccurrenceCache where event_id=@event_id;";
            sourceCmd.Parameters.AddWithValue("@event_id", item);
            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    int storeID = -1;
                    int calendarID = -1;
                    // The calendar and store ids come from the target item just inserted, not from
                    // the source row or the passed maps, so they follow whatever calendar_id that
                    // item was written with.
                    targetCmd.CommandText = "select rowid,store_id from calendar where rowid in (select calendar_id from CalendarItem where rowid=@rowid)";
                    targetCmd.Parameters.AddWithValue("@rowid", newItemID);
                    using (var calendarReader = targetCmd.ExecuteReader())
                    {
                        if (calendarReader.Read())
                        {
                            // If the new item has no matching calendar, both ids stay -1 and are
                            // written as -1.
                            calendarID = calendarReader.GetInt32(0);
                            storeID = calendarReader.GetInt32(1);
                        }
                    }
                    targetCmd.CommandText = @"insert into OccurrenceCache(day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date) values(@day, @event_id, @calendar_id, @store_id, @occurrence_date, @occurrence_start_date, @occurrence_end_date)";
                    // Non-null date values are read as doubles, and nulls pass through unchanged
                    // as DBNull; the same pattern is used for the three occurrence dates.
                    targetCmd.Parameters.AddWithValue("@day", DBNull.Value == reader.GetValue(0)
                                                                                ? reader.GetValue(0) : reader.GetDouble(0));
                    // event_id points at the new target item, not the source item, so the cached
                    // occurrences attach to the copy.
                    targetCmd.Parameters.AddWithValue("@event_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@calendar_id", calendarID);
                    targetCmd.Parameters.AddWithValue("@store_id", storeID);
                    targetCmd.Parameters.AddWithValue("@occurrence_date", DBNull.Value == reader.GetValue(4)
                                                                                ? reader.GetValue(4) : reader.GetDouble(4));
                    targetCmd.Parameters.AddWithValue("@occurrence_start_date", DBNull.Value == reader.GetValue(5)
                                                                                ? reader.GetValue(5) : reader.GetDouble(5)); ;
                    targetCmd.Parameters.AddWithValue("@occurrence_end_date", DBNull.Value == reader.GetValue(6)
                                                                                ? reader.GetValue(6) : reader.GetDouble(6)); 
                    // Every occurrence row of the item is copied, and the calendar lookup is
                    // repeated for each one.
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 合并任务缓存
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void InsertScheduledTaskCacheRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            sourceCmd.CommandText = @"SELECT day, date_for_sorting, completed, task_id, count FROM ScheduledTaskCache where task_id=@task_id;";
            sourceCmd.Parameters.AddWithValue("@task_id", item);
            // The target is checked first. If it already holds any cache rows for the new task id,
            // nothing is copied, so a repeated run for the same target id adds no second set.
            targetCmd.CommandText = "SELECT Count(day) FROM ScheduledTaskCache where task_id=@task_id";
            targetCmd.Parameters.AddWithValue("@task_id", newItemID);
            var isExist = targetCmd.ExecuteScalar();
            if (isExist != null)
            {
                int count = Convert.ToInt32(isExist);
                if (count == 0)
                {
                    // The source query was set up before the count query ran on the other command,
                    // and it is executed only here, once the target count is known to be 0.
                    using (var reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            targetCmd.CommandText = @"insert into ScheduledTaskCache(day, date_for_sorting, completed, task_id, count) values(@day, @date_for_sorting, @completed, @task_id, @count)";
                            targetCmd.Parameters.AddWithValue("@day", DBNull.Value == reader.GetValue(0)
                                                                               ? reader.GetValue(0) : reader.GetDouble(0));
                            targetCmd.Parameters.AddWithValue("@date_for_sorting", DBNull.Value == reader.GetValue(1)
                                                                                ? reader.GetValue(1) : reader.GetDouble(1)); ;
                            targetCmd.Parameters.AddWithValue("@completed", reader["completed"]);
                            // task_id is rewritten to the new target item rowid, while day,
                            // completed and count keep their source values.
                            targetCmd.Parameters.AddWithValue("@task_id", newItemID);
                            targetCmd.Parameters.AddWithValue("@count", reader["count"]);
                            // Every matching source row is inserted.
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并类别
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="sourceTargetCategoryIDs"></param>
        private static void InsertCategoryLinkRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> sourceTargetCategoryIDs)
        {
            sourceCmd.CommandText = @"SELECT ROWID, owner_id, category_id FROM CategoryLink where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Every link of the item is copied. The owner becomes the new item rowid, and
                    // category_id the rowid that category has in the target.
                    targetCmd.CommandText = @"insert into CategoryLink( owner_id, category_id) values( @owner_id, @category_id )";
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@category_id", sourceTargetCategoryIDs[Convert.ToInt32(reader["category_id"])]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 合并类别表
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private static Dictionary<int, int> InsertCategoryTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Each source category rowid is mapped to the target rowid of a category with the same
            // name and entity_type, either an existing one or one inserted here.
            var sourceTargetCategoryIDs = new Dictionary<int, int>();
            sourceCmd.CommandText = @"SELECT ROWID, name, entity_type, hidden FROM Category;";
            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.CommandText = "select rowid from category where name=@name and entity_type=@entity_type";
                    targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                    targetCmd.Parameters.AddWithValue("@entity_type", reader["entity_type"]);
                    // ExecuteScalar returns null when no target row matches, and that null selects
                    // the insert branch.
                    var categoryId = targetCmd.ExecuteScalar();
                    if (categoryId != null)
                    {
                        // An existing target category is reused as is, and its hidden flag is left
                        // unchanged.
                        sourceTargetCategoryIDs.Add(Convert.ToInt32(reader["rowid"]),
                            Convert.ToInt32(categoryId));
                    }
                    else
                    {
                        targetCmd.CommandText = @"insert into Category( name, entity_type, hidden) values( @name, @entity_type, @hidden )";
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", reader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@hidden", reader["hidden"]);
                        targetCmd.ExecuteNonQuery();
                        // The new rowid is read back by querying name and entity_type again. For a
                        // freshly inserted category, that finds the row just written when no older
                        // row shares both values.
                        targetCmd.CommandText = @"select rowid from Category where name=@name and entity_type=@entity_type";
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        targetCmd.Parameters.AddWithValue("entity_type", reader["entity_type"]);
                        var newId = targetCmd.ExecuteScalar();
                        // Source rowids are unique, so each source category adds exactly one map
                        // entry.
                        sourceTargetCategoryIDs.Add(Convert.ToInt32(reader["rowid"]), Convert.ToInt32(newId));
                    }
                }
            }
            // Callers use this map to translate category ids for the copied items.
            return sourceTargetCategoryIDs;
        }

        /// <summary>
        ///  合并提示
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void InsertAlarmRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            // There are three column sets. One is keyed by calendaritem_owner_id and also carries
            // calendar_owner_id. One is keyed by owner_id and adds the acknowledgement and
            // default-alarm columns. A shorter owner_id set is used for "5".
            string ios9SourceSql = @"SELECT ROWID, trigger_date, trigger_interval, type, calendar_owner_id,calendaritem_owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id FROM Alarm where calendaritem_owner_id=@owner_id;";
            string iosAlarmSourceSql = @"SELECT ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id FROM Alarm where owner_id=@owner_id;";
            string extAlarmSourceSql = @"SELECT ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id FROM Alarm where owner_id=@owner_id;";
            string ios9AlarmInsertSql = @"insert into Alarm ( trigger_date, trigger_interval, type, calendar_owner_id,calendaritem_owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values( @trigger_date, @trigger_interval, @type, @calendar_owner_id, @calendaritem_owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,@UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id )";
            string iosAlarmInsertSql = @"insert into Alarm ( trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values( @trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,
                                        @UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id )";
            string extAlarmInsertSql = @"insert into Alarm ( trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id)
                                        values( @trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,
                                        @UUID, @proximity, @disabled, @location_id)";
            // The source SQL is chosen from minIosVersion: "5" gets the short set, "9" the
            // calendaritem_owner_id set, and any other value the longer owner_id set.
            if (minIosVersion == "5")
            {
                sourceCmd.CommandText = extAlarmSourceSql;
                sourceCmd.Parameters.AddWithValue("@owner_id", item);
            }
            else if (minIosVersion == "9")
            {
                sourceCmd.CommandText = ios9SourceSql;
                sourceCmd.Parameters.AddWithValue("@owner_id", item);
            }
            else
            {
                sourceCmd.CommandText = iosAlarmSourceSql;
                sourceCmd.Parameters.AddWithValue("@owner_id", item);
            }

            // The first character of sIOSVersion can override that choice. When it is "9", the
            // calendaritem_owner_id query is used whatever minIosVersion says.
            if (sIOSVersion.Substring(0, 1) == "9")
            {
                sourceCmd.CommandText = ios9SourceSql;
                sourceCmd.Parameters.AddWithValue("@calendaritem_owner_id", item);
            }
            int taragetCalendarID = -1;
            // The new item's target calendar is looked up so it can be written as
            // calendar_owner_id; it stays -1 when no calendar is found.
            targetCmd.CommandText = "select rowid,store_id from calendar where rowid in (select calendar_id from CalendarItem where rowid=@rowid)";
            targetCmd.Parameters.AddWithValue("@rowid", newItemID);
            using (var calendarReader = targetCmd.ExecuteReader())
            {
                if (calendarReader.Read())
                {
                    // Only the calendar rowid is kept from this lookup; store_id is read by the
                    // query but not used here.
                    taragetCalendarID = calendarReader.GetInt32(0);
                }
            }
            using (var reader = sourceCmd.ExecuteReader())
            {
                // Every alarm of the item is copied.
                while (reader.Read())
                {
                    // The insert text is chosen from minIosVersion "5" first and then from the
                    // first character of tIOSVersion, so the written layout can differ from the
                    // read one. For example, minIosVersion "8" with tIOSVersion starting with "9"
                    // reads owner_id rows and writes calendar_owner_id and calendaritem_owner_id.
                    if (minIosVersion == "5")
                    {
                        targetCmd.CommandText = extAlarmInsertSql;
                    }
                    else if (tIOSVersion.Substring(0, 1) == "9")
                    {
                        targetCmd.CommandText = ios9AlarmInsertSql;
                    }
                    else
                    {
                        targetCmd.CommandText = iosAlarmInsertSql;
                    }
                    // A non-null trigger_date is read as a double, and a null is passed on as
                    // DBNull.
                    targetCmd.Parameters.AddWithValue("@trigger_date", DBNull.Value == reader.GetValue(1)
                                                                                ? reader.GetValue(1) : reader.GetDouble(1)); 
                    targetCmd.Parameters.AddWithValue("@trigger_interval", reader["trigger_interval"]);
                    targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                    // The owner columns are bound by the same tIOSVersion test that chose the
                    // insert text. The new item rowid becomes the owner, and the target calendar
                    // becomes calendar_owner_id when that column exists.
                    if (tIOSVersion.Substring(0, 1) == "9")
                    {
                        targetCmd.Parameters.AddWithValue("@calendar_owner_id", taragetCalendarID);
                        targetCmd.Parameters.AddWithValue("@calendaritem_owner_id", newItemID);
                    }
                    else
                    {
                        // In the owner_id layout, the alarm points straight at the new target
                        // item.
                        targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    }
                    targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_id_tag", reader["external_id_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);
                    targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                    targetCmd.Parameters.AddWithValue("@proximity", reader["proximity"]);
                    targetCmd.Parameters.AddWithValue("@disabled", reader["disabled"]);
                    targetCmd.Parameters.AddWithValue("@location_id", reader["location_id"]);
                    // The acknowledgement, default-alarm and original-alarm columns exist only in
                    // the two longer source queries, so they are bound only when minIosVersion is
                    // not "5".
                    if (minIosVersion != "5")
                    {
                        // acknowledgedDate is found by name because its position differs between
                        // the two longer queries: index 13 in the owner_id query and 14 in the
                        // calendaritem_owner_id query.
                        int acknowledgedIndex = reader.GetOrdinal("acknowledgedDate");
                        targetCmd.Parameters.AddWithValue("@acknowledgedDate", DBNull.Value == reader.GetValue(acknowledgedIndex)
                                                                                ? reader.GetValue(acknowledgedIndex) : reader.GetDouble(acknowledgedIndex)); 
                        targetCmd.Parameters.AddWithValue("@default_alarm", reader["default_alarm"]);
                        targetCmd.Parameters.AddWithValue("@default_alarm", reader["default_alarm"]);
                        targetCmd.Parameters.AddWithValue("@orig_alarm_id", reader["orig_alarm_id"]);
                    }
                    try
                    {
                        // An insert failure is only logged and never reaches MergeCalendarRecords,
                        // so the item's remaining steps still run.
                        targetCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(ex.StackTrace + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 合并位置
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void InsertLocationRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIOSVersion)
        {
            // Whatever the variable names say, the query with routing serves "8" and "9", the
            // query with address serves "7", and the query without address serves "5" and "6".
            string iOS7or8SourceSQL = @"SELECT ROWID, title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id FROM Location where item_owner_id=@item_owner_id;";
            string iOS6SourceSQL = @"SELECT ROWID, title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id FROM Location where item_owner_id=@item_owner_id;";
            string extSourceSQL = @"SELECT ROWID, title, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id FROM Location where item_owner_id=@item_owner_id;";
            // The three checks are independent; for each of "5" to "9", exactly one of them sets
            // the text.
            if (minIOSVersion == "8" || minIOSVersion == "9")
            {
                sourceCmd.CommandText = iOS7or8SourceSQL;
            }
            if (minIOSVersion == "7")
            {
                sourceCmd.CommandText = iOS6SourceSQL;
            }
            if (minIOSVersion == "5" || minIOSVersion == "6")
            {
                sourceCmd.CommandText = extSourceSQL;
            }
            string iOS7or8InsertSQL = @"insert into Location( title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id) values( @title, @address, @latitude, @longitude, @address_book_id, @radius,@routing, @item_owner_id, @alarm_owner_id)";
            string iOS6InsertSQL = @"insert into Location( title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values( @title, @address, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            string extInsertSQL = @"insert into Location( title,  latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values( @title, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            // The parameter is bound after the text is chosen; all three source queries filter on
            // @item_owner_id.
            sourceCmd.Parameters.AddWithValue("@item_owner_id", item);

            using (var reader = sourceCmd.ExecuteReader())
            {
                // Only the first location linked to the item is copied.
                if (reader.Read())
                {
                    if (minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        targetCmd.CommandText = iOS7or8InsertSQL;
                    }

                    if (minIOSVersion == "7")
                    {
                        targetCmd.CommandText = iOS6InsertSQL;
                    }
                    if (minIOSVersion == "5" || minIOSVersion == "6")
                    {
                        targetCmd.CommandText = extInsertSQL;
                    }
                    targetCmd.Parameters.AddWithValue("@title", reader["title"]);
                    // Parameters are bound to match the chosen insert: address for "7" to "9", and
                    // routing only for "8" and "9".
                    if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                    }
                    targetCmd.Parameters.AddWithValue("@latitude", reader["latitude"]);
                    targetCmd.Parameters.AddWithValue("@longitude", reader["longitude"]);
                    targetCmd.Parameters.AddWithValue("@address_book_id", reader["address_book_id"]);
                    targetCmd.Parameters.AddWithValue("@radius", reader["radius"]);
                    if (minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        targetCmd.Parameters.AddWithValue("@routing", reader["routing"]);
                    }
                    // item_owner_id becomes the new target item rowid, while alarm_owner_id is
                    // copied unchanged from the source row.
                    targetCmd.Parameters.AddWithValue("@item_owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@alarm_owner_id", reader["alarm_owner_id"]);
                    // At most one location row is written for each calendar item.
                    targetCmd.ExecuteNonQuery();
                }
            }
        }
    }
}
