/*
 * Removes and recreates the SQLite triggers on the message and attachment tables, and copies
 * account tables from a source database into a target database. The trigger helpers run DROP or
 * CREATE TRIGGER statements through a caller-supplied command; they log failures and report them
 * as negative codes instead of throwing. RemoveSMSTrigger's return code can be passed to
 * CreateSMSTrigger, which uses it to choose which attachment triggers to recreate.
 * TransferAccount3Tables wraps the per-table copies in one target transaction, and each copy
 * clears its target table before inserting the source rows. The minIosVersion string decides which
 * tables are copied and which columns are used.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SQLite;

namespace BackupLibrary
{
    public partial class DBCloneTool
    {
        #region Sms Origin
        /// <summary>
        /// Drops the four attachment triggers in order and returns 0 or more on success. It returns
        /// -1 if the first drop failed (the second is then skipped), -2 if the second failed, or -3
        /// if the third failed. A later failure overwrites an earlier code: if the first and third
        /// drops both fail, the result is -3. A failure of the fourth drop is only logged. DROP
        /// TRIGGER has no IF EXISTS here, so a trigger that is already missing counts as a failure.
        /// </summary>
        private int RemoveSMSTrigger(SQLiteCommand targetCmd)
        {
            int rel = 0;
            //Remove the attachment triggers
            StringBuilder sb = new StringBuilder();
            sb.Append("DROP TRIGGER delete_attachment_files;");
            try
            {
                targetCmd.CommandText = sb.ToString();
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                rel = -1;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }

            // Only the first drop's result gates this step; the third and fourth drops below run
            // whatever happened before.
            if (rel >= 0)
            {
                StringBuilder sb2 = new StringBuilder();
                sb2.Append("DROP TRIGGER before_delete_attachment_files;");
                try
                {
                    targetCmd.CommandText = sb2.ToString();
                    rel = targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    rel = -2;
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }

            // The result of this ExecuteNonQuery is not stored, so on success rel keeps the value
            // from the earlier steps.
            StringBuilder sb3 = new StringBuilder();
            sb3.Append("DROP TRIGGER before_delete_on_attachment;");
            try
            {
                targetCmd.CommandText = sb3.ToString();
                targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                rel = -3;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }

            // A failure here changes no return code, so callers cannot tell it apart from success.
            StringBuilder sb4 = new StringBuilder();
            sb4.Append("DROP TRIGGER after_delete_on_attachment;");
            try
            {
                targetCmd.CommandText = sb4.ToString();
                targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }

            return rel;
        }
        /// <summary>
        /// Recreates the attachment triggers, using rel (such as the value RemoveSMSTrigger
        /// returns) to skip some of them. Each failure rewrites rel, which then gates the next
        /// steps. With rel = -1, the first two are skipped and the last two run. With rel = -3, the
        /// first two run and the last two are skipped. If the first create fails, rel becomes -2
        /// and the second is skipped. The method returns nothing, so its results reach only the
        /// log.
        /// </summary>
        private void CreateSMSTrigger(SQLiteCommand targetCmd, int rel)
        {
            // Skipped when the first drop failed, which suggests the trigger may still exist.
            if (rel != -1)
            {
                StringBuilder sb1 = new StringBuilder();
                sb1.Append("CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN ");
                // delete_attachment_path is not a built-in SQLite function; it is resolved when
                // the trigger fires, so a delete on attachment needs it available on that
                // connection.
                sb1.Append("SELECT delete_attachment_path(old.filename); END;");
                try
                {
                    targetCmd.CommandText = sb1.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    rel = -2;
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }
            // A -2 here comes either from the caller or from the create just above failing.
            if (rel != -1 && rel != -2)
            {
                StringBuilder sb6 = new StringBuilder();
                sb6.Append("CREATE TRIGGER before_delete_attachment_files BEFORE DELETE ON attachment BEGIN");
                sb6.Append("   SELECT before_delete_attachment_path(old.ROWID, old.guid); END;");
                try
                {
                    targetCmd.CommandText = sb6.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    rel = -3;
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }
            // Only -3 blocks this step, so it still runs after -1 or -2.
            if (rel != -3)
            {
                try
                {
                    StringBuilder sb7 = new StringBuilder();
                    sb7.Append("CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN");
                    sb7.Append("   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;");
                    targetCmd.CommandText = sb7.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    rel = -4;
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }
            // A -4 set by a failure of the create just above also skips this one.
            if (rel != -3 && rel != -4)
            {
                try
                {
                    StringBuilder sb8 = new StringBuilder();
                    sb8.Append("CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN");
                    sb8.Append("   SELECT delete_attachment_path(OLD.filename); END;");
                    targetCmd.CommandText = sb8.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    rel = -5;
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }
        }
        /// <summary>
        /// Drops the trigger when isRemove is true and creates it otherwise. It returns the
        /// ExecuteNonQuery result, or -1 after logging an exception.
        /// </summary>
        private int Clean_orphaned_attachments_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER clean_orphaned_attachments;");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                // After a message_attachment_join row is deleted, the trigger deletes the
                // attachment it pointed to, but only if no other join row still references it.
                // Example: attachment 5 is joined to messages 1 and 2. Deleting (1,5) leaves
                // (2,5), so the subquery yields 1 and the attachment is kept. Deleting (2,5) then
                // finds no row, the subquery is NULL, and attachment 5 is removed.
                sb.Append("CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN ");
                sb.Append("    DELETE FROM attachment ");
                sb.Append("        WHERE attachment.ROWID = old.attachment_id ");
                sb.Append("    AND ");
                // Deleting the attachment row here also fires any DELETE triggers on attachment,
                // such as the ones CreateSMSTrigger installs.
                sb.Append("        (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = sb.ToString();
            }
            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                rel = -1;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return rel;
        }
        /// <summary>
        /// Same drop-or-create and return rules as Clean_orphaned_attachments_Trigger, for the
        /// handle cleanup trigger.
        /// </summary>
        private int clean_orphaned_handles2_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER clean_orphaned_handles2;");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                // After a message is deleted, its handle row is removed only when no
                // chat_handle_join row and no remaining message still use that handle_id.
                sb.Append("CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN ");
                sb.Append("    DELETE FROM handle ");
                sb.Append("        WHERE handle.ROWID = old.handle_id ");
                sb.Append("    AND ");
                sb.Append("        (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL ");
                sb.Append("    AND ");
                // The trigger is AFTER DELETE, so the deleted message is already gone and does not
                // count in this subquery; only other messages keep the handle alive.
                sb.Append("        (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = sb.ToString();
            }
            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                rel = -1;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return rel;
        }
        /// <summary>
        /// Same drop-or-create and return rules as the other trigger helpers. Here the trigger
        /// keeps message.cache_has_attachments accurate when join rows are deleted.
        /// </summary>
        private int clear_message_has_attachments_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER clear_message_has_attachments;");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                // The flag is reset to 0 only when the deleted join row was the message's last
                // one. Example: message 7 with two attachments keeps 1 after one join row is
                // deleted, and drops to 0 after the second is deleted.
                sb.Append("CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN ");
                sb.Append("    UPDATE message ");
                sb.Append("      SET cache_has_attachments = 0 ");
                sb.Append("    WHERE ");
                sb.Append("      message.ROWID = old.message_id ");
                sb.Append("      AND ");
                sb.Append("      (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = sb.ToString();
            }
            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                rel = -1;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return rel;
        }
        /// <summary>
        /// Manages set_message_has_attachments, the insert-side counterpart of
        /// clear_message_has_attachments; together they keep cache_has_attachments in step with
        /// message_attachment_join.
        /// </summary>
        private int clear_set_message_has_attachments_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int rel = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER set_message_has_attachments;");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                // Every insert sets the flag to 1 unconditionally, because a new join row always
                // means the message has at least one attachment.
                sb.Append("CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN ");
                sb.Append("    UPDATE message ");
                sb.Append("      SET cache_has_attachments = 1 ");
                sb.Append("    WHERE ");
                sb.Append("      message.ROWID = new.message_id; END;");
                targetCmd.CommandText = sb.ToString();
            }
            try
            {
                rel = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                rel = -1;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return rel;
        }

        #endregion

        #region account3.sqlite 1:ZDATACLASS 2:ZACCOUNTTYPE 3:ZACCOUNTPROPERTY 4:Other 5:ZAUTHORIZATION,ZGRANT
        /// <summary>
        /// Copies the account tables in one transaction on targetConn. Rows are committed only if
        /// every table copy succeeds; on any exception the whole copy is rolled back and the
        /// exception is rethrown to the caller.
        /// </summary>
        private void TransferAccount3Tables(SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer account3 DB");            
            // The source side is read outside any transaction; only the target writes are grouped.
            using (SQLiteTransaction trans = targetConn.BeginTransaction())
            {                
                try
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                        {
                            try
                            {
                                #region
                                // Tables are copied in this fixed order, and each call reuses the
                                // same two command objects, resetting CommandText and adding its
                                // own parameters.
                                TransferAccounts3ZDATACLASSTable(sourceCmd, targetCmd, minIosVersion);

                                TransferAccounts3ZACCOUNTTYPETable(sourceCmd, targetCmd, minIosVersion);

                                TransferZACCESSOPTIONSKEYTable(sourceCmd, targetCmd, minIosVersion);

                                TransferAccounts3Z_METADATATable(sourceCmd, targetCmd, minIosVersion);

                                TransferAccounts3Z_PRIMARYKEYTable(sourceCmd, targetCmd, minIosVersion);

                                TrnasferAccounts3ZACCOUNTTable(sourceCmd, targetCmd, minIosVersion);

                                // Only the exact strings "7", "8" and "9" enable these copies.
                                // "6", or any other value such as "10" or "7.1", skips
                                // ZACCOUNTPROPERTY and the Z_ join tables below.
                                if (minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9")
                                {
                                    TransferZACCOUNTPROPERTYTable(sourceCmd, targetCmd, minIosVersion);
                                }

                                TransferAccounts3ZAUTHORIZATIONTable(sourceCmd, targetCmd, minIosVersion);

                                // These Z_-prefixed tables are copied only for "7", "8" or "9",
                                // matching the comment that they exist from 7 on.
                                if (minIosVersion == "7" || minIosVersion == "8" || minIosVersion == "9")
                                {
                                    //Created after 7
                                    TransferZ_1OWNINGACCOUNTTYPESTable(sourceCmd, targetCmd, minIosVersion);

                                    TransferZ_2ENABLEDDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);

                                    TransferZ_2PROVISIONEDDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);

                                    TransferZ_4SUPPORTEDDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);

                                    TransferZ_4SYNCABLEDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);
                                }
                                #endregion                       
                            }
                            catch (Exception ex)
                            {
                                // The inner handler logs the full exception text, then rethrows so
                                // the outer handler can roll back.
                                ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
                                throw;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Rolling back here undoes every table copied so far; the rethrow then stops
                    // the clone at this step.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("----error----:Clone accounts error:" + e.StackTrace.ToString()+e.Message);
                    trans.Rollback();
                    throw;
                }

                // Reached only when no exception escaped, so a partial account copy is never
                // committed.
                trans.Commit();
            }
        }

        /// <summary>
        /// Replaces ZDATACLASS in the target with the source rows, copying the four columns
        /// unchanged, DBNull values included.
        /// </summary>
        private void TransferAccounts3ZDATACLASSTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            string sourceCommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZNAME FROM ZDATACLASS;";
            string targetCommandText = @"Insert into ZDATACLASS(Z_PK, Z_ENT,Z_OPT,ZNAME)
                                    values(@Z_PK, @Z_ENT ,@Z_OPT,@ZNAME)";
            //ClearTable
            ClearTable(targetCmd, "ZDATACLASS");
            // CommandText is assigned after ClearTable, which is handed the same target command,
            // so the insert text is in place when rows are copied.
            sourceCmd.CommandText = sourceCommandText;
            targetCmd.CommandText = targetCommandText;

            // Opens a transaction of its own on the target connection and commits it after the
            // last row has been inserted.
            using (SQLiteTransaction trans = targetCmd.Connection.BeginTransaction())
            {
                //Fill the data
                using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", sourceReader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", sourceReader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZNAME", sourceReader["ZNAME"]);

                        targetCmd.ExecuteNonQuery();
                    }
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Replaces ZAUTHORIZATION with the source rows, one insert per row. Unlike ZDATACLASS, it
        /// opens no transaction of its own and relies on the caller's.
        /// </summary>
        private void TransferAccounts3ZAUTHORIZATIONTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            string sourceCommandText = @"SELECT Z_PK, Z_ENT, Z_OPT, ZACCOUNTTYPE, ZBUNDLEID, ZGRANTEDPERMISSIONS, ZOPTIONS FROM ZAUTHORIZATION;";
            string targetCommandText = @"Insert into ZAUTHORIZATION(Z_PK, Z_ENT, Z_OPT, ZACCOUNTTYPE, ZBUNDLEID, ZGRANTEDPERMISSIONS, ZOPTIONS )
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZACCOUNTTYPE, @ZBUNDLEID, @ZGRANTEDPERMISSIONS, @ZOPTIONS)";
            //ClearTable
            ClearTable(targetCmd, "ZAUTHORIZATION");
            sourceCmd.CommandText = sourceCommandText;
            targetCmd.CommandText = targetCommandText;
            //Fill the data
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_PK", sourceReader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", sourceReader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPE", sourceReader["ZACCOUNTTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZBUNDLEID", sourceReader["ZBUNDLEID"]);
                    targetCmd.Parameters.AddWithValue("@ZGRANTEDPERMISSIONS", sourceReader["ZGRANTEDPERMISSIONS"]);
                    targetCmd.Parameters.AddWithValue("@ZOPTIONS", sourceReader["ZOPTIONS"]);

                    targetCmd.ExecuteNonQuery();
                }
            }
            
        }

        /// <summary>
        /// Copies ZACCOUNTTYPE using one of two column sets. The iOS 8/9 set adds
        /// ZENCRYPTACCOUNTPROPERTIES and ZOWNINGBUNDLEID to the iOS 7 columns.
        /// </summary>
        private void TransferAccounts3ZACCOUNTTYPETable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            string ios801CommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZENCRYPTACCOUNTPROPERTIES, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER, ZOWNINGBUNDLEID FROM ZACCOUNTTYPE;";
            string ios801InsertCommandText = @"Insert into ZACCOUNTTYPE(Z_PK, Z_ENT, Z_OPT, ZENCRYPTACCOUNTPROPERTIES, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER, ZOWNINGBUNDLEID)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZENCRYPTACCOUNTPROPERTIES, @ZSUPPORTSAUTHENTICATION, @ZSUPPORTSMULTIPLEACCOUNTS, @ZVISIBILITY, @ZACCOUNTTYPEDESCRIPTION, @ZCREDENTIALPROTECTIONPOLICY, @ZCREDENTIALTYPE, @ZIDENTIFIER, @ZOWNINGBUNDLEID)";
            string ios7CommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER FROM ZACCOUNTTYPE;";
            string ios7InsertCommandText = @"Insert into ZACCOUNTTYPE(Z_PK, Z_ENT, Z_OPT, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZSUPPORTSAUTHENTICATION, @ZSUPPORTSMULTIPLEACCOUNTS, @ZVISIBILITY, @ZACCOUNTTYPEDESCRIPTION, @ZCREDENTIALPROTECTIONPOLICY, @ZCREDENTIALTYPE, @ZIDENTIFIER)";
            // The defaults are the iOS 7 statements, so "6" uses the same column list as "7".
            string sourceCommandText = ios7CommandText;
            string targetCommandText = ios7InsertCommandText;
            //ClearTable
            ClearTable(targetCmd, "ZACCOUNTTYPE");
            // Only "6", "7", "8" and "9" assign CommandText here; for any other value the commands
            // keep whatever text they already held.
            if (minIosVersion == "6")
            {
                sourceCmd.CommandText = sourceCommandText;
                targetCmd.CommandText = targetCommandText;
            }
            if (minIosVersion == "7")
            {
                sourceCmd.CommandText = ios7CommandText;
                targetCmd.CommandText = ios7InsertCommandText;
            }
            // "8" and "9" select the wider statements that read and insert the two extra columns.
            if (minIosVersion == "8" || minIosVersion == "9")
            {
                sourceCmd.CommandText = ios801CommandText;
                targetCmd.CommandText = ios801InsertCommandText;
            }
            //Fill the data
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_PK", sourceReader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", sourceReader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZSUPPORTSAUTHENTICATION", sourceReader["ZSUPPORTSAUTHENTICATION"]);
                    targetCmd.Parameters.AddWithValue("@ZSUPPORTSMULTIPLEACCOUNTS", sourceReader["ZSUPPORTSMULTIPLEACCOUNTS"]);
                    targetCmd.Parameters.AddWithValue("@ZVISIBILITY", sourceReader["ZVISIBILITY"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPEDESCRIPTION", sourceReader["ZACCOUNTTYPEDESCRIPTION"]);
                    targetCmd.Parameters.AddWithValue("@ZCREDENTIALPROTECTIONPOLICY", sourceReader["ZCREDENTIALPROTECTIONPOLICY"]);
                    targetCmd.Parameters.AddWithValue("@ZCREDENTIALTYPE", sourceReader["ZCREDENTIALTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", sourceReader["ZIDENTIFIER"]);                    
                    // The extra parameters depend on tIOSVersion, not on minIosVersion. For
                    // example, "8.1" compares as at least 8.0 and binds them, while "7.1.2" does
                    // not. new Version throws on a string without a dot such as "8", so
                    // tIOSVersion must be in major.minor form.
                    if (new Version(tIOSVersion) >= new Version("8.0")) 
                    {
                        targetCmd.Parameters.AddWithValue("@ZENCRYPTACCOUNTPROPERTIES", sourceReader["ZENCRYPTACCOUNTPROPERTIES"]);
                        targetCmd.Parameters.AddWithValue("@ZOWNINGBUNDLEID", sourceReader["ZOWNINGBUNDLEID"]);
                    }

                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces ZACCOUNTPROPERTY with the source rows, copying owner, key and value as read.
        /// TransferAccount3Tables calls it only for "7", "8" or "9".
        /// </summary>
        private void TransferZACCOUNTPROPERTYTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            // Z_PK is copied explicitly, so target primary keys match the source and rows that
            // reference them by key stay consistent.
            string sourceCommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZOWNER, ZKEY, ZVALUE FROM ZACCOUNTPROPERTY;";
            string targetCommandText = @"Insert into ZACCOUNTPROPERTY(Z_PK, Z_ENT,Z_OPT, ZOWNER, ZKEY, ZVALUE )
                                    values(@Z_PK, @Z_ENT ,@Z_OPT,@ZOWNER,@ZKEY, @ZVALUE )";
            //ClearTable
            ClearTable(targetCmd, "ZACCOUNTPROPERTY");
            sourceCmd.CommandText = sourceCommandText;
            targetCmd.CommandText = targetCommandText;
            
            //Fill the data
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_PK", sourceReader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", sourceReader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZOWNER", sourceReader["ZOWNER"]);
                    targetCmd.Parameters.AddWithValue("@ZKEY", sourceReader["ZKEY"]);
                    targetCmd.Parameters.AddWithValue("@ZVALUE", sourceReader["ZVALUE"]);

                    targetCmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
