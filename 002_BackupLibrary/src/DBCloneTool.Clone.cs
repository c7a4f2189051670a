/*
 * The entry of the clone: CopyDBWhileCloneData walks the selected kinds and, for each kind that
 * has clone code (Sms, Notes, Calls), replaces the tables of the target backup's database with
 * the source's, reporting each result through CloneDataResultEvent. Other kinds are left to the
 * caller's restore. The notes of a device belong to its accounts, so the Notes kind also clones
 * Accounts3. After each database is written its Manifest.mbdb entry is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using ToolsHelper.SysLog;

namespace BackupLibrary
{
    public partial class DBCloneTool
    {
        #region Define
        const string MESSAGE_DB_NAME = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        const string CONTACT_DB_NAME = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        const string NOTE_DB_NAME = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        const string OLD_CALLHISTORY_DB_NAME = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
        const string NEW_CALLHISTORY_DB_NAME = "5a4935c78a5255723f707230a451d79c540d2741";
        const string ACCOUNTS3_DB_NAME = "943624fd13e27b800cc6d9ce1100c22356ee365c";
        const string MANIFEST_DB_NAME = "Manifest.db";

        private static string sIOSVersion; //源device的版本号
        private static string tIOSVersion; //目标device的版本号

        public string sourceDeviceName;
        public string targetDeviceName;

        public delegate void CloneDataResultHandler(BackupDataBaseEnum cloneEnum, bool isSuccess);
        public delegate void MessageNotificationHandler(BackupDataBaseEnum cloneEnum);

        /// <summary>
        /// Raised once per cloned kind, before it starts and with its result when it ends.
        /// </summary>
        public event MessageNotificationHandler MessageNotificationEvent;
        public event CloneDataResultHandler CloneDataResultEvent;
        #endregion

        /// <summary>
        /// Clones the selected kinds from the source backup into the target backup.
        /// </summary>
        public void CopyDBWhileCloneData(CloneBaseModel cloneBaseModel)
        {
            LogMessager.WriteInfo(string.Format("Clone {0} to {1}, SelectedBackupDBs Count:{2}", sourceDeviceName, targetDeviceName, cloneBaseModel.SelectedBackupDBs.Count()));
            foreach (var type in cloneBaseModel.SelectedBackupDBs)
            {
                if (type != BackupDataBaseEnum.Sms && type != BackupDataBaseEnum.Notes && type != BackupDataBaseEnum.Calls)
                {
                    LogMessager.WriteInfo("Clone skip " + type + ": restored with the backup as it is.");
                    continue;
                }
                try
                {
                    if (MessageNotificationEvent != null)
                    {
                        MessageNotificationEvent(type);
                    }
                    var isSuccess = CloneDBRecords(cloneBaseModel.SourceBackupPath, cloneBaseModel.TargetBackupPath, cloneBaseModel.SourceIOSVersion, cloneBaseModel.TargetIOSVersion, type);
                    if (CloneDataResultEvent != null)
                    {
                        CloneDataResultEvent(type, isSuccess);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("CloneDBRecordsMethod Ocured Errow!{0}，{1}", ex.StackTrace, ex.Message));
                }
            }
        }

        /// <summary>
        /// Replaces the target's tables of one kind with the source's; false when the copy threw.
        /// </summary>
        private bool CloneDBRecords(string sourceBackupPath, string targetBackupPath, string sourceIOSVersion, string targetIOSVersion, BackupDataBaseEnum backupDatabaseType)
        {
            bool isSuccess = true;
            int success = 0;
            int failed = 0;
            sIOSVersion = sourceIOSVersion;
            tIOSVersion = targetIOSVersion;
            //比较源iOS版本和目标iOS版本，得出较低版本作为下面判断依据
            string minIOSVersion = (new Version(sIOSVersion) < new Version(tIOSVersion)) ? sIOSVersion.Substring(0, 1) : tIOSVersion.Substring(0, 1);

            string sourceDBName = MESSAGE_DB_NAME;
            string targetDBName = MESSAGE_DB_NAME;
            if (backupDatabaseType == BackupDataBaseEnum.Notes)
            {
                sourceDBName = NOTE_DB_NAME;
                targetDBName = NOTE_DB_NAME;
            }
            if (backupDatabaseType == BackupDataBaseEnum.Calls)
            {
                sourceDBName = new Version(sourceIOSVersion) >= new Version("8.0") ? NEW_CALLHISTORY_DB_NAME : OLD_CALLHISTORY_DB_NAME;
                targetDBName = new Version(targetIOSVersion) >= new Version("8.0") ? NEW_CALLHISTORY_DB_NAME : OLD_CALLHISTORY_DB_NAME;
            }

            string sourceConnStr = "Data Source=" + Path.Combine(sourceBackupPath, sourceDBName) + ";Version=3;";
            // Foreign keys off, as the device's provider has them: each table is cleared and filled on its own.
            string targetConnStr = "Data Source=" + Path.Combine(targetBackupPath, targetDBName) + ";Version=3;Foreign Keys=False;";
            LogMessager.WriteInfo("----Step----:Clone " + backupDatabaseType + " start, min ios version:" + minIOSVersion);
            using (SQLiteConnection conn = new SQLiteConnection(sourceConnStr))
            {
                conn.Open();
                using (SQLiteConnection bckConn = new SQLiteConnection(targetConnStr))
                {
                    bckConn.Open();
                    try
                    {
                        switch (backupDatabaseType)
                        {
                            case BackupDataBaseEnum.Sms:
                                TransferMessageDbTables(conn, bckConn, minIOSVersion, sourceBackupPath, targetBackupPath, ref success, ref failed);
                                break;
                            case BackupDataBaseEnum.Notes:
                                TransferNoteDbTables(conn, bckConn, minIOSVersion, ref success, ref failed);
                                break;
                            case BackupDataBaseEnum.Calls:
                                using (SQLiteCommand sourceCmd = new SQLiteCommand(conn))
                                {
                                    using (SQLiteCommand targetCmd = new SQLiteCommand(bckConn))
                                    {
                                        TransferCallTable(sourceCmd, targetCmd, minIOSVersion, sourceIOSVersion, targetIOSVersion);
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        isSuccess = false;
                        LogMessager.WriteInfo("-----Error-----:Clone " + backupDatabaseType + " DB ex:" + ex.StackTrace + ex.Message);
                    }
                }
            }
            LogMessager.WriteInfo(string.Format("----Step----:Clone {0} finished, success:{1}, failed:{2}", backupDatabaseType, success, failed));
            DBMergeTool.UpdateTargetBackupItemMBDBFile(targetBackupPath, targetDBName);

            if (backupDatabaseType == BackupDataBaseEnum.Notes)
            {
                try
                {
                    CloneAccounts3DB(sourceBackupPath, targetBackupPath, minIOSVersion);
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    LogMessager.WriteInfo("-----Error-----:Clone accounts3 ex:" + ex.StackTrace + ex.Message);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Clones Accounts3 when both backups hold it.
        /// </summary>
        private void CloneAccounts3DB(string sourceBackupPath, string targetBackupPath, string minIOSVersion)
        {
            string sourceDBPath = Path.Combine(sourceBackupPath, ACCOUNTS3_DB_NAME);
            string targetDBPath = Path.Combine(targetBackupPath, ACCOUNTS3_DB_NAME);
            if (!File.Exists(sourceDBPath) || !File.Exists(targetDBPath))
            {
                LogMessager.WriteInfo("Clone accounts3 skip: not in both backups.");
                return;
            }
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sourceDBPath + ";Version=3;"))
            {
                conn.Open();
                using (SQLiteConnection bckConn = new SQLiteConnection("Data Source=" + targetDBPath + ";Version=3;"))
                {
                    bckConn.Open();
                    TransferAccount3Tables(conn, bckConn, minIOSVersion);
                }
            }
            DBMergeTool.UpdateTargetBackupItemMBDBFile(targetBackupPath, ACCOUNTS3_DB_NAME);
        }

        /// <summary>
        /// Deletes every row of the table; a table the database lacks is only logged.
        /// </summary>
        private void ClearTable(SQLiteCommand targetCmd, string tableName)
        {
            try
            {
                targetCmd.CommandText = "delete from " + tableName;
                targetCmd.ExecuteNonQuery();
            }
            catch (SQLiteException e)
            {
                LogMessager.WriteInfo("clear table " + tableName + " fail:" + e.Message);
            }
        }

        /// <summary>
        /// Sets the table's AUTOINCREMENT counter, so new rows start after value.
        /// </summary>
        private void ResetAutoIncrementValue(SQLiteCommand targetCmd, string tableName, int value)
        {
            try
            {
                targetCmd.CommandText = "update sqlite_sequence set seq=@seq where name=@name";
                targetCmd.Parameters.AddWithValue("@seq", value);
                targetCmd.Parameters.AddWithValue("@name", tableName);
                targetCmd.ExecuteNonQuery();
            }
            catch (SQLiteException e)
            {
                LogMessager.WriteInfo("reset auto increment of " + tableName + " fail:" + e.Message);
            }
        }

        private void WriteNewBackupItemMbdbFiles(List<MBFileRecord> targetMbFileRecords, string targetBackupItemFolder)
        {
            DBMergeTool.WriteNewBackupItemMbdbFiles(targetMbFileRecords, targetBackupItemFolder);
        }

        /// <summary>
        /// Adds the records of files copied into the target to its Manifest.db, the index that
        /// backups of newer devices keep besides or instead of Manifest.mbdb.
        /// </summary>
        private void UpdateAddedBackupFileRecord(string targetBackupPath, List<MBFileRecord> recordList)
        {
            string manifestDBPath = Path.Combine(targetBackupPath, MANIFEST_DB_NAME);
            if (!File.Exists(manifestDBPath) || recordList == null || recordList.Count == 0)
            {
                return;
            }
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + manifestDBPath + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        using (SQLiteTransaction transaction = conn.BeginTransaction())
                        {
                            cmd.CommandText = "insert or ignore into Files(fileID, domain, relativePath, flags) values(@fileID, @domain, @relativePath, @flags)";
                            foreach (MBFileRecord record in recordList)
                            {
                                // flags: 1 file, 2 folder, 4 link, from the file type bits of the mode.
                                int fileType = record.Mode & 0xF000;
                                cmd.Parameters.AddWithValue("@fileID", record.key);
                                cmd.Parameters.AddWithValue("@domain", record.Domain);
                                cmd.Parameters.AddWithValue("@relativePath", record.Path);
                                cmd.Parameters.AddWithValue("@flags", fileType == 0x4000 ? 2 : (fileType == 0xA000 ? 4 : 1));
                                cmd.ExecuteNonQuery();
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("update Manifest.db fail:" + ex.StackTrace + ex.Message);
            }
        }

        #region Note
        private void TransferZNEXTID(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Note ZNEXTID table");
            ClearTable(targetCmd, "ZNEXTID");
            sourceCmd.CommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZCOUNTER FROM ZNEXTID;";
            targetCmd.CommandText = "insert into ZNEXTID(Z_PK, Z_ENT, Z_OPT, ZCOUNTER) values(@Z_PK, @Z_ENT, @Z_OPT, @ZCOUNTER)";
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZCOUNTER", reader["ZCOUNTER"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the notes with their keys, so ZNOTEBODY's owners stay right; each goes into the
        /// target's local notes store, as in the merge, or keeps its store when there is none.
        /// </summary>
        private void TransferZNOTE(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion, ref int success, ref int failed)
        {
            LogMessager.WriteInfo("----Step----:Clone Note ZNOTE table");
            success = 0;
            failed = 0;
            bool isIos7OrLater = minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9";
            ClearTable(targetCmd, "ZNOTE");
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='Note'";
            object entValue = targetCmd.ExecuteScalar();
            targetCmd.CommandText = "select Z_PK from ZSTORE where ZNAME='LOCAL_NOTES_STORE'";
            object zstore = targetCmd.ExecuteScalar();

            sourceCmd.CommandText = isIos7OrLater
                ? "SELECT Z_PK, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE;"
                : "SELECT Z_PK, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE;";
            targetCmd.CommandText = isIos7OrLater
                ? @"insert into ZNOTE(Z_PK, Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSEQUENCENUMBER, @ZEXTERNALSERVERINTID, @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE)"
                : @"insert into ZNOTE(Z_PK, Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSERVERINTID, @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE)";
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", entValue);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZCONTAINSCJK", reader["ZCONTAINSCJK"]);
                        targetCmd.Parameters.AddWithValue("@ZCONTENTTYPE", reader["ZCONTENTTYPE"]);
                        targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", reader["ZDELETEDFLAG"]);
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALFLAGS", reader["ZEXTERNALFLAGS"]);
                        if (isIos7OrLater)
                        {
                            targetCmd.Parameters.AddWithValue("@ZEXTERNALSEQUENCENUMBER", reader["ZEXTERNALSEQUENCENUMBER"]);
                        }
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALSERVERINTID", reader["ZEXTERNALSERVERINTID"]);
                        targetCmd.Parameters.AddWithValue("@ZINTEGERID", reader["ZINTEGERID"]);
                        targetCmd.Parameters.AddWithValue("@ZISBOOKKEEPINGENTRY", reader["ZISBOOKKEEPINGENTRY"]);
                        targetCmd.Parameters.AddWithValue("@ZBODY", reader["ZBODY"]);
                        targetCmd.Parameters.AddWithValue("@ZSTORE", zstore ?? reader["ZSTORE"]);
                        // The dates are seconds in TIMESTAMP columns: read as stored, not as the provider's DateTime.
                        int dates = reader.GetOrdinal("ZCREATIONDATE");
                        targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", reader.IsDBNull(dates) ? DBNull.Value : (object)reader.GetDouble(dates));
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", reader.IsDBNull(dates + 1) ? DBNull.Value : (object)reader.GetDouble(dates + 1));
                        targetCmd.Parameters.AddWithValue("@ZGUID", reader["ZGUID"]);
                        targetCmd.Parameters.AddWithValue("@ZSERVERID", reader["ZSERVERID"]);
                        targetCmd.Parameters.AddWithValue("@ZSUMMARY", reader["ZSUMMARY"]);
                        targetCmd.Parameters.AddWithValue("@ZTITLE", reader["ZTITLE"]);
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                            success += 1;
                        }
                        catch (SQLiteException e)
                        {
                            failed += 1;
                            LogMessager.WriteInfo("insert to ZNOTE table fail:" + e.Message);
                        }
                    }
                }
                transaction.Commit();
            }
        }
        #endregion

        #region account3.sqlite
        private void TransferZACCESSOPTIONSKEYTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "ZACCESSOPTIONSKEY");
        }

        private void TransferAccounts3Z_METADATATable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "Z_METADATA");
        }

        private void TransferAccounts3Z_PRIMARYKEYTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "Z_PRIMARYKEY");
        }

        private void TrnasferAccounts3ZACCOUNTTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "ZACCOUNT");
        }

        private void TransferZ_1OWNINGACCOUNTTYPESTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "Z_1OWNINGACCOUNTTYPES");
        }

        private void TransferZ_2ENABLEDDATACLASSESTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "Z_2ENABLEDDATACLASSES");
        }

        private void TransferZ_2PROVISIONEDDATACLASSESTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "Z_2PROVISIONEDDATACLASSES");
        }

        private void TransferZ_4SUPPORTEDDATACLASSESTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "Z_4SUPPORTEDDATACLASSES");
        }

        private void TransferZ_4SYNCABLEDATACLASSESTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            TransferAccounts3Table(sourceCmd, targetCmd, "Z_4SYNCABLEDATACLASSES");
        }

        /// <summary>
        /// Replaces the rows of an Accounts3 table with the source's, copying the columns both
        /// databases have, as these tables gain columns from one iOS version to the next.
        /// </summary>
        private void TransferAccounts3Table(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string tableName)
        {
            List<string> targetColumns = new List<string>();
            targetCmd.CommandText = "PRAGMA table_info(" + tableName + ")";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetColumns.Add(reader["name"].ToString());
                }
            }
            ClearTable(targetCmd, tableName);
            sourceCmd.CommandText = "SELECT * FROM " + tableName + ";";
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                List<string> columns = new List<string>();
                for (int i = 0; i < sourceReader.FieldCount; i++)
                {
                    if (targetColumns.Contains(sourceReader.GetName(i), StringComparer.OrdinalIgnoreCase))
                    {
                        columns.Add(sourceReader.GetName(i));
                    }
                }
                targetCmd.CommandText = string.Format("Insert into {0}({1}) values({2})", tableName, string.Join(",", columns), string.Join(",", columns.Select(c => "@" + c)));
                while (sourceReader.Read())
                {
                    foreach (string column in columns)
                    {
                        targetCmd.Parameters.AddWithValue("@" + column, sourceReader[column]);
                    }
                    targetCmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
