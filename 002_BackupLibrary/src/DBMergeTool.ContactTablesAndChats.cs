/*
 * Merges contact and message data from one SQLite backup database into another through pairs of
 * commands: the source command only reads, and the target command both reads and writes. The value
 * tables are matched by text and return maps from source rowid to target rowid.
 * CompireContactValue finds an existing target contact by phone number in the shared static
 * targetPhoneNumDic. The full-text methods take an isNew flag and a target row id, and either copy
 * a whole row or extend only the phone column. Contact images are copied between separate image
 * databases inside one target transaction, chats are matched or inserted with a column set chosen
 * by the minimum iOS version string, and a byte parser splits an attachment blob into labelled
 * segments. Every method overwrites CommandText on the commands it is given, so calls that share a
 * command pair must run one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.SysLog;
using System.Data.SQLite;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// 比较是否相同的联系人信息
        /// </summary>
        /// <param name="sourcePhoneNum"></param>
        /// <param name="targetCmd"></param>
        /// <returns>true代表有相同的数据，rowId为该联系人所在行；false代表没有相同值</returns>
        private static bool CompireContactValue(string sourcePhoneNum, SQLiteCommand targetCmd, string minIOSVersion, out int rowId)
        {
            // rowId stays -1 whenever no match is found, so callers must check the returned bool
            // before using it.
            rowId = -1;

            bool find = false;
            // targetPhoneNumDic is shared static state keyed by target row id. The first entry in
            // enumeration order whose normalized number matches wins, and a later entry with the
            // same number is never reported.
            foreach (var item in targetPhoneNumDic)
            {
                // Both sides are normalized the same way: '-', '(' and ')' become spaces and only
                // the ends are trimmed, so inner spacing must line up. For example "(555)123-4567"
                // becomes "555 123 4567" and matches "555 123 4567", but not "5551234567". A null
                // sourcePhoneNum throws NullReferenceException here.
                if(item.Value.Replace('-',' ').Replace('(',' ').Replace(')',' ').Trim()==sourcePhoneNum.Replace('-', ' ').Replace('(', ' ').Replace(')',' ').Trim())
                {
                    find = true;
                    rowId = item.Key;
                    break;
                }
            }
            return find;
        }

        #region 通讯录合并
        /// <summary>
        /// 插入ABMultiValueEntryKey表数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private static Dictionary<int, int> InsertABMutiValueEntryKeyTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // The whole source table is buffered before the target is touched. Rowid is unique, so
            // Add never meets a duplicate key.
            Dictionary<int, string> sourceID_value = new Dictionary<int, string>();
            // Result map from source rowid to target rowid. A source value already present in the
            // target maps to the existing target row instead of creating a second one.
            Dictionary<int, int> sourceID_targetID = new Dictionary<int, int>();

            sourceCmd.CommandText = "select rowid,value from ABMultiValueEntryKey";
            using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    sourceID_value.Add(Convert.ToInt32(rdr["rowid"]), rdr["value"].ToString());
                }
            }
            object objID;
            object resuObj;
            foreach (var item in sourceID_value)
            {
                // Exact text match on value. ExecuteScalar returns the first matching rowid, or
                // null when no row matches.
                targetCmd.CommandText = "select rowid from ABMultiValueEntryKey where value=@value";
                targetCmd.Parameters.AddWithValue("@value", item.Value);
                objID = targetCmd.ExecuteScalar();
                if (objID != null)
                {
                    sourceID_targetID.Add(item.Key, Convert.ToInt32(objID));
                }
                else { 
                    // No match, so the value is inserted and then selected again by value to
                    // obtain the rowid SQLite assigned to it.
                    targetCmd.CommandText = "insert into ABMultiValueEntryKey(value)values(@value)";
                    targetCmd.Parameters.AddWithValue("@value", item.Value);
                    targetCmd.ExecuteNonQuery();

                    targetCmd.CommandText = "select rowid from ABMultiValueEntryKey where value=@value";
                    targetCmd.Parameters.AddWithValue("@value", item.Value);
                    resuObj = targetCmd.ExecuteScalar();
                    // If the re-select still finds nothing, the source id is left out of the map,
                    // so callers must allow for missing keys.
                    if (resuObj != null)
                    {
                        sourceID_targetID.Add(item.Key, Convert.ToInt32(resuObj));
                    }
                }
              
            }

            // Example: source rows {1:"A", 2:"B"} against a target that holds "A" at rowid 5 give
            // {1:5, 2:rowid of the newly inserted "B"}.
            return sourceID_targetID;
        }

        /// <summary>
        /// 插入ABMultiValueLable表数据(该表为联系人对应的label信息)
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private static Dictionary<int, int> InsertABMutiValueLableTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Same lookup-or-insert scheme as the entry key table, applied to ABMultiValueLabel.
            // The two returned maps refer to different tables and must not be mixed up.
            Dictionary<int, string> sourceID_value = new Dictionary<int, string>();
            Dictionary<int, int> sourceID_targetID = new Dictionary<int, int>();

            sourceCmd.CommandText = "select rowid,value from ABMultiValueLabel";
            using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    sourceID_value.Add(Convert.ToInt32(rdr["rowid"]), rdr["value"].ToString());
                }
            }
            object objID;
            object resuObj;
            foreach (var item in sourceID_value)
            {
                // A label text that already exists in the target is reused rather than inserted
                // again.
                targetCmd.CommandText = "select rowid from ABMultiValueLabel where value=@value";
                targetCmd.Parameters.AddWithValue("@value", item.Value);
                objID = targetCmd.ExecuteScalar();
                if (objID != null)
                {
                    sourceID_targetID.Add(item.Key, Convert.ToInt32(objID));
                }
                else
                {
                    targetCmd.CommandText = "insert into ABMultiValueLabel(value)values(@value)";
                    targetCmd.Parameters.AddWithValue("@value", item.Value);
                    targetCmd.ExecuteNonQuery();

                    targetCmd.CommandText = "select rowid from ABMultiValueLabel where value=@value";
                    targetCmd.Parameters.AddWithValue("@value", item.Value);
                    resuObj = targetCmd.ExecuteScalar();
                    // The source id is omitted from the map if the inserted label cannot be found
                    // again.
                    if (resuObj != null)
                    {
                        sourceID_targetID.Add(item.Key, Convert.ToInt32(resuObj));
                    }
                }

            }

            return sourceID_targetID;
        }

        /// <summary>
        /// 转移全文检索(概要)表的数据
        /// </summary>
        /// <param name="contactid"></param>
        /// <param name="targetCmd"></param>
        /// <param name="isNew"></param>
        /// <param name="sourceCmd"></param>
        private static void TransferABPersonFullTextSearch_docsizeTable(int contactid, int targetRowid, bool isNew, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            // Only new contacts get a docsize row. For an existing contact nothing is written, and
            // the target's own row stays as it is.
            if (isNew)
            {
                sourceCmd.CommandText = "SELECT docid, size FROM ABPersonFullTextSearch_docsize where docid=@docid";
                targetCmd.CommandText = "insert into ABPersonFullTextSearch_docsize(docid, size) values(@docid, @size )";

                // Rows are read by the source docid but written under targetRowid, which re-keys
                // the entry to the target contact.
                sourceCmd.Parameters.AddWithValue("@docid", contactid);

                // Failures are logged and swallowed, so an error here does not stop the merge, and
                // any rows inserted before the failure remain.
                try
                {
                    using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            targetCmd.Parameters.AddWithValue("@docid", targetRowid);
                            targetCmd.Parameters.AddWithValue("@size", rdr["size"]);
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    LogMessager.WriteInfo(string.Format("Insert ABPersonFullTextSearch_docsize is Failed!Stack:{0},Message:{1}", e.StackTrace, e.Message));
                }

            }
        }
        /// <summary>
        /// 转移全文检索(详细)表的数据
        /// </summary>
        /// <param name="contactid"></param>
        /// <param name="targetCmd"></param>
        /// <param name="isNew"></param>
        /// <param name="sourceCmd"></param>
        private static void TransferABPersonFullTextSearch_ContentTable(int contactid, int targetRowid, bool isNew, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            // A new contact gets its whole full-text row copied. An existing contact only has its
            // phone column extended. Unlike the docsize transfer, errors here are not caught and
            // reach the caller.
            if (isNew)
            {
                // All 24 columns are read and rebound one to one, so adding a column means
                // changing the select, the insert column list, the values list and the bindings
                // together.
                sourceCmd.CommandText = "SELECT docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date FROM ABPersonFullTextSearch_content where docid=@docid";
                targetCmd.CommandText = @"insert into ABPersonFullTextSearch_content(docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date)
                                        values(@docid, @c0First, @c1Last, @c2Middle, @c3FirstPhonetic, @c4MiddlePhonetic, @c5LastPhonetic, 
                                        @c6Organization, @c7Department, @c8Note, @c9Birthday, @c10JobTitle, @c11Nickname, @c12Prefix, @c13Suffix, @c14DisplayName, @c15Phone, @c16Email, 
                                        @c17Address, @c18SocialProfile, @c19URL, @c20RelatedNames, @c21IM, @c22Date)";

                sourceCmd.Parameters.AddWithValue("@docid", contactid);

                using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // docid is replaced by targetRowid so the row points at the target
                        // contact. Every other column is copied exactly as read.
                        targetCmd.Parameters.AddWithValue("@docid", targetRowid);
                        targetCmd.Parameters.AddWithValue("@c0First", rdr["c0First"]);
                        targetCmd.Parameters.AddWithValue("@c1Last", rdr["c1Last"]);
                        targetCmd.Parameters.AddWithValue("@c2Middle", rdr["c2Middle"]);
                        targetCmd.Parameters.AddWithValue("@c3FirstPhonetic", rdr["c3FirstPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@c4MiddlePhonetic", rdr["c4MiddlePhonetic"]);
                        targetCmd.Parameters.AddWithValue("@c5LastPhonetic", rdr["c5LastPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@c6Organization", rdr["c6Organization"]);
                        targetCmd.Parameters.AddWithValue("@c7Department", rdr["c7Department"]);
                        targetCmd.Parameters.AddWithValue("@c8Note", rdr["c8Note"]);
                        targetCmd.Parameters.AddWithValue("@c9Birthday", rdr["c9Birthday"]);
                        targetCmd.Parameters.AddWithValue("@c10JobTitle", rdr["c10JobTitle"]);
                        targetCmd.Parameters.AddWithValue("@c11Nickname", rdr["c11Nickname"]);
                        targetCmd.Parameters.AddWithValue("@c12Prefix", rdr["c12Prefix"]);
                        targetCmd.Parameters.AddWithValue("@c13Suffix", rdr["c13Suffix"]);
                        targetCmd.Parameters.AddWithValue("@c14DisplayName", rdr["c14DisplayName"]);
                        targetCmd.Parameters.AddWithValue("@c15Phone", rdr["c15Phone"]);
                        targetCmd.Parameters.AddWithValue("@c16Email", rdr["c16Email"]);
                        targetCmd.Parameters.AddWithValue("@c17Address", rdr["c17Address"]);
                        targetCmd.Parameters.AddWithValue("@c18SocialProfile", rdr["c18SocialProfile"]);
                        targetCmd.Parameters.AddWithValue("@c19URL", rdr["c19URL"]);
                        targetCmd.Parameters.AddWithValue("@c20RelatedNames", rdr["c20RelatedNames"]);
                        targetCmd.Parameters.AddWithValue("@c21IM", rdr["c21IM"]);
                        targetCmd.Parameters.AddWithValue("@c22Date", rdr["c22Date"]);

                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
            else
            {
                // For an existing contact, the target's current phone text is read first. If
                // several rows share the docid, the last one read wins; if there are none,
                // targetPhone keeps its initial value.
                targetCmd.CommandText = "SELECT c15Phone from ABPersonFullTextSearch_content where docid=@docid";
                targetCmd.Parameters.AddWithValue("@docid", targetRowid);

                string targetPhone = "";
                using (SQLiteDataReader rdr = targetCmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        targetPhone = rdr["c15Phone"].ToString();
                    }
                }

                sourceCmd.CommandText = "SELECT docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date FROM ABPersonFullTextSearch_content where docid=@docid";
                // Only c15Phone is updated, although the source select reads every column.
                targetCmd.CommandText = "update ABPersonFullTextSearch_content set c15Phone=@c15Phone where docid=@docid";

                sourceCmd.Parameters.AddWithValue("@docid", contactid);
                targetCmd.Parameters.AddWithValue("@docid", targetRowid);
                using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // The source phone text is appended with no separator. For example, target
                        // "555-1234" plus source "555-9876" gives "555-1234555-9876". Each source
                        // row is appended to the same original targetPhone, so with several rows
                        // the last update wins.
                        targetCmd.Parameters.AddWithValue("@c15Phone", targetPhone + rdr["c15Phone"].ToString());
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }

        }

        /// <summary>
        /// 转移ABPhoneLastFour表数据
        /// </summary>
        /// <param name="multivalueid"></param>
        /// <param name="lastFour"></param>
        /// <param name="targetCmd"></param>
        private static void TransferABPhoneLastFour(int multivalueid, string lastFour, SQLiteCommand targetCmd)
        {
            // Inserts one row with no check for an existing one, so two calls with the same
            // arguments write two rows. multivalueid is written as given, with no mapping done
            // here.
            targetCmd.CommandText = "insert into ABPhoneLastFour(multivalue_id, value) values(@multivalue_id, @value)";
            targetCmd.Parameters.AddWithValue("@multivalue_id", multivalueid);
            targetCmd.Parameters.AddWithValue("@value", lastFour);
            targetCmd.ExecuteNonQuery();
        }
        #endregion

        #region 图片缓存处理
        /// <summary>
        /// 合并联系人话头文件
        /// </summary>
        /// <param name="contactIDDict">key:源文件ID；value:目标文件ID</param>
        /// <param name="sourceBackupPath"></param>
        /// <param name="targetBackupPath"></param>
        /// <param name="minIosVersion"></param>
        private static void MergeContactHeaders(Dictionary<int, int> contactIDDict, string sourceBackupPath, string targetBackupPath, string minIosVersion)
        {
            // Both image databases use the same file name, each under its own backup path.
            string sourceFile = Path.Combine(sourceBackupPath, CONTACT_HEADER_DB_NAME);
            string targetFile = Path.Combine(targetBackupPath, CONTACT_HEADER_DB_NAME);

            // Version=3 selects the SQLite 3 format in the System.Data.SQLite connection string.
            string sourceConnString = "Data Source=" + sourceFile + ";Version=3;";
            string targetConnString = "Data Source=" + targetFile + ";Version=3;";

            // Source and target are separate connections, and nothing is written through the
            // source one.
            using (SQLiteConnection sourceConn = new SQLiteConnection(sourceConnString))
            {
                sourceConn.Open();
                using (SQLiteConnection targetConn = new SQLiteConnection(targetConnString))
                {
                    targetConn.Open();

                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                        {
                            //开始启动事务
                            using (SQLiteTransaction tran = targetCmd.Connection.BeginTransaction())
                            {
                                //联系人头像大图
                                MergeABFullSizeImageTable(sourceCmd, targetCmd, contactIDDict);
                                //联系人头像小图
                                MergeABThumbnailImage(sourceCmd, targetCmd, contactIDDict);

                                tran.Commit();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 合并ABThumbnailImage联系人头像小图
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void MergeABThumbnailImage(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> contactIDDict)
        {
            // Snapshot of the record ids that already have a thumbnail in the target, taken once
            // before any insert. Rows whose record_id cannot be converted to int are skipped
            // without logging.
            List<int> targetContactIDlist = new List<int>();
            targetCmd.CommandText = "SELECT record_id FROM ABThumbnailImage";
            using (SQLiteDataReader rdr = targetCmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    try
                    {
                        int tempID = Convert.ToInt32(rdr["record_id"]);
                        targetContactIDlist.Add(tempID);
                    }
                    catch (Exception)
                    { }
                }
            }

            // contactIDDict maps a source contact id (Key) to a target contact id (Value). Each
            // source thumbnail is copied under the target id unless the target already had one.
            foreach (var item in contactIDDict)
            {
                sourceCmd.CommandText = "SELECT ROWID, record_id, format, derived_from_format, data FROM ABThumbnailImage where record_id=@record_id;";
                sourceCmd.Parameters.AddWithValue("@record_id", item.Key);

                try
                {
                    using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The check uses the snapshot, which is not updated after an insert,
                            // so several source rows for one contact are all inserted.
                            // List.Contains scans the whole list for every row.
                            if (!targetContactIDlist.Contains(item.Value))
                            {
                                // ROWID is read but not inserted, so the target assigns its own.
                                targetCmd.CommandText= @"insert into ABThumbnailImage( record_id, format, derived_from_format, data ) 
                                                values( @record_id, @format, @derived_from_format, @data )";

                                targetCmd.Parameters.AddWithValue("@record_id", item.Value);
                                targetCmd.Parameters.AddWithValue("@format", rdr["format"]);
                                targetCmd.Parameters.AddWithValue("@derived_from_format", rdr["derived_from_format"]);
                                targetCmd.Parameters.AddWithValue("@data", rdr["data"]);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error on one contact is logged and the loop moves on to the next, so
                    // earlier inserts stay in the transaction.
                    LogMessager.WriteInfo(string.Format("Error:{0}", e.ToString()));
                }
            }
        }
        /// <summary>
        /// 合并ABFullSizeImage联系人头像大图
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private static void MergeABFullSizeImageTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> contactIDDict)
        {
            // Same snapshot-and-copy scheme as the thumbnail merge, here for ABFullSizeImage.
            // Record ids that cannot be converted are logged instead of being skipped silently.
            List<int> targetContactIDlist = new List<int>();
            targetCmd.CommandText = "SELECT record_id FROM ABFullSizeImage";
            using (SQLiteDataReader rdr = targetCmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    try
                    {
                        int tempID = Convert.ToInt32(rdr["record_id"]);
                        targetContactIDlist.Add(tempID);
                    }
                    catch (Exception e)
                    {
                        LogMessager.WriteInfo(string.Format("Error:{0}", e.ToString()));
                    }
                }
            }
            
            foreach (var item in contactIDDict)
            {
                // Crop values and image data are copied unchanged. Only record_id is remapped to
                // the target contact id.
                sourceCmd.CommandText = "SELECT ROWID, record_id, crop_x, crop_y, crop_width, data FROM ABFullSizeImage where record_id=@record_id;";
                sourceCmd.Parameters.AddWithValue("@record_id", item.Key);

                try
                {
                    using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            if (!targetContactIDlist.Contains(item.Value))
                            {
                                targetCmd.CommandText = @"insert into ABFullSizeImage( record_id, crop_x, crop_y, crop_width, data) 
                                                values( @record_id, @crop_x, @crop_y, @crop_width, @data)";

                                targetCmd.Parameters.AddWithValue("@record_id", item.Value);
                                targetCmd.Parameters.AddWithValue("@crop_x", rdr["crop_x"]);
                                targetCmd.Parameters.AddWithValue("@crop_y", rdr["crop_y"]);
                                targetCmd.Parameters.AddWithValue("@crop_width", rdr["crop_width"]);
                                targetCmd.Parameters.AddWithValue("@data", rdr["data"]);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogMessager.WriteInfo(string.Format("Error:{0}", e.ToString()));
                }
            }
        }
        #endregion

       
        /// <summary>
        /// 分析附件数据(主要从头文件里面找出附件)
        /// </summary>
        /// <param name="attchmentObj"></param>
        /// <returns></returns>
        private static Dictionary<string, object> AnalyzeAttachmentInfoData(object attchmentObj)
        {
            Dictionary<string, object> attchDict = new Dictionary<string, object>();
            // The argument must be a byte[], or the cast throws InvalidCastException. It must also
            // hold at least 67 bytes, because index 66 is read straight away.
            byte[] serialiData = (byte[])attchmentObj;
            byte[] mediaSup = new byte[] { serialiData[66] };
            string strMediaSup = System.Text.Encoding.ASCII.GetString(mediaSup);

            byte[] headData = null;
            int attchmentStart = 0;
            // The byte at index 66 sets the header length: the first 66 bytes when it is '$',
            // otherwise the first 103.
            if (strMediaSup == "$")
            {
                attchmentStart = 66;
                headData = new byte[66];
            }
            else
            {
                attchmentStart = 103;
                headData = new byte[103];
            }

            int count = 0;
            // Copies the header bytes. count then holds the offset where the first 38-byte ID
            // block starts and serves as the read position for the rest of the method.
            for (; count != attchmentStart; count++)
            {
                headData[count] = serialiData[count];
            }
            //头文件
            attchDict.Add("head", headData);

            string LastTempKey = "";
            // After the header the blob is read as repeated blocks: 38 ID bytes, then either one
            // final byte when exactly one byte is left, or 4 spacer bytes followed by another ID
            // block. A blob that parses therefore has length header + 38k + 4(k-1) + 1; with a
            // 66-byte header and two IDs that is 66+38+4+38+1 = 147. Any other length runs past
            // the end and throws IndexOutOfRangeException.
            while (true)
            {
                //attchment id
                byte[] mediaIDData = new byte[38];
                for (int i = 0; i != 38; i++)
                {
                    mediaIDData[i] = serialiData[count];
                    count++;
                }
                // ASCII decoding turns any byte above 127 into '?', so those characters and every
                // '$' are removed from the key. The raw 38 bytes are stored as the value.
                string mediaIDKey = System.Text.Encoding.ASCII.GetString(mediaIDData);
                if (!string.IsNullOrEmpty(mediaIDKey))
                {
                    mediaIDKey = mediaIDKey.Replace("$", "").Replace("?", "");
                    // Add throws ArgumentException if two blocks produce the same key, or if a key
                    // equals "head" or "f".
                    attchDict.Add(mediaIDKey, mediaIDData);
                    LastTempKey = mediaIDKey;
                }
                // Stops when exactly one unread byte remains. With the 66-byte header and one ID
                // block, count is 104 after the block, so a 105-byte input ends here.
                if (count == serialiData.Length - 1)
                {
                    //最后一个数据节，只有f标记
                    byte[] mediaFData = new byte[1];
                    mediaFData[0] = serialiData[count];
                    attchDict.Add("f", mediaFData);
                    //读取结束
                }
                else
                {
                    byte[] mediaSpaceData = new byte[4];
                    for (int i = 0; i != 4; i++)
                    {
                        mediaSpaceData[i] = serialiData[count];
                        count++;
                    }
                    // Each spacer is stored under "spac-" plus the key of the ID block just before
                    // it, which pairs every spacer with its ID.
                    attchDict.Add("spac-" + LastTempKey, mediaSpaceData);
                    continue;
                }
                break;
            }
            // Result keys are "head", one key per ID block, "spac-" keys between blocks and "f"
            // for the final byte.
            return attchDict;
        }

        /// <summary>
        /// 插入chat表记录
        /// </summary>
        /// <param name="sourceChartId">源文件要插入的chat表中的ID</param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private static int InsertChartRecords(int sourceChartId, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIOSVersion)
        {
            // Stays 0 when the source has no chat with ROWID sourceChartId, so a return of 0 means
            // nothing was found or inserted.
            int returnId = 0;
            //先查询chat_identifier是否已经存在，如果存在就不必插入了
            string chatText8 = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name,group_id \r\n" +
                                      "                                      FROM chat where ROWID=@ROWID";

            string chatText7 = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name \r\n" +
                                      "                                      FROM chat where ROWID=@ROWID";

            string chatText6 = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle  \r\n" +
                                      "                                      FROM chat where ROWID=@ROWID";

            // minIOSVersion sets the columns: "8" and "9" include display_name and group_id, "7"
            // includes display_name only, and "6" includes neither. The insert text below is
            // chosen by the same rule, so every bound parameter has a matching column.
            if (minIOSVersion == "8" || minIOSVersion == "9")
            {
                sourceCmd.CommandText = chatText8;
            }
            if (minIOSVersion == "7")
            {
                sourceCmd.CommandText = chatText7;
            }
            if (minIOSVersion == "6")
            {
                sourceCmd.CommandText = chatText6;
            }

            sourceCmd.Parameters.AddWithValue("@ROWID", sourceChartId);
            string insertChatText8 = "insert into chat( guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name,group_id) \r\n" +
                                                    "                                                    values(@guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle, @display_name,@group_id)";

            string insertChatText7 = "insert into chat( guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name) \r\n" +
                                                    "                                                    values(@guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle, @display_name)";

            string insertChatText6 = "insert into chat( guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle) \r\n" +
                                                    "                                                    values(@guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle)";

            //获取源数据
            using (SQLiteDataReader rdr = sourceCmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // A chat counts as existing when both chat_identifier and service_name match.
                    // A NULL in either one never equals anything in SQL, so such a chat is always
                    // inserted as a new row.
                    targetCmd.CommandText = "select ROWID from chat where chat_identifier=@chat_identifier and service_name=@service_name";
                    targetCmd.Parameters.AddWithValue("@chat_identifier", rdr["chat_identifier"]);
                    targetCmd.Parameters.AddWithValue("@service_name", rdr["service_name"]);
                    object resultObj = targetCmd.ExecuteScalar();

                    if (resultObj == null)
                    {
                        if (minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.CommandText = insertChatText8;
                        }
                        if (minIOSVersion == "7")
                        {
                            targetCmd.CommandText = insertChatText7;
                        }
                        if (minIOSVersion == "6")
                        {
                            targetCmd.CommandText = insertChatText6;
                        }

                        // The source ROWID is not copied, and the target assigns its own. guid and
                        // the other columns are copied unchanged.
                        targetCmd.Parameters.AddWithValue("@guid", rdr["guid"]);
                        targetCmd.Parameters.AddWithValue("@style", rdr["style"]);
                        targetCmd.Parameters.AddWithValue("@state", rdr["state"]);
                        targetCmd.Parameters.AddWithValue("@account_id", rdr["account_id"]);
                        targetCmd.Parameters.AddWithValue("@properties", rdr["properties"]);
                        targetCmd.Parameters.AddWithValue("@chat_identifier", rdr["chat_identifier"]);
                        targetCmd.Parameters.AddWithValue("@service_name", rdr["service_name"]);
                        targetCmd.Parameters.AddWithValue("@room_name", rdr["room_name"]);
                        targetCmd.Parameters.AddWithValue("@account_login", rdr["account_login"]);
                        targetCmd.Parameters.AddWithValue("@is_archived", rdr["is_archived"]);
                        targetCmd.Parameters.AddWithValue("@last_addressed_handle", rdr["last_addressed_handle"]);
                        // display_name and group_id are bound only for the versions whose insert
                        // text names them.
                        if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.Parameters.AddWithValue("@display_name", rdr["display_name"]);
                            if (minIOSVersion == "8" || minIOSVersion == "9")
                            {
                                targetCmd.Parameters.AddWithValue("@group_id", rdr["group_id"]);
                            }
                        }

                        targetCmd.ExecuteNonQuery();

                        // The new chat's id is read back as max(ROWID), which assumes the row just
                        // inserted holds the highest ROWID in the table.
                        targetCmd.CommandText = "select max(ROWID) from chat";
                        resultObj = targetCmd.ExecuteScalar();
                        if(resultObj!=null)
                        {
                            returnId = Convert.ToInt32(resultObj);
                        }
                    }
                    else
                    {
                        // For an existing chat, its target ROWID is returned and nothing is
                        // written.
                        returnId = Convert.ToInt32(resultObj);
                    }


                }
            }

            //返回在目标表中是chat的ID
            return returnId;
        }

    }
}
