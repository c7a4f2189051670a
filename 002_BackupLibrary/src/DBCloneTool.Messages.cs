/*
 * Copies the Messages database of one device backup into another backup. TransferMessageDbTables
 * first removes several triggers from the target database. Each table step then clears one target
 * table and streams every source row into it inside a single transaction, and afterwards the
 * triggers are recreated. All steps share one source and one target SQLiteCommand, so each step
 * sets its own CommandText before it runs. The attachment step returns the filenames it read, and
 * TransferAttachmentFiles uses them to copy the matching backup files by record key and to add
 * their records to the target's index files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SQLite;
using System.Data;
using ToolsHelper.SysLog;

namespace BackupLibrary
{
    public partial class DBCloneTool
    {
        #region transfer Message DB

        /// <summary>
        /// TransferMessageDbTables
        /// </summary>
        /// <param name="minIosVersion">iOS version</param>
        private void TransferMessageDbTables(SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion, string sourceBackupPath, string targetBackupPath, ref int success, ref int failed)
        {
            // message file
            List<string> fileList = null;

            // The source command only ever reads. Every table step below reuses it and points it
            // at a new query through CommandText.
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                // The target command is shared in the same way. Trigger removal, every clear and
                // insert, and trigger recreation all run through it on the target connection.
                using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                {
                    // Triggers are removed before any table is cleared or filled, so the bulk
                    // deletes and inserts below run without them. Each removal result is kept so
                    // the restore block can decide which triggers to recreate.
                    LogMessager.WriteInfo("-----Step-----:Clone transfer Message DB");

                    //remove insert SMS trigger
                    int triggerSms = RemoveSMSTrigger(targetCmd);

                    #region remove trigger
                    //remove attament_delete trigger
                    int triggerDelAttachment = Clean_orphaned_attachments_Trigger(targetCmd, true);

                    //remove attament_delete trigger
                    int triggerDelHandle = clean_orphaned_handles2_Trigger(targetCmd, true);

                    //remove attament_delete trigger
                    int triggerClearHasAttachment = clear_message_has_attachments_Trigger(targetCmd, true);

                    //remove attament_delete trigger
                    int triggerSetHasAttachment = clear_set_message_has_attachments_Trigger(targetCmd, true);
                    #endregion

                    #region Save chat messages
                    // The tables are filled in this order: chat_handle_join, handle, chat,
                    // chat_message_join, message, message_attachment_join, attachment. Each step
                    // clears its own target table first, so each table is replaced as a whole
                    // rather than merged. The join tables are loaded before the tables they refer
                    // to while the triggers above are absent.
                    TransferChat_handle_joinTable(sourceCmd, targetCmd, minIosVersion);
                    TransferHandleTable(sourceCmd, targetCmd, minIosVersion);
                    TransferChatTable(sourceCmd, targetCmd, minIosVersion);
                    TransferChat_message_joinTable(sourceCmd, targetCmd, minIosVersion);
                    // Only this step writes success and failed. It sets both to zero first, so any
                    // values the caller passed in are overwritten.
                    TransferMessageTable(sourceCmd, targetCmd, minIosVersion, ref success, ref failed);
                    TransferMessageAttachmentJoinTable(sourceCmd, targetCmd, minIosVersion);
                    // The list holds every non-empty filename read from the source attachment
                    // table. That includes filenames whose row then failed to insert, because the
                    // name is recorded before the insert runs.
                    fileList = TransferAttachmentTable(sourceCmd, targetCmd, minIosVersion);
                    #endregion

                    #region Restore trigger
                    // A trigger is recreated only when its removal result was zero or more.
                    // Recreation calls the same helper with false instead of true.
                    if (triggerDelAttachment >= 0)
                    {
                        Clean_orphaned_attachments_Trigger(targetCmd, false);
                    }
                    if (triggerDelHandle >= 0)
                    {
                        clean_orphaned_handles2_Trigger(targetCmd, false);
                    }
                    if (triggerClearHasAttachment >= 0)
                    {
                        clear_message_has_attachments_Trigger(targetCmd, false);
                    }
                    if (triggerSetHasAttachment >= 0)
                    {
                        clear_set_message_has_attachments_Trigger(targetCmd, false);
                    }
                    //create insert SMS trigger
                    CreateSMSTrigger(targetCmd, triggerSms);
                    #endregion
                }
            }

            #region Transfer attachment files
            // Files are copied only after both commands have been disposed. A null or empty list
            // skips the copy step entirely.
            if (fileList != null && fileList.Count > 0)
            {
                TransferAttachmentFiles(fileList, sourceBackupPath, targetBackupPath);
            }
            #endregion
        }

        /// <summary>
        /// TransferMessageAttachmentJoinTable
        /// </summary>
        /// <param name="sourceCmd">SourceBackup DB SQLiteCommand</param>
        /// <param name="targetCmd">TargetBackup DB SQLiteCommand</param>
        /// <param name="minIosVersion">iOS version</param>
        private void TransferMessageAttachmentJoinTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message MessageAttachmentJoin table");

            // The target table is emptied and every source pair is inserted with its ids
            // unchanged. The pairs stay valid because the message and attachment steps copy ROWID
            // explicitly.
            ClearTable(targetCmd, "message_attachment_join");

            //select
            sourceCmd.CommandText = @"SELECT message_id, attachment_id FROM message_attachment_join;";
            //insert
            targetCmd.CommandText = "insert into message_attachment_join(message_id, attachment_id ) values(@message_id, @attachment_id )";

            // One transaction wraps every insert, so all rows are written in a single commit
            // rather than one commit per row.
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader dataReader = sourceCmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Values are bound by name from the current reader row without conversion,
                        // so a NULL column arrives as DBNull.
                        targetCmd.Parameters.AddWithValue("@message_id", dataReader["message_id"]);
                        targetCmd.Parameters.AddWithValue("@attachment_id", dataReader["attachment_id"]);

                        // A failed insert is logged and the loop moves on. In SQLite only the
                        // failing statement is undone and the transaction stays open, so rows
                        // before and after it still commit.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException e)
                        {
                            LogMessager.WriteInfo("insert to message_attachment_join table fail:" + e.StackTrace.ToString() + e.Message);
                        }
                    }
                }

                // Commit is reached only when the read loop finishes. If an exception other than
                // SQLiteException escapes, the uncommitted transaction is rolled back when it is
                // disposed.
                transaction.Commit();
            }
        }

        /// <summary>
        /// TransferMessageTable
        /// </summary>
        /// <param name="sourceCmd">SourceBackup DB SQLiteCommand</param>
        /// <param name="targetCmd">TargetBackup DB SQLiteCommand</param>
        /// <param name="minIosVersion">iOS version</param>
        private void TransferMessageTable(SQLiteCommand sourceCmd,SQLiteCommand targetCmd, string minIosVersion, ref int success, ref int failed)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message DB message table");
            success = 0;
            failed = 0;

            // The select list and the insert list name the same 38 columns in the same order, and
            // each column has a matching parameter bound below. Adding a column means changing all
            // three places.
            string sourceCommandText7 = @"SELECT ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated FROM message;";

            string targetCommandText7 = @"insert into message (ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated)
                                            values(@ROWID, @guid, @text, @replace, @service_center, @handle_id, @subject, @country, @attributedBody, @version, @type,
                                            @service, @account, @account_guid, @error, @date, @date_read, @date_delivered, @is_delivered, @is_finished,@is_emote, @is_from_me, @is_empty,
                                            @is_delayed, @is_auto_reply, @is_prepared, @is_read, @is_system_message, @is_sent, @has_dd_results, @is_service_message, @is_forward, @was_downgraded, 
                                            @is_archive, @cache_has_attachments, @cache_roomnames, @was_data_detected, @was_deduplicated)";

            // The table is emptied and its autoincrement counter reset with 0. ROWID is then
            // copied from the source, so message ids in chat_message_join and
            // message_attachment_join keep pointing at the same rows.
            ClearTable(targetCmd, "message");
            ResetAutoIncrementValue(targetCmd, "message", 0);

            // Versions 7, 8 and 9 use the same column set as version 6 below. Any other
            // minIosVersion leaves both command texts as the previous step set them.
            if (minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9")
            {
                sourceCmd.CommandText = sourceCommandText7;
                targetCmd.CommandText = targetCommandText7;
            }

            if (minIosVersion == "6")
            {
                sourceCmd.CommandText = sourceCommandText7;
                targetCmd.CommandText = targetCommandText7;
            }

            // The whole message copy is one transaction on the target connection.
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader dataReader = sourceCmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Each parameter name matches a @name in the insert text. Every selected
                        // column must be bound, or the insert gets a missing value.
                        targetCmd.Parameters.AddWithValue("@ROWID", dataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@guid", dataReader["guid"]);
                        targetCmd.Parameters.AddWithValue("@text", dataReader["text"]);
                        targetCmd.Parameters.AddWithValue("@replace", dataReader["replace"]);
                        targetCmd.Parameters.AddWithValue("@service_center", dataReader["service_center"]);
                        targetCmd.Parameters.AddWithValue("@handle_id", dataReader["handle_id"]);
                        targetCmd.Parameters.AddWithValue("@subject", dataReader["subject"]);
                        targetCmd.Parameters.AddWithValue("@country", dataReader["country"]);
                        targetCmd.Parameters.AddWithValue("@attributedBody", dataReader["attributedBody"]);
                        targetCmd.Parameters.AddWithValue("@version", dataReader["version"]);
                        targetCmd.Parameters.AddWithValue("@type", dataReader["type"]);
                        targetCmd.Parameters.AddWithValue("@service", dataReader["service"]);
                        targetCmd.Parameters.AddWithValue("@account", dataReader["account"]);
                        targetCmd.Parameters.AddWithValue("@account_guid", dataReader["account_guid"]);
                        targetCmd.Parameters.AddWithValue("@error", dataReader["error"]);
                        targetCmd.Parameters.AddWithValue("@date", dataReader["date"]);
                        targetCmd.Parameters.AddWithValue("@date_read", dataReader["date_read"]);
                        targetCmd.Parameters.AddWithValue("@date_delivered", dataReader["date_delivered"]);
                        targetCmd.Parameters.AddWithValue("@is_delivered", dataReader["is_delivered"]);
                        targetCmd.Parameters.AddWithValue("@is_finished", dataReader["is_finished"]);
                        targetCmd.Parameters.AddWithValue("@is_emote", dataReader["is_emote"]);
                        targetCmd.Parameters.AddWithValue("@is_from_me", dataReader["is_from_me"]);
                        targetCmd.Parameters.AddWithValue("@is_empty", dataReader["is_empty"]);
                        targetCmd.Parameters.AddWithValue("@is_delayed", dataReader["is_delayed"]);
                        targetCmd.Parameters.AddWithValue("@is_auto_reply", dataReader["is_auto_reply"]);
                        targetCmd.Parameters.AddWithValue("@is_prepared", dataReader["is_prepared"]);
                        targetCmd.Parameters.AddWithValue("@is_read", dataReader["is_read"]);
                        targetCmd.Parameters.AddWithValue("@is_system_message", dataReader["is_system_message"]);
                        targetCmd.Parameters.AddWithValue("@is_sent", dataReader["is_sent"]);
                        targetCmd.Parameters.AddWithValue("@has_dd_results", dataReader["has_dd_results"]);
                        targetCmd.Parameters.AddWithValue("@is_service_message", dataReader["is_service_message"]);
                        targetCmd.Parameters.AddWithValue("@is_forward", dataReader["is_forward"]);
                        targetCmd.Parameters.AddWithValue("@was_downgraded", dataReader["was_downgraded"]);
                        targetCmd.Parameters.AddWithValue("@is_archive", dataReader["is_archive"]);
                        targetCmd.Parameters.AddWithValue("@cache_has_attachments", dataReader["cache_has_attachments"]);
                        targetCmd.Parameters.AddWithValue("@cache_roomnames", dataReader["cache_roomnames"]);
                        targetCmd.Parameters.AddWithValue("@was_data_detected", dataReader["was_data_detected"]);
                        targetCmd.Parameters.AddWithValue("@was_deduplicated", dataReader["was_deduplicated"]);

                        // Any exception counts as a failure, not only SQLiteException, and the row
                        // is skipped. For example, 100 source rows with 3 rejected inserts end
                        // with success 97 and failed 3.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                            success += 1;
                        }
                        catch (Exception)
                        {
                            failed += 1;
                            continue;
                        }
                    }

                    // Commit runs after the last row, inside the reader's using block. Rows that
                    // failed are simply absent from the target.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// TransferHandleTable
        /// </summary>
        /// <param name="sourceCmd">SourceBackup DB SQLiteCommand</param>
        /// <param name="targetCmd">TargetBackup DB SQLiteCommand</param>
        /// <param name="minIosVersion">iOS version</param>
        private void TransferHandleTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message DB handle table");

            // The table is emptied and its counter reset, then rows are copied with their source
            // ROWID. This keeps handle_id values in message and chat_handle_join matching the same
            // handles.
            ClearTable(targetCmd, "handle");
            ResetAutoIncrementValue(targetCmd, "handle", 0);

            sourceCmd.CommandText = @"SELECT ROWID, id, country, service, uncanonicalized_id FROM handle;";
            targetCmd.CommandText = @"insert into handle(ROWID, id, country, service, uncanonicalized_id) values(@ROWID, @id, @country, @service, @uncanonicalized_id )";

            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader dataReader = sourceCmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", dataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@id", dataReader["id"]);
                        targetCmd.Parameters.AddWithValue("@country", dataReader["country"]);
                        targetCmd.Parameters.AddWithValue("@service", dataReader["service"]);
                        targetCmd.Parameters.AddWithValue("@uncanonicalized_id", dataReader["uncanonicalized_id"]);

                        // Unlike the other steps, a failed insert is not caught here. The
                        // exception leaves this method and TransferMessageDbTables, and the
                        // transaction is rolled back when it is disposed.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// TransferChat_message_joinTable
        /// </summary>
        /// <param name="sourceCmd">SourceBackup DB SQLiteCommand</param>
        /// <param name="targetCmd">TargetBackup DB SQLiteCommand</param>
        /// <param name="minIosVersion">iOS version</param>
        private void TransferChat_message_joinTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message DB Chat_message_join table");

            // chat_message_join is cleared without a counter reset, and its rows are copied pair
            // by pair with both ids kept.
            ClearTable(targetCmd, "chat_message_join");

            sourceCmd.CommandText = @"SELECT chat_id, message_id FROM chat_message_join;";
            targetCmd.CommandText = "insert into chat_message_join(chat_id, message_id ) values(@chat_id, @message_id)";

            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader dataReader = sourceCmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@chat_id", dataReader["chat_id"]);
                        targetCmd.Parameters.AddWithValue("@message_id", dataReader["message_id"]);

                        try
                        {
                            // A rejected pair is logged and skipped while the rest of the rows
                            // still commit.
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException e)
                        {
                            LogMessager.WriteInfo("insert to chat_message_join table fail:" + e.StackTrace.ToString() + e.Message);
                        }
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// TransferChat_handle_joinTable
        /// </summary>
        /// <param name="sourceCmd">SourceBackup DB SQLiteCommand</param>
        /// <param name="targetCmd">TargetBackup DB SQLiteCommand</param>
        /// <param name="minIosVersion">iOS version</param>
        private void TransferChat_handle_joinTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message DB chat_handle_join table");

            // chat_handle_join is handled the same way as the other join tables: it is cleared,
            // copied pair by pair, and rejected pairs are logged.
            ClearTable(targetCmd, "chat_handle_join");

            sourceCmd.CommandText = @"SELECT chat_id, handle_id FROM chat_handle_join;";
            targetCmd.CommandText = "insert into chat_handle_join(chat_id, handle_id) values(@chat_id, @handle_id)";

            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader dataReader = sourceCmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@chat_id", dataReader["chat_id"]);
                        targetCmd.Parameters.AddWithValue("@handle_id", dataReader["handle_id"]);

                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException e)
                        {
                            LogMessager.WriteInfo("insert to chat_handle_join table fail:" + e.StackTrace.ToString() + e.Message);
                        }
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// transfer table: chatTable
        /// </summary>
        /// <param name="sourceCmd">SourceBackup DB SQLiteCommand</param>
        /// <param name="targetCmd">TargetBackup DB SQLiteCommand</param>
        /// <param name="minIosVersion">iOS version</param>
        private void TransferChatTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message DB handle table");

            // The version 7 column list adds display_name. The version 6 list stops at
            // last_addressed_handle, and the matching insert text has one fewer parameter.
            string sourceCommandText7 = @"SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name FROM chat;";
            string sourceCommandText6 = @"SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle FROM chat;";

            string targetCommandText7 = @"insert into chat(ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name) 
                                                    values(@ROWID, @guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle, @display_name)";
            string targetCommandText6 = @"insert into chat(ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle) 
                                                    values(@ROWID, @guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle)";

            ClearTable(targetCmd, "chat");
            // ROWID is copied explicitly, so the chat_id values in the join tables match the same
            // chats in the target.
            ResetAutoIncrementValue(targetCmd, "chat", 0);

            // The column set is chosen from minIosVersion, and any value other than 6, 7, 8 or 9
            // leaves the command texts unchanged.
            if (minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9")
            {
                sourceCmd.CommandText = sourceCommandText7;
                targetCmd.CommandText = targetCommandText7;
            }

            if (minIosVersion == "6")
            {
                sourceCmd.CommandText = sourceCommandText6;
                targetCmd.CommandText = targetCommandText6;
            }

            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader dataReader = sourceCmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", dataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@guid", dataReader["guid"]);
                        targetCmd.Parameters.AddWithValue("@style", dataReader["style"]);
                        targetCmd.Parameters.AddWithValue("@state", dataReader["state"]);
                        targetCmd.Parameters.AddWithValue("@account_id", dataReader["account_id"]);
                        targetCmd.Parameters.AddWithValue("@properties", dataReader["properties"]);
                        targetCmd.Parameters.AddWithValue("@chat_identifier", dataReader["chat_identifier"]);
                        targetCmd.Parameters.AddWithValue("@service_name", dataReader["service_name"]);
                        targetCmd.Parameters.AddWithValue("@room_name", dataReader["room_name"]);
                        targetCmd.Parameters.AddWithValue("@account_login", dataReader["account_login"]);
                        targetCmd.Parameters.AddWithValue("@is_archived", dataReader["is_archived"]);
                        targetCmd.Parameters.AddWithValue("@last_addressed_handle", dataReader["last_addressed_handle"]);
                        // Whether display_name is bound depends on tIOSVersion, not on
                        // minIosVersion, so the bound parameters and the chosen insert text come
                        // from two separate values. For example, "9.3" compares above 7.0 and
                        // binds display_name, while "6.1" does not. new Version throws if
                        // tIOSVersion cannot be parsed as a version.
                        if (new Version(tIOSVersion) >= new Version("7.0"))
                        {
                            targetCmd.Parameters.AddWithValue("@display_name", dataReader["display_name"]);
                        }

                        try
                        {
                            // A rejected chat row is logged and skipped, and the transaction still
                            // commits the remaining rows.
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException e)
                        {
                            LogMessager.WriteInfo("insert to chat table fail:" + e.StackTrace.ToString() + e.Message);
                        }
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// attachmentTable
        /// </summary>
        /// <param name="sourceCmd">SourceBackup DB SQLiteCommand</param>
        /// <param name="targetCmd">TargetBackup DB SQLiteCommand</param>
        /// <param name="minIosVersion">iOS version</param>
        /// <returns>record attachment path</returns>
        private List<string> TransferAttachmentTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message attachment table");
            // The list is filled while rows are read and returned to the caller for the file copy.
            List<string> fileList = new List<string>();

            // attachment is cleared, but unlike message, handle and chat its autoincrement counter
            // is not reset here.
            ClearTable(targetCmd, "attachment");

            // The version 7 lists add user_info, transfer_name and total_bytes to the nine columns
            // shared with version 6.
            string sourceCommandText7 = @"SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes FROM attachment;";
            string sourceCommandText6 = @"SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing FROM attachment;";

            string targetCommandText7 = @"Insert into attachment(ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes) 
                                                        values(@ROWID,@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes)";
            string targetCommandText6 = @"Insert into attachment(ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing) 
                                                        values(@ROWID,@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing)";

            if (minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9")
            {
                sourceCmd.CommandText = sourceCommandText7;
                targetCmd.CommandText = targetCommandText7;
            }

            if (minIosVersion == "6")
            {
                sourceCmd.CommandText = sourceCommandText6;
                targetCmd.CommandText = targetCommandText6;
            }

            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader dataReader = sourceCmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", dataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@guid", dataReader["guid"]);
                        targetCmd.Parameters.AddWithValue("@created_date", dataReader["created_date"]);
                        targetCmd.Parameters.AddWithValue("@start_date", dataReader["start_date"]);
                        targetCmd.Parameters.AddWithValue("@filename", dataReader["filename"]);
                        //record attachment file in DL
                        string filePath = dataReader["filename"].ToString();
                        // A NULL filename reads as DBNull, whose ToString is empty, so it is
                        // skipped. A filename that appears twice is added twice.
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            fileList.Add(filePath);
                        }
                        targetCmd.Parameters.AddWithValue("@uti", dataReader["uti"]);
                        targetCmd.Parameters.AddWithValue("@mime_type", dataReader["mime_type"]);
                        targetCmd.Parameters.AddWithValue("@transfer_state", dataReader["transfer_state"]);
                        targetCmd.Parameters.AddWithValue("@is_outgoing", dataReader["is_outgoing"]);

                        // As in the chat step, the three extra columns are bound according to
                        // tIOSVersion, so they must agree with the insert text chosen from
                        // minIosVersion.
                        if (new Version(tIOSVersion) >= new Version("7.0"))
                        {
                            targetCmd.Parameters.AddWithValue("@user_info", dataReader["user_info"]); 
                            targetCmd.Parameters.AddWithValue("@transfer_name", dataReader["transfer_name"]);
                            targetCmd.Parameters.AddWithValue("@total_bytes", dataReader["total_bytes"]);
                        }

                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException e)
                        {
                            // A rejected attachment row is logged and skipped, but its filename
                            // has already gone into the list.
                            LogMessager.WriteInfo("insert to attachment table fail:" + e.StackTrace.ToString() + e.Message);
                        }
                    }
                }

                transaction.Commit();
            }

            // The list may be empty but is never null.
            return fileList;
        }

        #region transfer Message attachment file
        /// <summary>
        /// get path by level
        /// </summary>
        /// <param name="uniquePathDict">record all path</param>
        /// <param name="filePath">file path</param>
        private void GetUniquePath(List<string> uniquePathDict, string filePath)
        {
            // Adds the path, then walks up one directory at a time while the last '/' sits past
            // index 16, adding each parent not yet listed. For
            // Library/SMS/Attachments/ab/12/IMG.jpg, the slashes at 29, 26 and 23 add
            // Library/SMS/Attachments/ab/12, Library/SMS/Attachments/ab and
            // Library/SMS/Attachments. The slash at 11 stops the walk, so Library/SMS is never
            // added.
            uniquePathDict.Add(filePath);
            int iPos = -1;
            iPos = filePath.LastIndexOf('/');
            // Stopping at a parent that is already listed loses nothing, because every listed path
            // had its own parents added when it was first walked.
            if (iPos > 16)
            {
                filePath = filePath.Substring(0, iPos);
                if (!uniquePathDict.Contains(filePath))
                {
                    GetUniquePath(uniquePathDict, filePath);
                }
            }
        }

        /// <summary>
        /// TransferAttachmentFiles
        /// </summary>
        /// <param name="attachmentFIles">file list</param>
        /// <param name="sourceBackupPath">SourceBackup path</param>
        /// <param name="targetBackupPath">TargetBackup path</param>
        private void TransferAttachmentFiles(List<string> attachmentFIles, string sourceBackupPath, string targetBackupPath)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message copy attachement files");
            // keyList collects the keys of records taken in this run, and the index files are
            // rewritten only if it ends up non-empty.
            List<string> keyList = new List<string>();
            // This check repeats the caller's test, so the method can also be called on its own
            // without failing on an empty list.
            if (attachmentFIles == null || attachmentFIles.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            // Both backups' record lists are loaded. The target list is extended in memory as
            // records are copied and is written back at the end.
            List<MBFileRecord> sourceDictDomainAppDb = mbdb.ReadMBDB(sourceBackupPath);
            List<MBFileRecord> targetDictDomainAppDb = mbdb.ReadMBDB(targetBackupPath);

            // When the source list is null, nothing is copied and no index file is written.
            if (sourceDictDomainAppDb != null)
            {
                //1.sort attachment file list by file path
                List<string> pathList = new List<string>();
                foreach (string tAttachment in attachmentFIles)
                {
                    // The first two characters of each stored filename are dropped before the path
                    // is expanded, and the remainder is compared with record Path values as it is.
                    // A filename shorter than two characters makes Substring throw.
                    GetUniquePath(pathList, tAttachment.Substring(2));
                }

                // keys the target already indexes, whose files are not copied again
                List<string> sourceKeyList = new List<string>();
                // sourceKeyList is filled from the target's records, so any source record whose
                // key the target already indexes is not copied.
                foreach (MBFileRecord mbFile in targetDictDomainAppDb)
                {
                    sourceKeyList.Add(mbFile.key);
                }

                // Sorting places each directory before the paths beneath it, because a string
                // sorts ahead of any longer string that starts with it. Records are therefore
                // appended to the target list parents first.
                List<string> sortItemFileList = pathList.OrderBy(p => p).ToList();
                //2.loop attachment file list
                foreach (string strPath in sortItemFileList)
                {
                    //3.get mbdb record, base on path, exclude file which exist
                    List<MBFileRecord> sourceResultList = sourceDictDomainAppDb.FindAll(p => strPath == p.Path);

                    // Paths are matched by exact string comparison. A case or separator difference
                    // between the stored filename and the record Path finds no record, so nothing
                    // is copied.
                    if (sourceResultList != null)
                    {
                        //4.loop record and copy file
                        foreach (MBFileRecord recordItem in sourceResultList)
                        {
                            if (recordItem != null)
                            {
                                // Each file is stored under its record key in the backup folder,
                                // so the source and target file names are the same key joined to
                                // each backup path.
                                string sourceFilePath = Path.Combine(sourceBackupPath, recordItem.key);
                                string targetFilePath = Path.Combine(targetBackupPath, recordItem.key);

                                // A record is taken only when the target neither indexes its key
                                // nor has a file of that name. This also keeps File.Copy, which is
                                // called without overwrite, from meeting an existing file.
                                if (!sourceKeyList.Contains(recordItem.key) && !File.Exists(targetFilePath))
                                {
                                    if (!keyList.Contains(recordItem.key))
                                    {
                                        keyList.Add(recordItem.key);
                                    }
                                    // The record joins the target list even when its source file
                                    // turns out to be missing below, so it is still written to the
                                    // index. Contains uses the record type's own equality.
                                    if (!targetDictDomainAppDb.Contains(recordItem))
                                    {
                                        targetDictDomainAppDb.Add(recordItem);
                                    }

                                    try
                                    {
                                        // A missing source file is only logged. Only IOException
                                        // is caught, so other copy failures, such as access being
                                        // denied, propagate out of the method.
                                        if (File.Exists(sourceFilePath))
                                        {
                                            File.Copy(sourceFilePath, targetFilePath);
                                        }
                                        else
                                        {
                                            LogMessager.WriteInfo("File not found in folder:" + sourceFilePath);
                                        }
                                    }
                                    catch (IOException e)
                                    {
                                        LogMessager.WriteInfo("copy message attachment fail:" + e.StackTrace.ToString() + e.Message);
                                    }
                                }
                            }
                        }
                    }
                }

                // The index files are rewritten only when at least one record was taken in the
                // loop.
                if (keyList.Count > 0)
                {
                    // recordList holds only the newly taken records, filtered by key from the
                    // extended target list. The full target list is then written back to the
                    // record file, and the new records alone are passed to
                    // UpdateAddedBackupFileRecord.
                    List<MBFileRecord> recordList = targetDictDomainAppDb.FindAll(p => keyList.Contains(p.key));

                    //write record into mbdb file 
                    WriteNewBackupItemMbdbFiles(targetDictDomainAppDb, targetBackupPath);

                    //write new record info in manifestdb
                    UpdateAddedBackupFileRecord(targetBackupPath, recordList);
                }
            }
        }
        #endregion
        #endregion

    }
}
