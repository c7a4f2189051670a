/*
 * Merges selected kinds of records from a source backup's SQLite databases into the matching
 * databases of a target backup. CopyDBWhileMergeData walks the selected kinds and calls
 * MergeDBRecords once per kind, then reports each result through MergeDataResultEvent.
 * MergeDBRecords resolves the source and target database files, opens both, and hands the two
 * connections to a per-kind merge helper inside one transaction on the target. After that it
 * refreshes the target backup's index entry for the written file. The bookmark helpers in this
 * part copy bookmark rows, then rebuild folder_ancestors, the root's num_children and the
 * generations value in the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SQLite;

namespace BackupLibrary
{
   public partial class DBMergeTool
    {
        /// <summary>
        /// Each database is a file with this name directly under the backup directory. The same
        /// string is passed as the relative path when the target backup's index entry is refreshed.
        /// </summary>
        const string MESSAGE_DB_NAME = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        const string CONTACT_DB_NAME = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        const string CONTACT_HEADER_DB_NAME = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
        const string NOTE_DB_NAME = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        const string OLD_CALLHISTORY_DB_NAME = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
        const string NEW_CALLHISTORY_DB_NAME = "5a4935c78a5255723f707230a451d79c540d2741";
        const string CALENDAR_DB_NAME = "2041457d5fe04d39d0ab481178355df6781e6858";
        const string VOICE_DB_NAME = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
        const string BOOKMARK_DB_NAME = "d1f062e2da26192a6625d968274bfda8d07821e4";
        /// <summary>
        /// Only the leading digit is used for these version labels, matching the single-character
        /// versions cut with Substring(0, 1) below.
        /// </summary>
        const string MIN_IOS9_VERSION = "9";
        const string MIN_IOS8_VERSION = "8";
        const string MIN_IOS7_VERSION = "7";
        const string MIN_IOS6_VERSION = "6";
        const string MIN_IOS5_VERSION = "5";

        /// <summary>
        /// Static, so all DBMergeTool instances share these values; each MergeDBRecords call
        /// overwrites them with its own source and target versions.
        /// </summary>
        private static string sIOSVersion; //源device的版本号
        private static string tIOSVersion; //目标device的版本号

        /// <summary>
        /// Raised once per selected kind: MessageNotificationEvent as the kind starts, and
        /// MergeDataResultEvent with the kind and the bool that MergeDBRecords returned.
        /// </summary>
        public event MessageNotificationHandler MessageNotificationEvent;
        public event MergeDataResultHandler MergeDataResultEvent;

        /// <summary>
        /// Copy As IS
        /// </summary>
        /// <param name="mergeBaseModel"></param>
        public void CopyDBWhileMergeData(CloneBaseModel mergeBaseModel)
        {          
            // SelectedBackupDBs is enumerated once here for the count and again by the loop below.
            ToolsHelper.SysLog.LogMessager.WriteInfo("SelectedBackupDBs Count:" + mergeBaseModel.SelectedBackupDBs.Count().ToString());
            foreach (var type in mergeBaseModel.SelectedBackupDBs)
            {
                // If MergeDBRecords throws, for example while opening a connection, the exception
                // is logged and MergeDataResultEvent is raised with false for that kind; the loop
                // then moves on to the next kind.
                try
                {
                    if (MessageNotificationEvent != null)
                    {
                        MessageNotificationEvent(type);
                    }
                    // sourceTableKeyList collects the keys of one kind, so it is emptied before
                    // each kind; MergeDBRecords returns false only when its per-kind helper threw.
                    sourceTableKeyList.Clear();
                    var isSuccess = MergeDBRecords(sourceTableKeyList, mergeBaseModel.SourceBackupPath, mergeBaseModel.TargetBackupPath, mergeBaseModel.SourceIOSVersion, mergeBaseModel.TargetIOSVersion, type);
                    //clone finsh
                    if (MergeDataResultEvent != null)
                    {
                        // The handler is invoked synchronously, so a slow subscriber delays the
                        // merge of the next kind.
                        MergeDataResultEvent(type, isSuccess);
                    }
                }
                catch(Exception ex)
                {
                    // The stack trace is written before the message, matching the other error logs
                    // in this class.
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("MergeDBRecordsMethod Ocured Errow!{0}，{1}",ex.StackTrace.ToString(),ex.Message ));
                    if (MergeDataResultEvent != null)
                    {
                        MergeDataResultEvent(type, false);
                    }
                }
            }

            //special deal with VM and message
            MergeVoiceMailRecords(mergeBaseModel.SourceIOSVersion.Substring(0, 1), mergeBaseModel.SourceBackupPath); //后续处理最下层domain
            // Runs after the loop whether or not Message was selected, just like the voicemail
            // overload called above it; both receive only the first character of the source
            // version, e.g. "9" for "9.3.2".
            CopyMessageRecords(mergeBaseModel.SourceIOSVersion.Substring(0, 1), mergeBaseModel.SourceBackupPath);//后续处理最下层domain
        }       

        /// <summary>
        /// 根据选中的数据库类型将源目录下的db的对应表格中的数据写到目标目录下的db的对应表格中去
        /// </summary>
        /// <param name="sourceTableKeyList"></param>
        /// <param name="sourceBackupPath"></param>
        /// <param name="targetBackupPath"></param>
        /// <param name="sourceIOSVersion"></param>
        /// <param name="targetIOSVersion"></param>
        /// <param name="backupDatabaseType"></param>
        public static bool MergeDBRecords(List<int> sourceTableKeyList, string sourceBackupPath, string targetBackupPath, string sourceIOSVersion, string targetIOSVersion, BackupDataBaseEnum backupDatabaseType)
        {
            // Returns true unless the helper for the chosen kind throws. Both version strings must
            // parse as System.Version with at least a major and a minor part (for example "8.4"),
            // otherwise the Version constructor throws before any database is opened.
            string minIOSVersion = "";
            string sourceDBPath = "";
            string targetDBPath = "";
            string backupItemRelativePath = "";

            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge start");
            bool isSuccess = true;//合并数据的结果

            // minIOSVersion is the first character of the lower of the two versions. Example:
            // source "9.3.2" and target "8.4" compare as 8.4 < 9.3.2, so minIOSVersion is "8" and
            // the helpers use the older schema.
            sIOSVersion = sourceIOSVersion;
            tIOSVersion = targetIOSVersion;
            //比较源iOS版本和目标iOS版本，得出较低版本作为下面判断依据！版本不对导致遇到表结构不一致问题！
            minIOSVersion = (new Version(sIOSVersion) < new Version(tIOSVersion)) ? sIOSVersion.Substring(0, 1) : tIOSVersion.Substring(0, 1);

            #region 根据所选那个DB初始化SourceDB和targetDB的path
            // backupItemRelativePath records which file to refresh in the target backup's index
            // after the merge finishes.
            switch (backupDatabaseType)
            {
                case BackupDataBaseEnum.Message:
                    sourceDBPath = Path.Combine(sourceBackupPath, MESSAGE_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, MESSAGE_DB_NAME);
                    backupItemRelativePath = MESSAGE_DB_NAME;
                    break;
                case BackupDataBaseEnum.Contacts:
                case BackupDataBaseEnum.Contact:
                    sourceDBPath = Path.Combine(sourceBackupPath, CONTACT_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, CONTACT_DB_NAME);
                    backupItemRelativePath = CONTACT_DB_NAME;
                    break;
                case BackupDataBaseEnum.Notes:
                case BackupDataBaseEnum.Note:
                    sourceDBPath = Path.Combine(sourceBackupPath, NOTE_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, NOTE_DB_NAME);
                    backupItemRelativePath = NOTE_DB_NAME;
                    break;
                case BackupDataBaseEnum.CallHistory:
                    // Source and target call-history files are chosen independently. Source "7.1"
                    // with target "9.0" reads the old-name file and writes into the new-name file.
                    if (new Version(sourceIOSVersion) >= new Version("8.0"))
                    {
                        sourceDBPath = Path.Combine(sourceBackupPath, NEW_CALLHISTORY_DB_NAME);
                        backupItemRelativePath = NEW_CALLHISTORY_DB_NAME;
                    }
                    else
                    {
                        sourceDBPath = Path.Combine(sourceBackupPath, OLD_CALLHISTORY_DB_NAME);
                        backupItemRelativePath = OLD_CALLHISTORY_DB_NAME;
                    }
                    // This branch overwrites the value set for the source, so the index entry
                    // refreshed at the end is always the target's call-history file.
                    if (new Version(targetIOSVersion) >= new Version("8.0"))
                    {
                        targetDBPath = Path.Combine(targetBackupPath, NEW_CALLHISTORY_DB_NAME);
                        backupItemRelativePath = NEW_CALLHISTORY_DB_NAME;
                    }
                    else
                    {
                        targetDBPath = Path.Combine(targetBackupPath, OLD_CALLHISTORY_DB_NAME);
                        backupItemRelativePath = OLD_CALLHISTORY_DB_NAME;
                    }
                    break;
                case BackupDataBaseEnum.Calendar:
                    sourceDBPath = Path.Combine(sourceBackupPath, CALENDAR_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, CALENDAR_DB_NAME);
                    backupItemRelativePath = CALENDAR_DB_NAME;
                    break;
                case BackupDataBaseEnum.VoiceMail:
                    sourceDBPath = Path.Combine(sourceBackupPath, VOICE_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, VOICE_DB_NAME);
                    backupItemRelativePath = VOICE_DB_NAME;
                    break;
                case BackupDataBaseEnum.Bookmarks:
                    sourceDBPath = Path.Combine(sourceBackupPath, BOOKMARK_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, BOOKMARK_DB_NAME);
                    backupItemRelativePath = BOOKMARK_DB_NAME;
                    break;
            }
            #endregion

            string sourceConnStr = "Data Source=" + sourceDBPath + ";" + "Version=3;";//控制台读数据库，需加上Version关键字！否则报数据库的path路径找不到异常错误！
            string targetConnStr = "Data Source=" + targetDBPath + ";" + "Version=3;";
            ToolsHelper.SysLog.LogMessager.WriteInfo("source conn str:" + sourceConnStr);
            ToolsHelper.SysLog.LogMessager.WriteInfo("target conn str:" + targetConnStr);
            ToolsHelper.SysLog.LogMessager.WriteInfo("min ios version:" + minIOSVersion);

            // The source connection stays open for the whole merge because the helpers read from
            // it while they write through bckConn.
            using (SQLiteConnection conn = new SQLiteConnection(sourceConnStr))
            {
                conn.Open();
                using (SQLiteConnection bckConn = new SQLiteConnection(targetConnStr))
                {
                    bckConn.Open();
                    // The helpers receive bckConn, so their inserts into the target join this
                    // transaction and are committed together.
                    using (SQLiteTransaction  transaction = bckConn.BeginTransaction())
                    {
                        #region insert
                        // Each case catches its own exception and sets isSuccess to false. The
                        // transaction below is then rolled back, so rows a helper wrote
                        // before it failed are discarded.
                        switch (backupDatabaseType)
                        {
                            #region SMS
                            case BackupDataBaseEnum.Message:
                                
                                // The SMS helper receives both the computed minIOSVersion and each
                                // side's leading version digit, along with both backup paths.
                                var sourceIOS = sourceIOSVersion.Substring(0, 1);
                                var targetIOS = targetIOSVersion.Substring(0, 1);

                                try
                                {
                                    MergeSMSRecords(sourceTableKeyList, conn, bckConn, minIOSVersion, sourceBackupPath, targetBackupPath, sourceIOS, targetIOS);
                                }
                                catch (Exception ex)
                                {
                                    isSuccess = false;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----Error-----:Merge transfer Message DB ex:" + ex.StackTrace.ToString() + ex.Message);
                                }
                                break;
                            #endregion

                            #region Contact
                            case BackupDataBaseEnum.Contacts:
                            case BackupDataBaseEnum.Contact:
                                try
                                {
                                    // The returned map pairs source ABPerson IDs with the IDs the
                                    // rows received in the target. MergeContactHeaders needs that
                                    // map to relink header data, which lives in a separate file
                                    // that it opens through the backup paths.
                                    Dictionary<int, int> sourceTargetABPersonIDs = MergeContactRecords(sourceTableKeyList, conn, bckConn, minIOSVersion);
                                    MergeContactHeaders(sourceTargetABPersonIDs, sourceBackupPath, targetBackupPath, minIOSVersion);
                                    // The header file is written outside this connection, so its
                                    // index entry is refreshed here. The contact database's own
                                    // entry is refreshed after the using blocks.
                                    UpdateTargetBackupItemMBDBFile(targetBackupPath, CONTACT_HEADER_DB_NAME);
                                }
                                catch (Exception ex)
                                {
                                    isSuccess = false;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----Error-----:Merge transfer Contact DB ex:" + ex.StackTrace.ToString() + ex.Message);
                                }
                                break;
                            #endregion
                           
                            #region Note
                            case BackupDataBaseEnum.Notes:
                            case BackupDataBaseEnum.Note:
                                try
                                {
                                    MergeNoteRecords(sourceTableKeyList, conn, bckConn, minIOSVersion);
                                }
                                catch (Exception ex)
                                {
                                    isSuccess = false;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----Error-----:Merge transfer Note DB ex:" + ex.StackTrace.ToString() + ex.Message);
                                }
                                break;
                            #endregion

                            #region CallHistory
                            case BackupDataBaseEnum.CallHistory:
                                try
                                {
                                    MergeCallHistoryRecords(sourceTableKeyList, conn, bckConn, minIOSVersion, sourceIOSVersion, targetIOSVersion, sourceBackupPath, targetBackupPath);
                                    // After the call-history merge, the contact database's index
                                    // entry is refreshed as well, besides the call-history file
                                    // refreshed at the end.
                                    UpdateTargetBackupItemMBDBFile(targetBackupPath, CONTACT_DB_NAME);
                                }
                                catch (Exception ex)
                                {
                                    isSuccess = false;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----Error-----:Merge transfer CallHistory DB ex:" + ex.StackTrace.ToString() + ex.Message);
                                }
                                break;
                            #endregion

                            #region Calendar
                            case BackupDataBaseEnum.Calendar:
                                try
                                {
                                    MergeCalendarRecords(sourceTableKeyList, conn, bckConn, minIOSVersion);
                                }
                                catch (Exception ex)
                                {
                                    isSuccess = false;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----Error-----:Merge transfer Calendar DB ex:" + ex.StackTrace.ToString() + ex.Message);
                                }
                                break;
                            #endregion

                            #region VoiceMail
                            case BackupDataBaseEnum.VoiceMail:
                                try
                                {
                                    MergeVoiceMailRecords(sourceTableKeyList, conn, bckConn, minIOSVersion);
                                }
                                catch (Exception ex)
                                {
                                    isSuccess = false;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----Error-----:Merge transfer VoiceMail DB ex:" + ex.StackTrace.ToString() + ex.Message);
                                }
                                break;

                            #endregion

                            #region Bookmark
                            case BackupDataBaseEnum.Bookmarks:
                                try
                                {
                                    MergeBookmarkRecords(sourceTableKeyList, conn, bckConn, minIOSVersion);
                                }
                                catch (Exception ex)
                                {
                                    isSuccess = false;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----Error-----:Merge transfer Bookmark DB ex:" + ex.StackTrace.ToString() + ex.Message);
                                }
                                break;
                            #endregion

                        }
                        #endregion
                        //提交事务
                        if (isSuccess)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }//using
                }//using
            }//using
            // Runs after both connections are disposed, so the database file is closed when its
            // index entry is updated.
            UpdateTargetBackupItemMBDBFile(targetBackupPath, backupItemRelativePath);

            // A failure inside the bookmark helper is logged there and rethrown, so the catch
            // above sets the result to false.
            return isSuccess;
        }

        #region bookmarks
        /// <summary>
        /// When sourceTableKeyList is null, nothing is copied and the bookmark database is left
        /// unchanged.
        /// </summary>
        private static void MergeBookmarkRecords(List<int> sourceTableKeyList, SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion)
        {
            if (sourceTableKeyList != null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge bookmark start");
                using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                {
                    using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                    {
                        try
                        {
                            // The copy starts from 0, and the returned map links bookmark IDs
                            // between the two databases. The three follow-up steps run only when
                            // at least one mapping came back.
                            var sourceTargetBookmarkIDs = InsertBookmarkRecord(0, sourceCmd, targetCmd, minIosVersion);
                            if (sourceTargetBookmarkIDs != null && sourceTargetBookmarkIDs.Count > 0)
                            {
                                InsertFolder_ancestorRecords(sourceTargetBookmarkIDs, targetCmd);
                                // This step must come after the inserts because it counts the rows
                                // whose parent is 0.
                                UpDateBookmarkNumChildrenColumn(targetCmd);
                                // Runs last so that max(id) sees every row inserted by this merge.
                                UpdateGenerationTable(targetCmd);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are logged and rethrown here, so MergeDBRecords learns that
                            // the bookmark step failed.
                            ToolsHelper.SysLog.LogMessager.WriteInfo("----error----:Merge bookmark error:" + ex.StackTrace.ToString() + ex.Message);
                            throw;
                        }
                    }//sourceCmd
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge Bookmark finished");
            }//if
        }

        /// <summary>
        /// Copies every title-word row of source bookmark item into the target under newID, keeping
        /// word and word_index exactly as they were.
        /// </summary>
        private static void InsertBookmarkTitleWordsRecord(int item, int newID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            sourceCmd.CommandText = "SELECT word, word_index FROM bookmark_title_words where bookmark_id=@bookmark_id;";
            targetCmd.CommandText = "insert into bookmark_title_words(bookmark_id,word,word_index)values(@bookmark_id,@word,@word_index)";
            // The command objects are shared with the caller, so their CommandText and parameters
            // can still hold values set by earlier steps.
            sourceCmd.Parameters.AddWithValue("@bookmark_id", item);
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    // The parameters are added again for each row that is read. Each row produces
                    // one insert into the target table.
                    targetCmd.Parameters.AddWithValue("@bookmark_id", newID);
                    targetCmd.Parameters.AddWithValue("@word", sourceReader["word"]);
                    targetCmd.Parameters.AddWithValue("@word_index", sourceReader["word_index"]);
                    targetCmd.ExecuteNonQuery();
                }
            }//using
        }

        /// <summary>
        /// When the bookmarks table is empty, max(id) returns NULL, which arrives as DBNull.Value,
        /// and generations is left as it was. Otherwise every generations row is set to the highest
        /// id. Example: a highest id of 57 makes generation 57.
        /// </summary>
        private static void UpdateGenerationTable(SQLiteCommand targetCmd)
        {
            //在target中插入数据后，update generations表
            targetCmd.CommandText = "select max(id) from bookmarks";
            object maxID = targetCmd.ExecuteScalar();
            targetCmd.CommandText = "update generations set generation=@generation";
            if (maxID != DBNull.Value)
            {
                targetCmd.Parameters.AddWithValue("@generation", Convert.ToInt32(maxID));
                targetCmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// folder_ancestors
        /// </summary>
        /// <param name="sourceTargetBookmarkIDs"></param>
        /// <param name="targetCmd"></param>
        private static void InsertFolder_ancestorRecords(Dictionary<int, int> sourceTargetBookmarkIDs, SQLiteCommand targetCmd)
        {
            // The method returns early only when a non-null map is empty.
            if (sourceTargetBookmarkIDs != null && sourceTargetBookmarkIDs.Count == 0)
            {
                return;
            }
            // Maps folder id to parent id. Only rows with type 1 are added, so plain bookmarks get
            // no folder_ancestors row.
            Dictionary<int, int> bookmarkIdParentDictionary = new Dictionary<int, int>();

            foreach (KeyValuePair<int, int> item in sourceTargetBookmarkIDs)
            {
                // Each key of the map is looked up in the target bookmarks table, and the row
                // found there supplies its id, parent and type.
                targetCmd.CommandText = "select id,parent,type from bookmarks where id=@id";
                targetCmd.Parameters.AddWithValue("@id", item.Key);
                using (SQLiteDataReader targetReader = targetCmd.ExecuteReader())
                {
                    while (targetReader.Read())
                    {
                        // Type 1 marks a folder in this table.
                        if (Convert.ToInt32(targetReader["type"]) == 1)//等于1说明是folder(是Bookamrk还是Folder)
                        {
                            // A NULL id or parent is stored as 0, so a folder with no parent gets
                            // 0 as its ancestor.
                            var bookmarkId = targetReader["id"] == DBNull.Value ? 0 : Convert.ToInt32(targetReader["id"]);
                            var parentId = targetReader["parent"] == DBNull.Value ? 0 : Convert.ToInt32(targetReader["parent"]);
                            bookmarkIdParentDictionary.Add(bookmarkId, parentId);
                        }
                    }
                }//using
            }//for
            // Each folder gets a single row that points to its direct parent. Ancestors above the
            // parent are not added.
            if (bookmarkIdParentDictionary.Count > 0)
            {
                targetCmd.CommandText = "insert into folder_ancestors(folder_id,ancestor_id)values(@folder_id,@ancestor_id)";
                foreach (var item in bookmarkIdParentDictionary)
                {
                    targetCmd.Parameters.AddWithValue("@folder_id", item.Key);
                    targetCmd.Parameters.AddWithValue("@ancestor_id", item.Value);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        private static void UpDateBookmarkNumChildrenColumn(SQLiteCommand targetCmd)
        {
            // Sets num_children only on the row with id 0, using the number of rows whose parent
            // is 0 minus 2. Example: 5 such rows give 3.
            targetCmd.CommandText = "update bookmarks set num_children=(select count(id)-2 from bookmarks where parent=0) where id=0";
            targetCmd.ExecuteNonQuery();
        }

        #endregion
    }
}
