/*
 * Copies SMS attachment files from one device backup folder into another and rewrites the target's
 * manifest record list so that it covers the copied files. It also drops and recreates SQLite
 * triggers on the message and attachment tables of a target message database.
 * TransferAttachmentFiles and the two UpdateTargetBackupItemMBDBFile overloads read MBFileRecord
 * lists through mbdb, change them in memory, and pass them to WriteNewBackupItemMbdbFiles. That
 * method saves the list under a free manifest name and then swaps it in for Manifest.mbdb.
 * RemoveSMSTrigger returns a status code that CreateSMSTrigger takes, so triggers whose drop
 * failed are skipped again when they are recreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        #region Define
        /// <summary>
        /// The delegate of Merge Data Complete.
        /// </summary>
        public delegate void MergeDataResultHandler(BackupDataBaseEnum cloneEnum, bool isSuccess);
        public delegate void MessageNotificationHandler(BackupDataBaseEnum cloneEnum);

        private List<int> sourceTableKeyList = new List<int>();
        #endregion

        #region Method
                
        /// <summary>
        /// These fields are static, so every DBMergeTool instance and every call shares one copy,
        /// and values set during one merge stay until they are reassigned.
        /// </summary>
        private static Dictionary<int, string> targetNameDic = new Dictionary<int, string>();
        private static Dictionary<int, string> targetPhoneNumDic = new Dictionary<int, string>();
        private static int sourceId = -1;
        private static int targetId = -1;
        private static int addNum_child = 0;
        private static Dictionary<int, int> sameNameIDsDic = new Dictionary<int, int>();

        /// <summary>
        /// transfer sms attachment file
        /// </summary>
        /// <param name="attachmentFIles">the source attachment file</param>
        /// <param name="sourceBackupPath">source backup path</param>
        /// <param name="targetBackupPath">target backup path</param>
        private static void TransferAttachmentFiles( List<String> attachmentFIles, string sourceBackupPath, string targetBackupPath)
        {
            // Holds the record keys of files this call set out to copy. It only decides whether
            // the manifest is rewritten at the end, so a run where every target file already
            // exists writes no manifest.
            List<String> successfulFiles = new List<string>();

            // Both manifests are read as record lists, and only the source list is null-checked.
            // The target list is the one changed in memory and later written back.
            List<MBFileRecord> mbFileSourceRecs = mbdb.ReadMBDB(sourceBackupPath);
            List<MBFileRecord> mbFileTargetRecs = mbdb.ReadMBDB(targetBackupPath);
            
            if (mbFileSourceRecs != null)
            {
                List<string> filesUniques = new List<string>();
                foreach (var att in attachmentFIles)
                {
                    // Drops the first two characters of each attachment path before matching it
                    // against record paths. GetUniquePath also adds the parent folders, so folder
                    // records are transferred along with the files.
                    GetUniquePath(filesUniques, att.Substring(2));
                }

                // A folder path is a prefix of its children's paths, so it sorts before them and
                // its record is appended to the target list first. Duplicate paths are not
                // removed, but on a repeat visit the target file already exists, so the item is
                // skipped.
                var uniqueList = (from p in filesUniques orderby p select p).ToList();

                foreach (var item in uniqueList)
                {
                    // Only records in "MediaDomain" whose Path equals the item exactly are taken,
                    // so several records can match one path.
                    List<MBFileRecord> fileSourceRecords = mbFileSourceRecs.FindAll(p=>p.Domain == "MediaDomain" && item==p.Path);

                    if (fileSourceRecords!=null)
                    {
                        foreach (var fileSource in fileSourceRecords)
                        {
                            if (fileSource != null)
                            {
                                // Backup folders store each file under its record key. The target
                                // copy therefore keeps the source's key as its file name.
                                string srcAttachment = Path.Combine(sourceBackupPath, fileSource.key);

                                string targetAttachment = Path.Combine(targetBackupPath, fileSource.key);
                                // An existing target file is never overwritten. Its key is not
                                // counted and no record is added for it.
                                if (!File.Exists(targetAttachment))
                                {
                                    if (!successfulFiles.Contains(fileSource.key))
                                    {
                                        successfulFiles.Add(fileSource.key);
                                    }

                                    // The target is searched by Path and Domain, not by key. If
                                    // the target already lists this path, the source record is not
                                    // added, but the file is still copied under the source key.
                                    MBFileRecord attTarget = mbFileTargetRecs.Find(t => t.Path == fileSource.Path && t.Domain == fileSource.Domain);


                                    if (attTarget == null)
                                    {
                                        mbFileTargetRecs.Add(fileSource);
                                    }

                                    try
                                    {
                                        // A missing source file is not an error: nothing is
                                        // copied, yet the record stays added and the key stays
                                        // counted.
                                        if (File.Exists(srcAttachment))
                                        {
                                            File.Copy(srcAttachment, targetAttachment);
                                        }
                                    }
                                    catch (IOException x)
                                    {
                                        LogMessager.WriteInfo("copy message attachment fail:" + x.StackTrace.ToString() + x.Message);
                                        // Only IOException is caught here; other exceptions from
                                        // File.Copy leave the method. This rollback removes the
                                        // key and only the record that was added in this same
                                        // iteration.
                                        successfulFiles.Remove(fileSource.key);
                                        if (attTarget == null)
                                        {
                                            mbFileTargetRecs.Remove(fileSource);
                                        }
                                    }

                      
                                }
                                
                            }

                            
                        }

                        
                    }
                }


                if (successfulFiles.Count > 0)
                {
                    // Takes every media record whose path contains "SMS", including records the
                    // target already had. All of them are removed and re-added below, so they end
                    // up together at the end of the list in path order.
                    var atts = mbFileTargetRecs.FindAll(t => t.Domain == "MediaDomain" && t.Path.Contains("SMS"));
                    var temp = (from s in atts orderby s.Path select s).ToList();
                    for(int i =0;i<temp.Count;i++)
                    {
                        mbFileTargetRecs.Remove(temp[i]);
                    }
                    foreach (MBFileRecord item in temp)
                    {
                        string targetAttachment = Path.Combine(targetBackupPath, item.key);
                        if (File.Exists(targetAttachment))
                        {
                            // The content info is recomputed only for records whose file exists in
                            // the target folder. Folder records and missing files keep their old
                            // DataHash.
                            string dataHash = mbdb.UpdateMBDBContentFileInfo(targetAttachment, item);
                            if (item.DataHash != dataHash)
                            {
                                item.DataHash = dataHash;
                            }
                        }


                        // The search is by key after all SMS media records were removed. When two
                        // records share a key, only the first in path order is re-added.
                        MBFileRecord attTarget = mbFileTargetRecs.Find(t => t.key == item.key);

                        if (attTarget == null)
                        {
                            mbFileTargetRecs.Add(item);
                        }

                    }
                    WriteNewBackupItemMbdbFiles(mbFileTargetRecs, targetBackupPath);
                }
                
            }
        }

        /// <summary>
        /// Write data to new mdb file
        /// </summary>
        /// <param name="targetMbFileRecords">merged mb file data.</param>
        /// <param name="targetBackupItemFolder">target backup dir.</param>
        internal static void WriteNewBackupItemMbdbFiles(List<MBFileRecord> targetMbFileRecords ,string targetBackupItemFolder )
        {
            // Finds the first free name, starting with Manifest.mbdb. For example, if
            // Manifest.mbdb and Manifest-1.mbdb both exist, the loop ends on Manifest-2.mbdb with
            // copyIndex at 3.
            string manifestMdbFile = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");

            int copyIndex = 1;
            while(File.Exists(manifestMdbFile))
            {
               string mbdbName = "Manifest-" + copyIndex + ".mbdb";
               manifestMdbFile = Path.Combine(targetBackupItemFolder, mbdbName);
               copyIndex++;
            }
            string manifestMdbFileCopy = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");

            // Passes the current manifest path and the free path. The moves below treat the free
            // path as the newly written manifest.
            mbdb.WriteMBDB(targetMbFileRecords, manifestMdbFileCopy, manifestMdbFile);

            // Picks a free name for keeping the old manifest: Manifest-Copy.mbdb first, then
            // Manifest-copy-1.mbdb, Manifest-copy-2.mbdb and so on.
            string mbdbCopyNamePath = Path.Combine(targetBackupItemFolder, "Manifest-Copy.mbdb");
            int nameCopyIndex = 1;
            while (File.Exists(mbdbCopyNamePath))
            {
                string mbdbName = "Manifest-copy-" + nameCopyIndex + ".mbdb";
                mbdbCopyNamePath = Path.Combine(targetBackupItemFolder, mbdbName);
                nameCopyIndex++;
            }

            try
            {
                // The order matters because File.Move does not overwrite an existing destination.
                // The old manifest must be moved away before the new one can take the name
                // Manifest.mbdb.
                System.IO.File.Move(manifestMdbFileCopy, mbdbCopyNamePath);
                System.IO.File.Move(manifestMdbFile, manifestMdbFileCopy);
            }
            catch (IOException ex)
            {
                // If a move throws an IOException, it is only logged and the caller is not told. A
                // failure on the first move leaves the new manifest under its numbered name.
                LogMessager.WriteInfo("move MBFile.mbdb fail" + ex.StackTrace.ToString() + ex.Message);
            }

        }

        /// <summary>
        /// Add the path and its parent folders to the list
        /// </summary>
        private static void GetUniquePath(List<String> uniquePathDict, string filePath)
        {
            // The path itself is always added, even if it is already in the list. Only the
            // recursion into parent folders is guarded against duplicates.
            uniquePathDict.Add(filePath);
            int index = -1;
            index = filePath.LastIndexOf('/');
            // Climbing stops once the last '/' is at index 19 or lower. For
            // "Library/SMS/Attachments/0a/00/pic.jpg", it adds ".../0a/00" (slash at 29) and
            // ".../0a" (26), then "Library/SMS/Attachments" (23), and stops at index 11.
            if (index > 19)
            {
                filePath = filePath.Substring(0, index);
                if (!uniquePathDict.Contains(filePath))
                {
                    GetUniquePath(uniquePathDict, filePath);
                }              
            }

        }

        /// <summary>
        /// remove trigger  
        /// </summary>
        private static int RemoveSMSTrigger(SQLiteCommand targetCmd)
        {
            // The return code is 0 or more when the drops ran, -1 when the first drop failed, -2
            // when the second failed and -3 when the third failed. CreateSMSTrigger reads this
            // code to skip the matching creates.
            int rel = 0;
            StringBuilder sbSql = new StringBuilder();
            // These triggers call delete_attachment_path and before_delete_attachment_path, which
            // are not SQLite built-in functions. Dropping the triggers lets rows in attachment be
            // deleted on this connection without calling those functions.
            sbSql.Append("DROP TRIGGER delete_attachment_files;");

            try
            {
                targetCmd.CommandText = sbSql.ToString();
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                rel = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
            }
            // The second drop runs only if the first one succeeded.
            if (rel >= 0)
            {
                StringBuilder sbSql2 = new StringBuilder();
                sbSql2.Append("DROP TRIGGER before_delete_attachment_files;");
                try
                {
                    targetCmd.CommandText = sbSql2.ToString();
                    rel = targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    rel = -2;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
            }
            // The third drop runs after success or after a failed first drop (rel -1), but not
            // after a failed second drop (rel -2).
            if (rel >= 0 || rel == -1)
            {
                StringBuilder sbSql3 = new StringBuilder();
                sbSql3.Append("DROP TRIGGER before_delete_on_attachment;");
                try
                {
                    targetCmd.CommandText = sbSql3.ToString();
                    // This result is not stored in rel, so a successful third drop keeps the
                    // earlier code. Only a failure changes rel, to -3.
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    rel = -3;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
            }
            // The fourth drop is skipped when the second or third drop failed. Its own failure is
            // logged but does not change rel.
            if (rel >= 0 || rel == -1)
            {
                StringBuilder sbSql4 = new StringBuilder();
                sbSql4.Append("DROP TRIGGER after_delete_on_attachment;");
                try
                {
                    targetCmd.CommandText = sbSql4.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
            }
            return rel;
        }

        /// <summary>
        /// add after_insert_on_message_attachment_join trigger  
        /// </summary>
        private static int After_insert_on_message_attachment_join_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            // Returns the ExecuteNonQuery result, or -1 after logging if the DROP or CREATE
            // throws. For example, dropping a trigger that does not exist, or creating one that
            // already exists, gives -1.
            int rel = 0;
            StringBuilder sbInsertschemaSql = new StringBuilder();
            if (isRemove)
            {
                sbInsertschemaSql.Append("DROP TRIGGER after_insert_on_message_attachment_join;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }
            else
            {
                // After each row is inserted into message_attachment_join, the matching message is
                // marked as having attachments. set_message_has_attachments, created further down,
                // has the same body under another name.
                sbInsertschemaSql.Append(@"CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }

            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                rel = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
            }
            return rel;

        }

        /// <summary>
        /// add clean_orphaned_attachments trigger,
        /// Delete message_attachment_join. 
        /// </summary>
        /// <param name="targetCmd">sql command</param>
        /// <param name="isRemove">if remove or not</param>
        private static int Clean_orphaned_attachments_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sbInsertschemaSql = new StringBuilder();

            if (isRemove)
            {
                sbInsertschemaSql.Append("DROP TRIGGER clean_orphaned_attachments;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }
            else
            {
                // After a join row is deleted, its attachment is deleted only if no other join row
                // still points to it. For example, if attachment 7 is joined to messages 1 and 2,
                // deleting (1,7) keeps it, and deleting (2,7) then removes it.
                sbInsertschemaSql.Append(@"CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = old.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }

            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                rel = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
            }
            return rel;

        }

        /// <summary>
        /// add clean_orphaned_handles2
        /// </summary>
        private static int clean_orphaned_handles2_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sbInsertschemaSql = new StringBuilder();

            if (isRemove)
            {
                sbInsertschemaSql.Append("DROP TRIGGER clean_orphaned_handles2;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }
            else
            {
                // When a message is deleted, its handle is removed only if no chat_handle_join row
                // and no remaining message still use that handle_id.
                sbInsertschemaSql.Append(@"CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }

            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                rel = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
            }
            return rel;

        }

        /// <summary>
        /// add clear_message_has_attachments
        /// </summary>
        private static int clear_message_has_attachments_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sbInsertschemaSql = new StringBuilder();
            if (isRemove)
            {
                sbInsertschemaSql.Append("DROP TRIGGER clear_message_has_attachments;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }
            else
            {
                // Clears cache_has_attachments only when the deleted join row was the message's
                // last one. A message that still has another attachment keeps the flag at 1.
                sbInsertschemaSql.Append(@"CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 0     WHERE       message.ROWID = old.message_id       AND       (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }

            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                rel = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
            }
            return rel;

        }

        /// <summary>
        /// add set_message_has_attachments Trigger
        /// </summary>
        private static int clear_set_message_has_attachments_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sbInsertschemaSql = new StringBuilder();
            if (isRemove)
            {
                // Despite the method name, this adds or removes the trigger
                // set_message_has_attachments.
                sbInsertschemaSql.Append("DROP TRIGGER set_message_has_attachments;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }
            else
            {
                sbInsertschemaSql.Append(@"CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = new.message_id; END;");
                targetCmd.CommandText = sbInsertschemaSql.ToString();
            }

            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                rel = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
            }
            return rel;

        }

        /// <summary>
        /// create trigger
        /// </summary>
        private static void CreateSMSTrigger(SQLiteCommand targetCmd,int rel)
        {
            // Incoming -1 means the first drop failed, so delete_attachment_files is not created
            // again. The second create is also skipped, while the third and fourth still run,
            // matching the drops RemoveSMSTrigger attempted.
            if (rel != -1)
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN SELECT delete_attachment_path(old.filename); END;");

                try
                {
                    targetCmd.CommandText = sbSql.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // A failure inside this method sets a code that skips later steps. A
                    // first-create failure (-2) skips the second create, a second-create failure
                    // (-3) skips the third and fourth, and a third-create failure (-4) skips the
                    // fourth.
                    rel = -2;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
            }
            if (rel != -1 && rel != -2)
            {
                StringBuilder sbSql2 = new StringBuilder();
                sbSql2.Append("CREATE TRIGGER before_delete_attachment_files BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(old.ROWID, old.guid); END;");
                try
                {
                    targetCmd.CommandText = sbSql2.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    rel = -3;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
            }
            // Incoming -3 means the drop of before_delete_on_attachment failed, so neither it nor
            // after_delete_on_attachment is created.
            if (rel != -3)
            {
                StringBuilder sbSql3 = new StringBuilder();
                sbSql3.Append("CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;");
                try
                {
                    targetCmd.CommandText = sbSql3.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    rel = -4;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
            }
            if (rel != -3 && rel != -4)
            {
                StringBuilder sbSql4 = new StringBuilder();
                sbSql4.Append(@"CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;");
                try
                {
                    targetCmd.CommandText = sbSql4.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                }
            }
        }


        /// <summary>
        /// update target backup file mbdb to take up new sms database
        /// </summary>
        /// <param name="targetBackupPath">target backup folder</param>
        /// <param name="dbKey">database path</param>
        internal static void UpdateTargetBackupItemMBDBFile(string targetBackupPath, string dbKey)
        {
            
            // Only the record whose key equals dbKey is refreshed. The manifest is written back
            // even when no record matches or the file is missing.
            List<MBFileRecord> mbFileRecords = mbdb.ReadMBDB(targetBackupPath);
            MBFileRecord smsMBFileRecord = mbFileRecords.Find(p => p.key == dbKey);
            if (smsMBFileRecord != null)
            {
                string dbNamePath = Path.Combine(targetBackupPath, dbKey);
                if (File.Exists(dbNamePath))
                {
                    // The returned hash replaces the record's DataHash so that the manifest
                    // matches the database file now on disk.
                    string dataHash = mbdb.UpdateMBDBContentFileInfo(dbNamePath, smsMBFileRecord);
                    smsMBFileRecord.DataHash = dataHash;
                }
            }
            
            WriteNewBackupItemMbdbFiles(mbFileRecords, targetBackupPath);

        }

        /// <summary>
        /// update target backup mbdb file to take up new message database
        /// </summary>
        /// <param name="targetBackupPath">target backup path</param>
        /// <param name="appFileRecordKeys">app file record list</param>
        private static void UpdateTargetBackupItemMBDBFile(string targetBackupPath, List<MBFileRecord> appFileRecordKeys)
        {
            // Each record whose file exists in the target folder gets its content info and
            // DataHash refreshed. Records without a file keep their values.
            if (appFileRecordKeys.Count > 0)
            {                
                foreach (MBFileRecord record in appFileRecordKeys)
                {
                    string dbNamePath = Path.Combine(targetBackupPath, record.key);
                    if (File.Exists(dbNamePath))
                    {
                        string dataHash = mbdb.UpdateMBDBContentFileInfo(dbNamePath, record);
                        record.DataHash = dataHash;
                    }
                }
                
            }

            // The write runs even when the list is empty, and it writes exactly the records passed
            // in.
            WriteNewBackupItemMbdbFiles(appFileRecordKeys, targetBackupPath);
        }       
        #endregion
    }
}
