/*
 * Copies one chat's messages from a newer message database into the older message layout, and also
 * copies attachment rows between databases that share the newer layout. InsertIOS5SMS reads the
 * chat's messages through sourceCmd and writes each one through targetCmd. A message goes in
 * either as one row per participant (InsertIOS5BulkSMS) or as a single row followed by its own
 * msg_group row (InsertMsgGroup). Messages with attachments then get madrid_attachment rows and a
 * serialized attachment-info blob, written while the read/unread triggers are dropped and rebuilt.
 * InsertAttachmentTable and InsertMessage_attachment_JoinTable form a separate two-step path: the
 * first copies attachment rows and outputs a target attachment-to-message map, and the second
 * turns such a map into join rows. Both commands are reused for many statements, so CommandText is
 * reset before each use, and attachment paths are gathered into lists for the caller to copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.IO;
using ToolsHelper.SysLog;
using ToolsHelper;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// Copies every message joined to chat sourceHandleROWID in the source into the target
        /// message table. participants and groupId are used only for messages whose handle_id is 0,
        /// and attachmentFiles receives the rewritten path of each copied attachment. Attachment
        /// rowids are collected first and handled after the reader is disposed, because the same
        /// sourceCmd is reused for the attachment queries.
        /// </summary>
        private static void InsertIOS5SMS(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, int sourceHandleROWID, List<string> participants, int groupId, List<string> attachmentFiles)
        {
            // The left join keeps messages that have no handle row; h.id is then DBNull and
            // becomes an empty madrid_handle. Membership in the chat comes from chat_message_join,
            // not from handle_id.
            sourceCmd.CommandText = "select h.id,m.rowid ,m.guid, m.text, m.replace, m.service_center, m.handle_id, m.subject, m.country, m.attributedBody, m.version, m.type, m.service, m.account, m.account_guid, m.error, m.date, m.date_read, m.date_delivered, m.is_delivered, m.is_finished, m.is_emote, m.is_from_me, m.is_empty, m.is_delayed, m.is_auto_reply, m.is_prepared, m.is_read, m.is_system_message, m.is_sent, m.has_dd_results, m.is_service_message, m.is_forward, m.was_downgraded, m.is_archive, m.cache_has_attachments, m.cache_roomnames, m.was_data_detected, m.was_deduplicated, m.is_audio_message, m.is_played, m.date_played, m.item_type, m.other_handle, m.group_title, m.group_action_type, m.share_status, m.share_direction, m.is_expirable, m.expire_state, m.message_action_type, m.message_source \r\n" +
                "                                                                  from message as m left join handle as h on m.handle_id=h.rowid \r\n" +
                "                                                                  where m.rowid in(select message_id from chat_message_join where chat_id=@rowid)";
            sourceCmd.Parameters.AddWithValue("@rowid", sourceHandleROWID);

            List<int> attachmentItems = new List<int>();
            using (SQLiteDataReader messageReader = sourceCmd.ExecuteReader())
            {
                while (messageReader.Read())
                {
                    // A DBNull handle_id skips the message entirely, including its attachment
                    // check. A value of 0 takes the group path; any other value takes the
                    // single-recipient path.
                    var handleId = messageReader["handle_id"] != DBNull.Value ? messageReader["handle_id"] : null;
                    if (handleId != null)
                    {
                        if (Convert.ToInt64(handleId) == 0)
                        {
                            InsertIOS5BulkSMS(targetCmd, participants, groupId, messageReader);
                        }
                        else
                        {
                            targetCmd.CommandText = "insert into message( date, text, flags, replace, svc_center, group_id, association_id, height,\r\n                                                                            UIFlags, version,  country,read, madrid_attributedBody, madrid_handle, madrid_version, \r\n                                                                            madrid_guid, madrid_type, madrid_roomname, madrid_service, madrid_account, madrid_account_guid, madrid_flags, \r\n                                                                            madrid_error, is_madrid, madrid_date_read, madrid_date_delivered)\r\n                                                                        values( @date, @text, @flags, @replace, @svc_center, @group_id, @association_id, @height, \r\n                                                                            @UIFlags, @version,  @country,@read,  @madrid_attributedBody, @madrid_handle, @madrid_version,\r\n                                                                            @madrid_guid, @madrid_type, @madrid_roomname, @madrid_service, @madrid_account, @madrid_account_guid, @madrid_flags, \r\n                                                                            @madrid_error, @is_madrid, @madrid_date_read, @madrid_date_delivered);";
                            targetCmd.Parameters.AddWithValue("@date", messageReader["date"]);
                            targetCmd.Parameters.AddWithValue("@text", messageReader["text"] == DBNull.Value ? "" : messageReader["text"]);
                            // flags is mapped from is_from_me: 1 gives 3, 0 gives 2, and DBNull or
                            // any other value falls through to 0. InsertMsgGroup later reads these
                            // same three values to choose the group type.
                            int flags = -1;
                            if (messageReader["is_from_me"] != DBNull.Value)
                            {
                                int isfromMe = Convert.ToInt32(messageReader["is_from_me"]);
                                if (isfromMe == 1)
                                {
                                    flags = 3;
                                }
                                else if (isfromMe == 0)
                                {
                                    flags = 2;
                                }
                            }
                            if (flags != 2 && flags != 3)
                            {
                                flags = 0;
                            }

                            targetCmd.Parameters.AddWithValue("@flags", flags);
                            targetCmd.Parameters.AddWithValue("@replace", messageReader["replace"] == DBNull.Value ? 0 : messageReader["replace"]);
                            targetCmd.Parameters.AddWithValue("@svc_center", messageReader["service_center"] == DBNull.Value ? "" : messageReader["service_center"]);
                            // The fixed values here and below (group_id 0, madrid_type 1, the
                            // madrid_service text, madrid_flags, is_madrid 1) are written the same
                            // for every message on this path, whatever the source row holds.
                            targetCmd.Parameters.AddWithValue("@group_id", 0);
                            targetCmd.Parameters.AddWithValue("@association_id", 0);
                            targetCmd.Parameters.AddWithValue("@height", 0);
                            targetCmd.Parameters.AddWithValue("@UIFlags", 0);
                            targetCmd.Parameters.AddWithValue("@version", 0);
                            targetCmd.Parameters.AddWithValue("@country", messageReader["country"] == DBNull.Value ? "" : messageReader["country"]);
                            // A missing is_read is stored as read, 1; other nullable text and date
                            // columns get empty-string or 0 defaults instead of DBNull.
                            targetCmd.Parameters.AddWithValue("@read", messageReader["is_read"] == DBNull.Value ? 1 : messageReader["is_read"]);
                            targetCmd.Parameters.AddWithValue("@madrid_attributedBody", messageReader["attributedBody"]);
                            targetCmd.Parameters.AddWithValue("@madrid_handle", messageReader["id"] == DBNull.Value ? "" : messageReader["id"]);
                            targetCmd.Parameters.AddWithValue("@madrid_version", 0);
                            targetCmd.Parameters.AddWithValue("@madrid_guid", messageReader["guid"] == DBNull.Value ? "" : messageReader["guid"]);
                            targetCmd.Parameters.AddWithValue("@madrid_type", 1);
                            targetCmd.Parameters.AddWithValue("@madrid_roomname", messageReader["cache_roomnames"] == DBNull.Value ? "" : messageReader["cache_roomnames"]);
                            targetCmd.Parameters.AddWithValue("@madrid_service", "Madrid");
                            targetCmd.Parameters.AddWithValue("@madrid_account", messageReader["account"] == DBNull.Value ? "" : messageReader["account"]);
                            targetCmd.Parameters.AddWithValue("@madrid_account_guid", messageReader["account_guid"] == DBNull.Value ? "" : messageReader["account_guid"]);
                            targetCmd.Parameters.AddWithValue("@madrid_flags", 12289);
                            targetCmd.Parameters.AddWithValue("@madrid_error", 0);
                            targetCmd.Parameters.AddWithValue("@is_madrid", 1);
                            targetCmd.Parameters.AddWithValue("@madrid_date_read", messageReader["date_read"] == DBNull.Value ? 0 : messageReader["date_read"]);
                            targetCmd.Parameters.AddWithValue("@madrid_date_delivered", messageReader["date_delivered"] == DBNull.Value ? 0 : messageReader["date_delivered"]);
                            targetCmd.ExecuteNonQuery();
                            // This must run right after the insert, because InsertMsgGroup locates
                            // the new message as max(rowid) of the target message table.
                            InsertMsgGroup(targetCmd);
                        }

                        // Only a cache_has_attachments value of 1 queues the message, and DBNull
                        // counts as 0. The queued value is the source rowid, which is used later
                        // both to find attachments in the source and to look up the guid that
                        // addresses the target row that gets updated.
                        int hasAttachment = Convert.ToInt32(messageReader["cache_has_attachments"] == DBNull.Value ? 0 : messageReader["cache_has_attachments"]);
                        if (hasAttachment == 1)
                        {
                            attachmentItems.Add(Convert.ToInt32(messageReader["rowid"]));
                        }
                    }
                }
            }

            // The attachment step runs only when at least one message qualified; otherwise the
            // triggers are left as they were.
            if (attachmentItems.Count > 0)
            {
                // The order matters: attachment rows are inserted first, then the triggers are
                // dropped, the message rows are updated, and finally the triggers are recreated
                // with the same bodies.
                InsertIOS5Attachment(sourceCmd, targetCmd, attachmentItems, attachmentFiles);
                // Both triggers fire AFTER UPDATE ON message and call read() on flags. Dropping
                // them means the madrid_attachmentInfo updates neither evaluate read() nor change
                // msg_group.unread_count.
                targetCmd.CommandText = "drop trigger mark_message_read;";
                targetCmd.ExecuteNonQuery();
                targetCmd.CommandText = "drop trigger mark_message_unread";
                targetCmd.ExecuteNonQuery();
                UpdateIOS5MessageAttachmentInfo(sourceCmd, targetCmd, attachmentItems);
                // The rebuilt read trigger subtracts one from unread_count of group new.group_id
                // when flags go from unread to read. For example, if group 7 has an unread_count
                // of 3, marking one of its messages read makes it 2. The unread trigger below adds
                // one in the opposite case.
                targetCmd.CommandText = "CREATE TRIGGER mark_message_read AFTER UPDATE ON message WHEN NOT read(old.flags) AND read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) - 1 WHERE ROWID = new.group_id; END;";
                targetCmd.ExecuteNonQuery();
                targetCmd.CommandText = "CREATE TRIGGER mark_message_unread AFTER UPDATE ON message WHEN read(old.flags) AND NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;";
                targetCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates one msg_group row that describes the most recently inserted message, found as
        /// max(rowid). It relies on being called directly after that message's insert on the same
        /// connection.
        /// </summary>
        private static void InsertMsgGroup(SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "select max(rowid) from message";
            // On an empty table max(rowid) is DBNull, and the group row is then written with -1
            // for type, newest_message and unread_count and 0 for hash.
            object objRowID = targetCmd.ExecuteScalar();

            int msgType = -1;
            int newestMessage = -1;
            int unreadCount = -1;
            int hash = -1;
            if (objRowID != DBNull.Value)
            {
                targetCmd.CommandText = "select rowid,text,flags,read,madrid_date_read,madrid_date_delivered from message where rowid=@rowid";
                targetCmd.Parameters.AddWithValue("@rowid", Convert.ToInt32(objRowID));
                using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        newestMessage = Convert.ToInt32(reader["rowid"]);
                        int flags = Convert.ToInt32(reader["flags"]);
                        // unread_count is 1 when the message row is unread and 0 when it is read.
                        unreadCount = Convert.ToInt32(reader["read"]) == 0 ? 1 : 0;

                        if (reader["text"] != DBNull.Value)
                        {
                            string text = reader["text"].ToString();
                            // Empty text still produces a hash; only DBNull text leaves hash at
                            // -1.
                            hash = text.GetHashCode();
                        }

                        // Flags 3 gives type 1 and flags 2 gives type 0.
                        if (flags == 3) msgType = 1;
                        if (flags == 2) msgType = 0;
                        // For flags 0 the type comes from the Madrid dates. Delivered > 0 with
                        // read == 0 gives 1, and read > 0 with delivered == 0 gives 0. Any other
                        // mix, including both set or both missing, leaves -1. Example: delivered
                        // 400000000 and read 0 give type 1.
                        if (flags == 0)
                        {
                            object date_delivered = reader["madrid_date_delivered"];
                            object date_read = reader["madrid_date_read"];
                            int date_delivered_value = -1;
                            int date_read_value = -1;
                            if (date_delivered != DBNull.Value)
                            {
                                date_delivered_value = Convert.ToInt32(date_delivered);
                            }

                            if (date_read != DBNull.Value)
                            {
                                date_read_value = Convert.ToInt32(date_read);
                            }

                            if (date_delivered_value > 0 && date_read_value == 0)
                            {
                                msgType = 1;
                            }

                            if (date_read_value > 0 && date_delivered_value == 0)
                            {
                                msgType = 0;
                            }
                        }
                    }
                }
            }

            targetCmd.CommandText = "insert into msg_group(type, newest_message, unread_count, hash)" +
                "values(@type, @newest_message, @unread_count, @hash)";
            targetCmd.Parameters.AddWithValue("@type", msgType);
            targetCmd.Parameters.AddWithValue("@newest_message", newestMessage);
            targetCmd.Parameters.AddWithValue("@unread_count", unreadCount);
            // -1 is the no-text marker, so a text whose hash is exactly -1 is also stored as 0.
            if (hash != -1)
            {
                targetCmd.Parameters.AddWithValue("@hash", hash);
            }
            else
            {
                targetCmd.Parameters.AddWithValue("@hash", 0);
            }
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// For each queued source message, builds the byte stream of its attachment guids (the
        /// dictionary's entries written one after another in the order they were added) and stores
        /// it in madrid_attachmentInfo of the target row whose madrid_guid matches the source message guid.
        /// </summary>
        private static void UpdateIOS5MessageAttachmentInfo(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, List<int> attachmentItems)
        {
            // These three byte arrays are written unchanged: firstItem under "header",
            // secondOrNextItem between consecutive guids, and lastItem under "f".
            byte[] firstItem = new byte[] { 0x04, 0x0b, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d, 0x74, 0x79, 0x70, 0x65, 0x64, 0x81, 0xe8, 0x03, 0x84, 0x01, 0x40, 0x84, 0x84, 0x84, 0x0e, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 0x6c, 0x65, 0x41, 0x72, 0x72, 0x61, 0x79, 0x00, 0x84, 0x84, 0x07, 0x4e, 0x53, 0x41, 0x72, 0x72, 0x61, 0x79, 0x00, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x4f, 0x62, 0x6a, 0x65, 0x63, 0x74, 0x00, 0x85, 0x84, 0x01, 0x69, 0x01, 0x92, 0x84, 0x84, 0x84, 0x0f, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 0x6c, 0x65, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x01, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x01, 0x95, 0x84, 0x01, 0x2b };
            byte[] secondOrNextItem = new byte[] { 0x92, 0x84, 0x97, 0x99 };
            byte[] lastItem = new byte[] { 0x8f };
            // ASCIIEncoding turns each guid into bytes; any non-ASCII character becomes '?'.
            ASCIIEncoding encoding = new ASCIIEncoding();
            foreach (int rowID in attachmentItems)
            {
                // A fresh dictionary is made per message, so entries never carry over from one
                // message to the next.
                Dictionary<string, byte[]> attachmentInfo = new Dictionary<string, byte[]>();
                sourceCmd.CommandText = "select guid from attachment where rowid in(select attachment_id from message_attachment_join where message_id=@message_id);";
                sourceCmd.Parameters.AddWithValue("@message_id", rowID);
                List<string> attachmentGuid = new List<string>();
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        attachmentGuid.Add(reader["guid"].ToString());
                    }
                }

                sourceCmd.CommandText = "select guid from message where rowid=@message_id;";
                object messageGuid = sourceCmd.ExecuteScalar();

                // Entries are added as header, each guid, a separator after every guid except the
                // last, then "f". For guids A and B that gives header, A, spac-A, B, f. A single
                // guid gets no separator, and no guids leaves only header and f. A duplicate guid
                // would throw on its second Add, because keys must be unique.
                attachmentInfo.Add("header", firstItem);
                for (int i = 0; i < attachmentGuid.Count; i++)
                {
                    attachmentInfo.Add(attachmentGuid[i], encoding.GetBytes(attachmentGuid[i]));
                    if (attachmentGuid.Count > 1 && i < attachmentGuid.Count - 1)
                    {
                        attachmentInfo.Add("spac-" + attachmentGuid[i], secondOrNextItem);
                    }
                }
                attachmentInfo.Add("f", lastItem);
                byte[] bytes = null;
                using (MemoryStream stream = new MemoryStream())
                {
                    foreach (byte[] item in attachmentInfo.Values)
                    {
                        stream.Write(item, 0, item.Length);
                    }
                    bytes = stream.ToArray();
                }

                if (bytes != null)
                {
                    // The update addresses the target row by the source message guid.
                    targetCmd.CommandText = "update message set madrid_attachmentInfo=@attachBytes where madrid_guid=@madrid_guid;";
                    targetCmd.Parameters.AddWithValue("@attachBytes", bytes);
                    targetCmd.Parameters.AddWithValue("@madrid_guid", messageGuid);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// For each queued source message, copies its attachment row into madrid_attachment,
        /// rewriting home-relative paths, and records the path for file copying. Only the first
        /// attachment row returned for a message is copied, and message_id is always written as -1.
        /// </summary>
        private static void InsertIOS5Attachment(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, List<int> attachmentItems, List<string> attachmentFiles)
        {
            foreach (int attachment in attachmentItems)
            {
                sourceCmd.CommandText = "SELECT  guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes " +
                    "FROM attachment where rowid in(select attachment_id from message_attachment_join where message_id=@message_id) ;";
                sourceCmd.Parameters.AddWithValue("@message_id", attachment);
                // The insert text is set before the reader opens and is executed at most once per
                // message.
                targetCmd.CommandText = "insert into madrid_attachment( attachment_guid, created_date, start_date, filename, uti_type, mime_type, transfer_state, is_incoming, message_id)\r\n                                                                  values(@attachment_guid, @created_date, @start_date, @filename, @uti_type, @mime_type, @transfer_state, @is_incoming, @message_id)";
                using (var reader = sourceCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@attachment_guid", reader["guid"]);
                        targetCmd.Parameters.AddWithValue("@created_date", reader["created_date"]);
                        targetCmd.Parameters.AddWithValue("@start_date", reader["start_date"]);
                        string oldFilename = reader["filename"] != DBNull.Value ? reader["filename"].ToString() : null;
                        string newFile = null;
                        // A path starting with "~/" has its tilde replaced. Because Substring(1)
                        // keeps the leading slash, "~/a/b.jpg" becomes "/var/mobile/a/b.jpg".
                        // Other non-null paths pass through unchanged, and a DBNull filename is
                        // stored as an empty string.
                        if (oldFilename != null && oldFilename.StartsWith("~/"))
                        {
                            newFile = "/var/mobile" + oldFilename.Substring(1);
                        }

                        if (oldFilename != null && !oldFilename.StartsWith("~/")) newFile = oldFilename;
                        if (newFile != null)
                        {
                            targetCmd.Parameters.AddWithValue("@filename", newFile);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@filename", "");
                        }

                        // The rewritten path, or null when the source had no filename, is always
                        // appended to the caller's list.
                        attachmentFiles.Add(newFile);
                        targetCmd.Parameters.AddWithValue("@uti_type", reader["uti"]);
                        targetCmd.Parameters.AddWithValue("@mime_type", reader["mime_type"]);
                        targetCmd.Parameters.AddWithValue("@transfer_state", reader["transfer_state"]);
                        // is_incoming is the inverse of the source is_outgoing value; DBNull passes through.
                        targetCmd.Parameters.AddWithValue("@is_incoming", reader["is_outgoing"] == DBNull.Value ? reader["is_outgoing"] : 1 - Convert.ToInt32(reader["is_outgoing"]));
                        targetCmd.Parameters.AddWithValue("@message_id", -1);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }


        /// <summary>
        /// Writes one target message per participant for a message whose handle_id is 0. Each row
        /// gets the participant as address, flags 3, UIFlags 4 and the given groupId; no msg_group
        /// row is created here. An empty participants list writes nothing.
        /// </summary>
        private static void InsertIOS5BulkSMS(SQLiteCommand targetCmd, List<string> participants, int groupId, SQLiteDataReader messageReader)
        {
            targetCmd.CommandText = "insert into message(address, date, text, flags, replace, svc_center, group_id, association_id, height, UIFlags, version, subject, country,read)\r\n                                                                        values(@address, @date, @text, @flags, @replace, @svc_center, @group_id, @association_id, @height, \r\n                                                                            @UIFlags, @version, @subject, @country, @read);";

            if (participants.Count > 0)
            {
                foreach (string participant in participants)
                {
                    targetCmd.Parameters.AddWithValue("@address", participant);
                    targetCmd.Parameters.AddWithValue("@date", messageReader["date"]);
                    // Unlike the single-recipient path, DBNull values are passed through here with
                    // no defaults.
                    targetCmd.Parameters.AddWithValue("@text", messageReader["text"]);
                    targetCmd.Parameters.AddWithValue("@flags", 3);
                    targetCmd.Parameters.AddWithValue("@replace", messageReader["replace"]);
                    targetCmd.Parameters.AddWithValue("@svc_center", messageReader["service_center"]);
                    targetCmd.Parameters.AddWithValue("@group_id", groupId);
                    // association_id repeats the message date. The (long) cast unboxes, so a date
                    // that does not come back as Int64, DBNull included, throws
                    // InvalidCastException.
                    targetCmd.Parameters.AddWithValue("@association_id", (long)messageReader["date"]);
                    targetCmd.Parameters.AddWithValue("@height", 0);
                    targetCmd.Parameters.AddWithValue("@UIFlags", 4);
                    targetCmd.Parameters.AddWithValue("@version", 0);
                    targetCmd.Parameters.AddWithValue("@subject", messageReader["subject"]);
                    targetCmd.Parameters.AddWithValue("@country", messageReader["country"]);
                    targetCmd.Parameters.AddWithValue("@read", messageReader["is_read"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes one message_attachment_join row per map entry. The key is the target attachment
        /// rowid and the value is the target message rowid; an empty map returns at once.
        /// </summary>
        private static void InsertMessage_attachment_JoinTable(Dictionary<int, int> AttachmentMessageIDDict, SQLiteCommand targetCmd)
        {
            if (AttachmentMessageIDDict.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<int, int> pairs in AttachmentMessageIDDict)
            {
                // The insert has no column list, so it relies on the table's columns being ordered
                // message_id, then attachment_id.
                targetCmd.CommandText = "insert into message_attachment_join values(@message_id,@attachment_id)";
                targetCmd.Parameters.AddWithValue("@message_id", pairs.Value);
                targetCmd.Parameters.AddWithValue("@attachment_id", pairs.Key);
                targetCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For each source message rowid (a key of sourceTargetMsgDic, whose value is the matching
        /// target message rowid), copies all of that message's attachment rows into the target
        /// attachment table, replacing any row with the same guid. Returns the non-empty source
        /// filenames and outputs a map from each new target attachment rowid to its target message
        /// rowid.
        /// </summary>
        private static List<string> InsertAttachmentTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> sourceTargetMsgDic, out Dictionary<int, int> attachmentMessageIDDict, string minIOSVersion)
        {
            List<string> resultLst = new List<string>();
            attachmentMessageIDDict = new Dictionary<int, int>();
            foreach (int rowid in sourceTargetMsgDic.Keys)
            {
                String sourceCmd7Sql = "SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes " + "FROM attachment where ROWID in(select attachment_id from message_attachment_join where message_id=@messageid);";
                String sourceCmd6Sql = "SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing " + "FROM attachment where ROWID in(select attachment_id from message_attachment_join where message_id=@messageid);";
                String targetCmd67Sql = "Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes) \r\n" + "                                                        values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes)";
                String targetCmd6Sql = "Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing) \r\n" +
                    "                                                        values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing)";
                var tempTargetCmdSql = "";
                // A minIOSVersion of "7", "8" or "9" selects the column set that includes
                // user_info, transfer_name and total_bytes; "6" selects the shorter set. The
                // parameters bound below match whichever insert is chosen.
                if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                {
                    sourceCmd.CommandText = sourceCmd7Sql;
                    tempTargetCmdSql = targetCmd67Sql;
                }

                if (minIOSVersion == "6")
                {
                    sourceCmd.CommandText = sourceCmd6Sql;
                    tempTargetCmdSql = targetCmd6Sql;
                }

                sourceCmd.Parameters.AddWithValue("@messageid", rowid);
                using (SQLiteDataReader reader6 = sourceCmd.ExecuteReader())
                {
                    while (reader6.Read())
                    {
                        // Parameters are bound before the guid lookup because that select also
                        // uses @guid.
                        targetCmd.Parameters.AddWithValue("@guid", reader6["guid"]);
                        targetCmd.Parameters.AddWithValue("@created_date", reader6["created_date"]);
                        targetCmd.Parameters.AddWithValue("@start_date", reader6["start_date"]);
                        targetCmd.Parameters.AddWithValue("@filename", reader6["filename"]);
                        // A DBNull filename turns into an empty string here and is not listed. The
                        // path is listed before the insert, so it stays in the list even if the
                        // insert fails.
                        string fileName = reader6["filename"].ToString();
                        if (!string.IsNullOrEmpty(fileName)) resultLst.Add(fileName);
                        targetCmd.Parameters.AddWithValue("@uti", reader6["uti"]);
                        targetCmd.Parameters.AddWithValue("@mime_type", reader6["mime_type"]);
                        targetCmd.Parameters.AddWithValue("@transfer_state", reader6["transfer_state"]);
                        targetCmd.Parameters.AddWithValue("@is_outgoing", reader6["is_outgoing"]);
                        if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.Parameters.AddWithValue("@user_info", reader6["user_info"]);
                            targetCmd.Parameters.AddWithValue("@transfer_name", reader6["transfer_name"]);
                            targetCmd.Parameters.AddWithValue("@total_bytes", reader6["total_bytes"]);
                        }

                        try
                        {
                            string attachRowidStr = "select rowid from attachment where guid = @guid";
                            targetCmd.CommandText = attachRowidStr;
                            int attachRowid = 0;
                            using (SQLiteDataReader reader1 = targetCmd.ExecuteReader())
                            {
                                if (reader1.Read())
                                {
                                    attachRowid = reader1["rowid"] != DBNull.Value ? Convert.ToInt32(reader1["rowid"]) : 0;
                                }
                            }

                            // An existing target row with the same guid is deleted first, so the
                            // copy replaces it rather than adding a duplicate. Only the first
                            // matching row found by the lookup is deleted.
                            if (attachRowid > 0)
                            {
                                string delateAttachStr = "delete from attachment where rowid=" + attachRowid;
                                targetCmd.CommandText = delateAttachStr;
                                targetCmd.ExecuteNonQuery();
                            }

                            targetCmd.CommandText = tempTargetCmdSql;
                            int reault = targetCmd.ExecuteNonQuery();
                            if (reault > 0)
                            {
                                // The new rowid is read back as Max(ROWID) right after the insert.
                                // For example, with rows up to 40 the new row becomes 41, and 41
                                // is recorded against the target message rowid.
                                targetCmd.CommandText = "select Max(ROWID) from attachment";
                                object objRowID = targetCmd.ExecuteScalar();
                                if (objRowID != null)
                                {
                                    attachmentMessageIDDict.Add(Convert.ToInt32(objRowID), sourceTargetMsgDic[rowid]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one attachment is logged with its stack trace and
                            // message, and the loop moves on to the next attachment.
                            LogMessager.WriteInfo("SMS Attachment Exception StackTrace:" + ex.StackTrace + "\r\n Message:" + ex.Message);
                        }
                    }
                }
            }

            return resultLst;
        }
    }
}
