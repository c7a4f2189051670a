/*
 * Copies chats, handles, messages and their join rows from a source SQLite message database into a
 * target one, remapping rowids as it goes. MergeSMSRecords drives the process. It collects every
 * source chat rowid and switches off target triggers. For each chat it then calls
 * InsertChartRecords and InsertHanlderAndJoinTableRecords, whose source-to-target handle map feeds
 * InsertMessageAndJoinTableRecords, whose message map feeds the attachment helpers. Every helper
 * reuses the two SQLiteCommand objects it is given, rewriting CommandText before each statement,
 * and learns a new row's rowid by reading the table's largest rowid right after inserting.
 * Triggers are restored after the chat loop and attachment folders are copied last, while
 * InsertIOS5SMSChat writes either group_member rows or one madrid_chat row for a chat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using ToolsHelper.SysLog;
using ToolsHelper;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// 根据源chat插入handle 及对应的chat_handle_id表的记录
        /// </summary>
        /// <param name="sourceChatId"></param>
        /// <param name="targetChatId"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private static Dictionary<int, int> InsertHanlderAndJoinTableRecords(int sourceChatId, int targetChatId, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Maps each source handle rowid to the target handle rowid it was matched to or copied
            // as; the message step uses it to rewrite message.handle_id. A handle enters the map
            // only once a join row for the target chat already exists or has just been written.
            Dictionary<int, int> sourceHandleMappingTargetHandleRowID = new Dictionary<int, int>();
            // 0 stands for "no matching handle in the target"; rowids that SQLite assigns start at
            // 1, so it does not collide with an inserted row.
            int targetHanldeRowId = 0;
            // Selects only the handles linked to the source chat through chat_handle_join,
            // aliasing handle.rowid so it can be read back as "rowid".
            sourceCmd.CommandText = @"select handle.rowid as rowid,id, country, service, uncanonicalized_id from handle,chat_handle_join where handle.rowid= chat_handle_join.handle_id and chat_id = @ROWID";
            sourceCmd.Parameters.AddWithValue("@ROWID", sourceChatId);
            using (SQLiteDataReader sourceReader2 = sourceCmd.ExecuteReader())
            {
                while (sourceReader2.Read())
                {
                    int sourceHandleRowID = Convert.ToInt32(sourceReader2["rowid"]);
                    // Reset for every handle so a match found for the previous handle does not
                    // carry over.
                    targetHanldeRowId = 0;
                    var handleIdentify = sourceReader2["id"].ToString();
                    var serviceIdentify = sourceReader2["service"].ToString();
                    // A target handle counts as the same contact when both id and service match;
                    // country and uncanonicalized_id are not compared.
                    targetCmd.CommandText = @"select rowid from handle where id=@id and service=@service";
                    targetCmd.Parameters.AddWithValue("@id", handleIdentify);
                    targetCmd.Parameters.AddWithValue("@service", serviceIdentify);
                    using (SQLiteDataReader tardetReader2 = targetCmd.ExecuteReader())
                    {
                        if (tardetReader2.Read())
                        {
                            // A null rowid is treated the same as no match.
                            targetHanldeRowId = tardetReader2["rowid"] != DBNull.Value ? Convert.ToInt32(tardetReader2["rowid"]) : 0;
                        }
                    }
                    // Example: source handle 5 with no match in the target is inserted; if the
                    // target's largest handle rowid is then 42, a join row (targetChatId, 42) is
                    // written and 5 maps to 42.
                    if (targetHanldeRowId == 0)
                    {
                        // Copies the handle's columns as read from the source and lets the target
                        // assign the new rowid.
                        targetCmd.CommandText = @"insert into handle(id,country, service, uncanonicalized_id)
                                                                                values(@id,@country, @service, @uncanonicalized_id)";
                        targetCmd.Parameters.AddWithValue("@id", sourceReader2["id"]);
                        targetCmd.Parameters.AddWithValue("@country", sourceReader2["country"]);
                        targetCmd.Parameters.AddWithValue("@service", sourceReader2["service"]);
                        targetCmd.Parameters.AddWithValue("@uncanonicalized_id", sourceReader2["uncanonicalized_id"]);
                        targetCmd.ExecuteNonQuery();

                        //获取新插入的rowid
                        int targetNewRowID = 0;
                        // Takes the largest handle rowid as the one just inserted, which holds
                        // when the insert received the highest rowid in the table.
                        targetCmd.CommandText = @"select max(ROWID) as maxRowID FROM handle";
                        using (SQLiteDataReader targetReader2 = targetCmd.ExecuteReader())
                        {
                            if (targetReader2.Read())
                            {
                                targetNewRowID = targetReader2["maxRowID"] != DBNull.Value ? Convert.ToInt32(targetReader2["maxRowID"]) : 0;
                            }
                        }
                        // If no rowid could be read, neither a join row nor a map entry is
                        // written, so messages from this handle later get handle_id 0.
                        if (targetNewRowID > 0)
                        {
                            targetCmd.CommandText = "insert into chat_handle_join values(@chat_id,@handle_id)";
                            targetCmd.Parameters.AddWithValue("@chat_id", targetChatId);
                            targetCmd.Parameters.AddWithValue("@handle_id", targetNewRowID);
                            targetCmd.ExecuteNonQuery();
                            // Dictionary.Add throws if the same source handle rowid comes up twice
                            // for this chat, here or in the branch below.
                            sourceHandleMappingTargetHandleRowID.Add(sourceHandleRowID, targetNewRowID);
                        }
                    }
                    else
                    {
                        // The handle already exists in the target; this checks whether it is
                        // already joined to the target chat so the join row is not written twice.
                        targetCmd.CommandText = @"select handle_id from chat_handle_join where chat_id=@chat_id and handle_id=@handle_id";
                        targetCmd.Parameters.AddWithValue("@chat_id", targetChatId);
                        targetCmd.Parameters.AddWithValue("@handle_id", targetHanldeRowId);
                        int targetHandleId = 0;
                        using (SQLiteDataReader targetReader2 = targetCmd.ExecuteReader())
                        {
                            if (targetReader2.Read())
                            {
                                targetHandleId = targetReader2["handle_id"] != DBNull.Value ? Convert.ToInt32(targetReader2["handle_id"]) : 0;
                            }
                        }
                        // Zero here means no join row was found for this chat and handle.
                        if (targetHandleId == 0)
                        {
                            targetCmd.CommandText = "insert into chat_handle_join values(@chat_id,@handle_id)";
                            targetCmd.Parameters.AddWithValue("@chat_id", targetChatId);
                            targetCmd.Parameters.AddWithValue("@handle_id", targetHanldeRowId);
                            targetCmd.ExecuteNonQuery();
                        }

                        // The match is recorded whether or not a join row had to be added.
                        sourceHandleMappingTargetHandleRowID.Add(sourceHandleRowID, Convert.ToInt32(targetHanldeRowId));
                    }
                }
            }

            // The map is empty when the source chat has no joined handles, and MergeSMSRecords
            // then skips that chat's messages.
            return sourceHandleMappingTargetHandleRowID;
        }

        /// <summary>
        /// 根据chat插入message
        /// </summary>
        /// <param name="sourceChatId"></param>
        /// <param name="targetChatId"></param>
        /// <param name="minIOSVersion"></param>
        /// <param name="handleDict">key：源handle rowid, value:目标handle rowid</param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private static Dictionary<int, int> InsertMessageAndJoinTableRecords(int sourceChatId, int targetChatId, string minIOSVersion, Dictionary<int, int> handleDict, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Maps each source message rowid to its new target message rowid; attachment copying
            // uses it to relink attachments to the copied messages.
            Dictionary<int, int> sourceMessageRowIDMappingTargetMessageRowID = new Dictionary<int, int>();
            // Column list for the 8/9 schema: the shared columns plus the audio, playback, group,
            // sharing, expiry and action columns.
            string ios8OrLaterSourceCmdText = @"select ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated,is_audio_message, is_played, date_played, item_type, 
                                            other_handle, group_title, group_action_type, share_status, share_direction, is_expirable, expire_state, message_action_type, message_source from chat_message_join,message where chat_message_join.message_id= message.rowid and chat_message_join.chat_id = @ROWID";

            // Column list for the 6/7 schema without the 8/9-only columns; each select text pairs
            // with the insert text of the same schema.
            string normalSourceCmdText = @"select ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated from chat_message_join,message where chat_message_join.message_id= message.rowid and chat_message_join.chat_id = @ROWID";


            string ios8OrLaterTargetCmdText = @"insert into message ( guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated,is_audio_message, is_played, date_played, item_type, other_handle, group_title, group_action_type, share_status, share_direction, is_expirable, expire_state, message_action_type, message_source)
                                            values( @guid, @text, @replace, @service_center, @handle_id, @subject, @country, @attributedBody, @version, @type,
                                            @service, @account, @account_guid, @error, @date, @date_read, @date_delivered, @is_delivered, @is_finished,@is_emote, @is_from_me, @is_empty,
                                            @is_delayed, @is_auto_reply, @is_prepared, @is_read, @is_system_message, @is_sent, @has_dd_results, @is_service_message, @is_forward, @was_downgraded, 
                                            @is_archive, @cache_has_attachments, @cache_roomnames, @was_data_detected, @was_deduplicated,@is_audio_message, @is_played, @date_played, @item_type, @other_handle, @group_title, @group_action_type, @share_status, @share_direction, @is_expirable, @expire_state, @message_action_type, @message_source)";
            string normalTargetCmdText = @"insert into message ( guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated)
                                            values( @guid, @text, @replace, @service_center, @handle_id, @subject, @country, @attributedBody, @version, @type,
                                            @service, @account, @account_guid, @error, @date, @date_read, @date_delivered, @is_delivered, @is_finished,@is_emote, @is_from_me, @is_empty,
                                            @is_delayed, @is_auto_reply, @is_prepared, @is_read, @is_system_message, @is_sent, @has_dd_results, @is_service_message, @is_forward, @was_downgraded, 
                                            @is_archive, @cache_has_attachments, @cache_roomnames, @was_data_detected, @was_deduplicated)";
            // Only "6", "7", "8" and "9" choose a column set; any other value leaves both command
            // texts as the caller's earlier statements set them.
            if (minIOSVersion == "8" || minIOSVersion == "9")
            {
                sourceCmd.CommandText = ios8OrLaterSourceCmdText;
                targetCmd.CommandText = ios8OrLaterTargetCmdText;
            }
            if (minIOSVersion == "6" || minIOSVersion == "7")
            {
                sourceCmd.CommandText = normalSourceCmdText;
                targetCmd.CommandText = normalTargetCmdText;
            }
            // The chat rowid is bound before the reader opens, so only messages joined to this
            // source chat are read.
            sourceCmd.Parameters.AddWithValue("@ROWID", sourceChatId);
            List<int> tempMessageRowId = new List<int>();
            using (SQLiteDataReader sourceReader3 = sourceCmd.ExecuteReader())
            {
                while (sourceReader3.Read())
                {
                    try
                    {
                        // The texts are set again for each message because after a successful
                        // insert targetCmd.CommandText is replaced by the max-rowid query; without
                        // this the next message would run that query instead of an insert.
                        if (minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            sourceCmd.CommandText = ios8OrLaterSourceCmdText;
                            targetCmd.CommandText = ios8OrLaterTargetCmdText;
                        }
                        if (minIOSVersion == "6" || minIOSVersion == "7")
                        {
                            sourceCmd.CommandText = normalSourceCmdText;
                            targetCmd.CommandText = normalTargetCmdText;
                        }
                        sourceCmd.Parameters.AddWithValue("@ROWID", sourceChatId);

                        int sourceMessageRowID = Convert.ToInt32(sourceReader3["ROWID"]);
                        // A null handle_id in the source becomes 0 and is then looked up like any
                        // other handle rowid.
                        int sourceHandleRowID = Convert.ToInt32(sourceReader3["handle_id"] != DBNull.Value ? sourceReader3["handle_id"] : 0);
                        //根据源消息的handle获取对应目标消息的handle
                        int targetHandleRowID = 0;
                        // Messages whose handle has no entry in the map are stored with handle_id
                        // 0.
                        if (handleDict.ContainsKey(sourceHandleRowID))
                        {
                            targetHandleRowID = handleDict[sourceHandleRowID];
                        }
                        // Each copied message is given a freshly generated GUID instead of the
                        // guid it had in the source.
                        targetCmd.Parameters.AddWithValue("@guid", Guid.NewGuid());
                        targetCmd.Parameters.AddWithValue("@text", sourceReader3["text"]);
                        targetCmd.Parameters.AddWithValue("@replace", sourceReader3["replace"]);
                        targetCmd.Parameters.AddWithValue("@service_center", sourceReader3["service_center"]);
                        // The remapped target handle rowid is stored, not the source value.
                        targetCmd.Parameters.AddWithValue("@handle_id", targetHandleRowID);
                        targetCmd.Parameters.AddWithValue("@subject", sourceReader3["subject"]);
                        targetCmd.Parameters.AddWithValue("@country", sourceReader3["country"]);
                        targetCmd.Parameters.AddWithValue("@attributedBody", sourceReader3["attributedBody"]);
                        targetCmd.Parameters.AddWithValue("@version", sourceReader3["version"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceReader3["type"]);
                        targetCmd.Parameters.AddWithValue("@service", sourceReader3["service"]);
                        targetCmd.Parameters.AddWithValue("@account", sourceReader3["account"]);
                        targetCmd.Parameters.AddWithValue("@account_guid", sourceReader3["account_guid"]);
                        targetCmd.Parameters.AddWithValue("@error", sourceReader3["error"]);
                        targetCmd.Parameters.AddWithValue("@date", sourceReader3["date"]);
                        targetCmd.Parameters.AddWithValue("@date_read", sourceReader3["date_read"]);
                        targetCmd.Parameters.AddWithValue("@date_delivered", sourceReader3["date_delivered"]);
                        targetCmd.Parameters.AddWithValue("@is_delivered", sourceReader3["is_delivered"]);
                        targetCmd.Parameters.AddWithValue("@is_finished", sourceReader3["is_finished"]);
                        targetCmd.Parameters.AddWithValue("@is_emote", sourceReader3["is_emote"]);
                        targetCmd.Parameters.AddWithValue("@is_from_me", sourceReader3["is_from_me"]);
                        targetCmd.Parameters.AddWithValue("@is_empty", sourceReader3["is_empty"]);
                        targetCmd.Parameters.AddWithValue("@is_delayed", sourceReader3["is_delayed"]);
                        targetCmd.Parameters.AddWithValue("@is_auto_reply", sourceReader3["is_auto_reply"]);
                        targetCmd.Parameters.AddWithValue("@is_prepared", sourceReader3["is_prepared"]);
                        targetCmd.Parameters.AddWithValue("@is_read", sourceReader3["is_read"]);
                        targetCmd.Parameters.AddWithValue("@is_system_message", sourceReader3["is_system_message"]);
                        targetCmd.Parameters.AddWithValue("@is_sent", sourceReader3["is_sent"]);
                        targetCmd.Parameters.AddWithValue("@has_dd_results", sourceReader3["has_dd_results"]);
                        targetCmd.Parameters.AddWithValue("@is_service_message", sourceReader3["is_service_message"]);
                        targetCmd.Parameters.AddWithValue("@is_forward", sourceReader3["is_forward"]);
                        targetCmd.Parameters.AddWithValue("@was_downgraded", sourceReader3["was_downgraded"]);
                        targetCmd.Parameters.AddWithValue("@is_archive", sourceReader3["is_archive"]);
                        targetCmd.Parameters.AddWithValue("@cache_has_attachments", sourceReader3["cache_has_attachments"]);
                        targetCmd.Parameters.AddWithValue("@cache_roomnames", sourceReader3["cache_roomnames"]);
                        targetCmd.Parameters.AddWithValue("@was_data_detected", sourceReader3["was_data_detected"]);
                        targetCmd.Parameters.AddWithValue("@was_deduplicated", sourceReader3["was_deduplicated"]);
                        // These columns exist only in the 8/9 insert text, so they are bound only
                        // in that case.
                        if (minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.Parameters.AddWithValue("@is_audio_message", sourceReader3["is_audio_message"]);
                            targetCmd.Parameters.AddWithValue("@is_played", sourceReader3["is_played"]);
                            targetCmd.Parameters.AddWithValue("@date_played", sourceReader3["date_played"]);
                            targetCmd.Parameters.AddWithValue("@item_type", sourceReader3["item_type"]);
                            targetCmd.Parameters.AddWithValue("@other_handle", sourceReader3["other_handle"]);
                            targetCmd.Parameters.AddWithValue("@group_title", sourceReader3["group_title"]);
                            targetCmd.Parameters.AddWithValue("@group_action_type", sourceReader3["group_action_type"]);
                            targetCmd.Parameters.AddWithValue("@share_status", sourceReader3["share_status"]);
                            targetCmd.Parameters.AddWithValue("@share_direction", sourceReader3["share_direction"]);
                            targetCmd.Parameters.AddWithValue("@is_expirable", sourceReader3["is_expirable"]);
                            targetCmd.Parameters.AddWithValue("@expire_state", sourceReader3["expire_state"]);
                            targetCmd.Parameters.AddWithValue("@message_action_type", sourceReader3["message_action_type"]);
                            targetCmd.Parameters.AddWithValue("@message_source", sourceReader3["message_source"]);
                        }
                        // result is the number of rows inserted; only a positive count leads to
                        // reading back the new rowid.
                        int result = targetCmd.ExecuteNonQuery();
                        if (result > 0)
                        {
                            //获取新插入的message rowid
                            targetCmd.CommandText = "select Max(ROWID) from message";
                            // As with handles, the highest message rowid is taken as the new
                            // message's rowid. Example: source message 17 inserted when the
                            // target's largest rowid becomes 980 adds 980 to the join list and
                            // maps 17 to 980.
                            object objTargetMessageROWID = targetCmd.ExecuteScalar();
                            if (objTargetMessageROWID != null)
                            {
                                int targetMessageROWID = Convert.ToInt32(objTargetMessageROWID);
                                tempMessageRowId.Add(targetMessageROWID);
                                //记录源与目标message rowid对应关系，以便插入附件时使用
                                sourceMessageRowIDMappingTargetMessageRowID.Add(sourceMessageRowID, targetMessageROWID);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing message is logged and skipped; the loop continues with the
                        // next source row, and the skipped message gets neither a map entry nor a
                        // join row.
                        LogMessager.WriteInfo(string.Format("InsertMessageAndJoinTableRecordsMethod Ocured Error!{0},{1}", ex.StackTrace, ex.Message));
                    }
                }

                // Join rows linking the copied messages to the target chat are written only after
                // every message of the chat has been processed, still inside the source reader's
                // using block.
                foreach (var messageId in tempMessageRowId)
                {
                    targetCmd.CommandText = "insert into chat_message_join values(@chat_id,@message_id)";
                    targetCmd.Parameters.AddWithValue("@chat_id", targetChatId);
                    targetCmd.Parameters.AddWithValue("@message_id", messageId);
                    targetCmd.ExecuteNonQuery();
                }
            }

            // Returns an empty map when the chat has no messages or every insert failed.
            return sourceMessageRowIDMappingTargetMessageRowID;
        }

        /// <summary>
        /// 合并ios6及之后所有短信表
        /// </summary>
        /// <param name="sourceTableKeyList"></param>
        /// <param name="sourceConn"></param>
        /// <param name="targetConn"></param>
        /// <param name="minIosVersion"></param>
        /// <param name="sourceBackupPath"></param>
        /// <param name="targetBackupPath"></param>
        /// <param name="sourceIosVersion"></param>
        /// <param name="targetIosVersion"></param>
        private static void MergeSMSRecords(List<int> sourceTableKeyList, SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion,
            string sourceBackupPath, string targetBackupPath, string sourceIosVersion, string targetIosVersion)
        {
            // A null list means nothing is merged at all, including the attachment file transfer.
            if (sourceTableKeyList != null)
            {
                try
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                    {
                        // Appends every source chat rowid not yet in the caller's list, so the
                        // list passed in is changed and afterwards covers all source chats plus
                        // any entries it already held.
                        sourceCmd.CommandText = "select ROWID from chat";
                        using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                        {
                            while (sourceReader.Read())
                            {
                                if (!sourceTableKeyList.Contains(Convert.ToInt32(sourceReader["ROWID"])))
                                {
                                    sourceTableKeyList.Add(Convert.ToInt32(sourceReader["ROWID"]));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while listing chats is logged and the merge continues with
                    // whatever rowids were collected.
                    LogMessager.WriteInfo(ex.StackTrace + "," + ex.Message);
                }



                LogMessager.WriteInfo("----Step----:Merge Message start");
                //存储源Attachment 文件夹名称
                List<string> sourceAttachmentFolderNameList = new List<string>();

                // Two commands serve the whole merge: sourceCmd2 for every read from the source
                // and targetCmd for every statement on the target.
                using (SQLiteCommand sourceCmd2 = new SQLiteCommand(sourceConn))
                {
                    using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                    {
                        // Target triggers are switched off before any row is inserted, and each
                        // helper's return value is kept so the same triggers can be switched back
                        // on afterwards.
                        try
                        {
                            //禁用所有涉及少信的触发器
                            int createMessageTriggerBackupResult = RemoveSMSTrigger(targetCmd);
                            //禁用所有涉及Attachment 的触发器
                            int cleanOrphanedAttachmentsTriggerResult = Clean_orphaned_attachments_Trigger(targetCmd, true);
                            int cleanOrphanedHandles2TriggerResult = clean_orphaned_handles2_Trigger(targetCmd, true);
                            int clearMessageHasAttachmentsTriggerResult = clear_message_has_attachments_Trigger(targetCmd, true);
                            int clearSetMessageHasAttachmentsTriggerResult = clear_set_message_has_attachments_Trigger(targetCmd, true);

                            // Each chat is copied in order: chat row, handles, messages, then
                            // attachments and their join rows, because each step needs the rowid
                            // map produced by the one before.
                            foreach (int sourceROWID in sourceTableKeyList)
                            {
                                // Nothing is copied in this loop when minIosVersion is "5".
                                if (minIosVersion != "5")
                                {
                                    try
                                    {
                                        List<string> sourceAttachmentname;

                                        // The new target chat rowid becomes the chat_id of every
                                        // join row written for this chat.
                                        int targetInsertResultChatID = InsertChartRecords(sourceROWID, sourceCmd2, targetCmd, minIosVersion);

                                        Dictionary<int, int> sourceHandleMappingTargetHandleDict = InsertHanlderAndJoinTableRecords(sourceROWID, targetInsertResultChatID, sourceCmd2, targetCmd);

                                        // A chat with no mapped handles has its messages and
                                        // attachments left uncopied.
                                        if (sourceHandleMappingTargetHandleDict != null && sourceHandleMappingTargetHandleDict.Count > 0)
                                        {
                                            Dictionary<int, int> sourceMessageRowIDMappingTargetMessageRowIDDict = InsertMessageAndJoinTableRecords(sourceROWID, targetInsertResultChatID, minIosVersion, sourceHandleMappingTargetHandleDict, sourceCmd2, targetCmd);

                                            if (sourceMessageRowIDMappingTargetMessageRowIDDict.Keys.ToList() != null)
                                            {
                                                Dictionary<int, int> sourceAttachmentRowIDMappingTargetAttachmentRowID = new Dictionary<int, int>();
                                                //存储源Attachment 文件夹名称
                                                sourceAttachmentname = InsertAttachmentTable(sourceCmd2, targetCmd, sourceMessageRowIDMappingTargetMessageRowIDDict, out sourceAttachmentRowIDMappingTargetAttachmentRowID, minIosVersion);
                                                // Folder names are gathered across all chats and
                                                // their files are copied in one pass after the
                                                // database work.
                                                if (sourceAttachmentname != null && sourceAttachmentname.Count > 0)
                                                {
                                                    sourceAttachmentFolderNameList.AddRange(sourceAttachmentname);
                                                }
                                                // Uses the attachment rowid map filled through the
                                                // out parameter to write the message-attachment join
                                                // rows.
                                                InsertMessage_attachment_JoinTable(sourceAttachmentRowIDMappingTargetAttachmentRowID, targetCmd);
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {

                                        // A failing chat is written to the console and the loop
                                        // moves on to the next chat; rows already inserted for it
                                        // stay in the target.
                                        Console.WriteLine("----------------------------error-----------------  merge    message   error:{0}", ex.StackTrace.ToString() + ex.Message);
                                    }
                                }
                            }

                            //启用涉及Attachment触发器
                            if (cleanOrphanedAttachmentsTriggerResult >= 0)
                            {
                                // Triggers are restored as the same set that was disabled: each
                                // attachment trigger only when its disable call returned 0 or
                                // more, and the message triggers by handing CreateSMSTrigger the
                                // value RemoveSMSTrigger returned.
                                Clean_orphaned_attachments_Trigger(targetCmd, false);
                            }
                            if (cleanOrphanedHandles2TriggerResult >= 0)
                            {
                                clean_orphaned_handles2_Trigger(targetCmd, false);
                            }
                            if (clearMessageHasAttachmentsTriggerResult >= 0)
                            {
                                clear_message_has_attachments_Trigger(targetCmd, false);
                            }
                            if (clearSetMessageHasAttachmentsTriggerResult >= 0)
                            {
                                clear_set_message_has_attachments_Trigger(targetCmd, false);
                            }
                            //启用所有涉及message的触发器
                            CreateSMSTrigger(targetCmd, createMessageTriggerBackupResult);


                        }
                        catch (Exception ex)
                        {
                            // An exception reaching this point is logged and the method still goes
                            // on to the attachment file transfer.
                            LogMessager.WriteInfo("insert message error in merge message:" + ex.StackTrace.ToString() + ex.Message);
                        }
                    }
                }

                // Files are transferred only when at least one attachment folder name was
                // collected, after both commands have been disposed.
                if (sourceAttachmentFolderNameList != null && sourceAttachmentFolderNameList.Count > 0)
                {
                    TransferAttachmentFiles(sourceAttachmentFolderNameList, sourceBackupPath, targetBackupPath);
                }
                LogMessager.WriteInfo("----Step----:Merge Message finished");
            }
        }


        /// <summary>
        /// 插入iOS5下自定义群组信息
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="sourceHandleROWID"></param>
        /// <param name="groupMemberDict">Key：Address，Value:Country</param>
        /// <returns></returns>
        private static int InsertIOS5SMSChat(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, int sourceHandleROWID, Dictionary<string, string> groupMemberDict, byte[] participantBytes)
        {
            // Reads the source chat whose ROWID equals sourceHandleROWID; the value is matched
            // against chat.ROWID.
            sourceCmd.CommandText = @"SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle  
                                      FROM chat where ROWID=@ROWID";
            sourceCmd.Parameters.AddWithValue("@ROWID", sourceHandleROWID);
            // Stays -1 unless the chat is an SMS group, in which case it becomes the group id
            // assigned in the target.
            int madridChatResult = -1;
            using (SQLiteDataReader sourceReader4 = sourceCmd.ExecuteReader())
            {
                while (sourceReader4.Read())
                {
                    var sourceRoomName = sourceReader4["room_name"] == DBNull.Value ? "" : sourceReader4["room_name"].ToString();
                    var sourceServiceName = sourceReader4["service_name"] == DBNull.Value ? "" : sourceReader4["service_name"].ToString();
                    //判断是否群组
                    int targetChatGroupID = -1;
                    // A chat counts as a group when its service is "SMS" and it has a room name;
                    // groups go to group_member instead of madrid_chat.
                    if (sourceServiceName == "SMS" && !string.IsNullOrEmpty(sourceRoomName)) //群组
                    {
                        //获取目标Groupid
                        targetCmd.CommandText = "select max(group_id) from group_member";
                        // max(group_id) yields DBNull on an empty table, so the first group gets
                        // id 1; otherwise the new id is one above the largest. Example: a largest
                        // group_id of 3 gives this chat group 4.
                        var result = targetCmd.ExecuteScalar();
                        if (result != DBNull.Value)
                        {
                            targetChatGroupID = Convert.ToInt32(result) + 1;
                            madridChatResult = targetChatGroupID;
                        }
                        else
                        {
                            targetChatGroupID = 1;
                            madridChatResult = 1;
                        }

                        //插入group 信息
                        foreach (var keyValue in groupMemberDict)
                        {
                            // A member is added only when its address is not yet in group_member
                            // under any group, so an address already present keeps its earlier
                            // group.
                            targetCmd.CommandText = "select rowid from group_member where address=@address";
                            targetCmd.Parameters.AddWithValue("@address", keyValue.Key);
                            var resultROWID = targetCmd.ExecuteScalar();
                            // ExecuteScalar returns null when the query finds no row.
                            if (resultROWID == null && targetChatGroupID > 0)
                            {
                                targetCmd.CommandText = "insert into group_member(group_id, address, country) values(@group_id,@address,@country) ;";
                                targetCmd.Parameters.AddWithValue("@group_id", targetChatGroupID);
                                targetCmd.Parameters.AddWithValue("@address", keyValue.Key);
                                targetCmd.Parameters.AddWithValue("@country", keyValue.Value);
                                targetCmd.ExecuteNonQuery();
                            }
                        }

                        // Skips the madrid_chat insert for group chats.
                        continue;
                    }

                    // Non-group chats are copied into madrid_chat with service_name forced to
                    // "Madrid".
                    targetCmd.CommandText = @"insert into madrid_chat(style, state, account_id, properties, chat_identifier, service_name, guid, room_name, account_login, participants)
                                                                             values(@style, @state, @account_id, @properties, @chat_identifier, @service_name, @guid, @room_name, @account_login, @participants);";
                    targetCmd.Parameters.AddWithValue("style", sourceReader4["style"]);
                    targetCmd.Parameters.AddWithValue("state", sourceReader4["state"]);
                    targetCmd.Parameters.AddWithValue("account_id", sourceReader4["account_id"]);
                    targetCmd.Parameters.AddWithValue("properties", sourceReader4["properties"]);
                    targetCmd.Parameters.AddWithValue("chat_identifier", sourceReader4["chat_identifier"]);
                    targetCmd.Parameters.AddWithValue("service_name", "Madrid");
                    string guid = null;
                    if (sourceReader4["guid"] != DBNull.Value)
                    {
                        guid = sourceReader4["guid"].ToString();
                        // Strips the separators and service names from the guid. Example:
                        // "SMS;-;abc" becomes "-abc".
                        guid = guid.Replace(";", "").Replace("SMS", "").Replace("iMessage", "");
                    }
                    // The guid parameter is bound only when something is left after stripping.
                    if (!string.IsNullOrEmpty(guid))
                    {
                        targetCmd.Parameters.AddWithValue("guid", guid);
                    }
                    targetCmd.Parameters.AddWithValue("room_name", sourceReader4["room_name"]);
                    targetCmd.Parameters.AddWithValue("account_login", sourceReader4["account_login"]);
                    // participants is bound only when bytes were passed in.
                    if (participantBytes != null)
                    {
                        targetCmd.Parameters.AddWithValue("participants", participantBytes);
                    }
                    targetCmd.ExecuteNonQuery();
                }
            }
            // Returns the group id for an SMS group chat and -1 otherwise, including when no chat
            // row matches.
            return madridChatResult;
        }
    }
}
