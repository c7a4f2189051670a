/*
 * Copies call history and note data between SQLite databases whose layouts depend on the iOS
 * version. TransferCallTable compares the source and target versions against 8.0 and picks one
 * route. Those routes copy the legacy call table as is, turn ZCALLRECORD rows into call rows, turn
 * call rows into ZCALLRECORD rows, or copy ZCALLRECORD as is. Along the way it converts dates
 * between the 1970 and 2001 epochs, call-direction flags, and addresses between text and bytes.
 * After a ZCALLRECORD-to-call transfer, UpdateCallHistoryContact fills call.id from a contacts
 * database. Each step sets CommandText on a shared pair of commands, streams source rows and
 * inserts them inside one transaction on the target connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data.Common;

namespace BackupLibrary
{
    public partial class DBCloneTool
    {
        /// <summary>
        /// Picks the route by comparing System.Version values, which compare numerically, so "10.0"
        /// ranks above "8.0". Both version strings must parse as a Version with at least major and
        /// minor parts, such as "8.1"; a bare "8" makes the Version constructor throw.
        /// minIosVersion chooses which column set is written to the legacy call table.
        /// </summary>
        private void TransferCallTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion, string sourceIOSVersion, string targetIOSVersion)
        {
            // The main version is only the first character of each version string, so "7.1.2"
            // gives "7". It decides the address encoding and the flag mapping below.
            string sourceMainVersion = sourceIOSVersion.Substring(0, 1);
            string targetMainVersion = targetIOSVersion.Substring(0, 1);
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer call table");
            // The legacy call table is emptied unless minIosVersion is "8" or "9", so the later
            // inserts into call, some of which keep source ROWIDs, start from an empty table.
            if (minIosVersion != "8" && minIosVersion != "9")
            {
                ClearTable(targetCmd, "call");
            }
            // ZCALLRECORD is emptied whenever the target is 8.0 or later, before either route that
            // fills it.
            if (new Version(targetIOSVersion) >= new Version("8.0"))
            {
                ClearTable(targetCmd, "ZCALLRECORD");
            }
            // This route reads Core Data call records from a source at 8.0 or later and writes
            // legacy call rows into a target below 8.0.
            if (new Version(sourceIOSVersion) >= new Version("8.0") && new Version(targetIOSVersion) < new Version("8.0"))
            {
                string sourceCallSql = "SELECT  Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID FROM ZCALLRECORD";
                // The two insert texts differ only in the answered column. The "7" form writes it
                // and the "6" form leaves it out.
                string callSql = @"insert into call( address, date, duration, flags, id, name,  network_code, read, assisted,face_time_data, answered) 
                                        values( @address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted,@face_time_data, @answered )";
                string callSql_6 = @"insert into call(address, date, duration, flags, id, name,  network_code, read, assisted,face_time_data) 
                                        values(@address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted,@face_time_data)";
                // Only minIosVersion "7" and "6" assign CommandText here. The @answered parameter
                // is bound further down under the same "7" test, so text and parameters stay in
                // step.
                if (minIosVersion == "7")
                {
                    sourceCmd.CommandText = sourceCallSql;
                    targetCmd.CommandText = callSql;
                }
                if (minIosVersion == "6")
                {
                    sourceCmd.CommandText = sourceCallSql;
                    targetCmd.CommandText = callSql_6;
                }
                // All rows are inserted inside one transaction on the target connection, and they
                // are committed together after the reader is exhausted.
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            //address
                            if (sourceMainVersion == "9")
                            {
                                // For a main source version of "9", ZADDRESS may arrive as a blob.
                                // It is decoded with Encoding.Default so that call.address
                                // receives text; non-blob values pass through unchanged.
                                targetCmd.Parameters.AddWithValue("@address", reader["ZADDRESS"] is byte[] ? (object)Encoding.Default.GetString((byte[])reader["ZADDRESS"]) : reader["ZADDRESS"]);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@address", reader["ZADDRESS"]);
                            }
                            //date
                            int dateValue = 0;

                            try
                            {
                                // A NULL ZDATE is treated as 0 seconds.
                                dateValue = Convert.ToInt32((reader["ZDATE"] != DBNull.Value ? reader["ZDATE"] : 0));

                                // The 2001 value becomes Unix seconds. Both base dates carry the
                                // same 08:00 time, so the hour cancels, and the gap between the
                                // two bases is 978307200 seconds. For example, ZDATE 100 is stored
                                // as 978307300.
                                DateTime currTimeDate = new DateTime(2001, 1, 1, 8, 0, 0);
                                currTimeDate = currTimeDate.AddSeconds(dateValue);
                                DateTime convertTimeDate = currTimeDate;
                                DateTime unixTimeDate = new DateTime(1970, 1, 1, 8, 0, 0);
                                TimeSpan timeSpan = new TimeSpan(convertTimeDate.Ticks - unixTimeDate.Ticks);
                                targetCmd.Parameters.AddWithValue("@date", (int)timeSpan.TotalSeconds);
                            }
                            catch (Exception)
                            {
                                // If the value cannot be converted to an int, the raw ZDATE is
                                // written unconverted.
                                dateValue = 0;
                                targetCmd.Parameters.AddWithValue("@date", reader["ZDATE"]);
                            }
                            //duration
                            targetCmd.Parameters.AddWithValue("@duration", reader["ZDURATION"]);
                            // For a main target version of "6", ZORIGINATED 1 maps to flags 5 and
                            // any other value maps to 4. The old-to-new route below applies the
                            // reverse mapping, from 5 back to 1.
                            if (targetMainVersion == "6")
                            {
                                int flag = Convert.ToInt32(reader["ZORIGINATED"]);
                                if (flag == 1)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 5);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 4);
                                }
                            }
                            // A main target version of "7" takes ZORIGINATED directly as flags,
                            // with no mapping.
                            if (targetMainVersion == "7")
                            {
                                targetCmd.Parameters.AddWithValue("@flags", reader["ZORIGINATED"]);
                            }

                            // id starts as -1. UpdateCallHistoryContact later replaces it only for
                            // rows whose address matches a contact, so unmatched rows keep -1.
                            targetCmd.Parameters.AddWithValue("@id", -1);
                            targetCmd.Parameters.AddWithValue("@name", reader["ZNAME"]);
                            // network_code and assisted get fixed values because the source has no
                            // matching columns.
                            targetCmd.Parameters.AddWithValue("@network_code", "00");
                            targetCmd.Parameters.AddWithValue("@read", reader["ZREAD"]);
                            targetCmd.Parameters.AddWithValue("@assisted", 0);
                            targetCmd.Parameters.AddWithValue("@face_time_data", reader["ZFACE_TIME_DATA"]);
                            if (minIosVersion == "7")
                            {
                                targetCmd.Parameters.AddWithValue("@answered", reader["ZANSWERED"]);
                            }
                            // Rows with a NULL ZADDRESS are read and bound but never inserted.
                            if (reader["ZADDRESS"] != DBNull.Value)
                            {
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }
                    transaction.Commit();
                }
                // This runs only after the transaction above has committed. It uses the same
                // target command to link the new call rows to contact record ids.
                UpdateCallHistoryContact(targetCmd);
            }
            else if (new Version(sourceIOSVersion) < new Version("8.0") && new Version(targetIOSVersion) < new Version("8.0"))
            {
                // This route copies the legacy call table from one pre-8.0 database to another,
                // keeping ROWID. The ios6_7 pair, chosen for minIosVersion "7", also carries
                // originalAddress and answered.
                string ios6_7_CallSql_6 = "select ROWID, address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress, answered FROM call";
                string ios6_7_CallSql_7 = @"insert into call(ROWID, address, date, duration, flags, id, name,country_code, network_code, read, assisted, face_time_data,originalAddress,answered) 
                                        values(@ROWID, @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted, @face_time_data,@originalAddress,@answered)";

                // The "6" select still reads originalAddress, but the matching insert has no slot
                // for it, so the value is dropped.
                string ios7_6_CallSql_6 = "SELECT ROWID, address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress FROM call;";
                string ios7_6_CallSql_7 = @"insert into call(ROWID, address, date, duration, flags, id, name,country_code, network_code, read, assisted, face_time_data) 
                                        values(@ROWID, @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted, @face_time_data)";
                if (minIosVersion == "7")
                {
                    sourceCmd.CommandText = ios6_7_CallSql_6;
                    targetCmd.CommandText = ios6_7_CallSql_7;
                }
                if (minIosVersion == "6")
                {
                    sourceCmd.CommandText = ios7_6_CallSql_6;
                    targetCmd.CommandText = ios7_6_CallSql_7;
                }
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                            targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                            // date is read by ordinal 2, the third selected column. NULL passes
                            // through as DBNull, and any other value is read as a double.
                            targetCmd.Parameters.AddWithValue("@date", DBNull.Value == reader.GetValue(2) ? reader.GetValue(2) : reader.GetDouble(2));
                            targetCmd.Parameters.AddWithValue("@duration", reader["duration"]);
                            targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);
                            targetCmd.Parameters.AddWithValue("@id", reader["id"]);
                            targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                            targetCmd.Parameters.AddWithValue("@country_code", reader["country_code"]);
                            targetCmd.Parameters.AddWithValue("@network_code", reader["network_code"]);
                            targetCmd.Parameters.AddWithValue("@read", reader["read"]);
                            targetCmd.Parameters.AddWithValue("@assisted", reader["assisted"]);
                            targetCmd.Parameters.AddWithValue("@face_time_data", reader["face_time_data"]);
                            // originalAddress and answered are bound only for minIosVersion "7",
                            // to match the insert text chosen above.
                            if (minIosVersion == "7")
                            {
                                targetCmd.Parameters.AddWithValue("@originalAddress", reader["originalAddress"]);
                                targetCmd.Parameters.AddWithValue("@answered", reader["answered"]);
                            }
                            // Each insert has its own try. A row that fails, for example on a
                            // ROWID that already exists, is skipped and the loop goes on inside
                            // the same transaction.
                            try
                            {
                                targetCmd.ExecuteNonQuery();
                            }
                            catch (Exception)
                            { }
                        }
                    }
                    transaction.Commit();
                }
            }
            // This is a separate if, not an else. It runs after the blocks above whenever the
            // target is 8.0 or later and fills the ZCALLRECORD table cleared earlier.
            if (new Version(targetIOSVersion) >= new Version("8.0"))
            {
                // The ios6_7_callsql_6 query has no answered column. For a main source version of
                // "6", answered is therefore derived from flags and duration further down.
                string ios6_7_callsql_6 = "SELECT ROWID, address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress FROM call;";
                string ios6_7_callsql_7 = "SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress, answered FROM call";
                string sourceCallSql = "SELECT  Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID FROM ZCALLRECORD";
                if (new Version(sourceIOSVersion) < new Version("8.0"))
                {
                    // The Z_ENT for CallRecord is looked up in the target's own Z_PRIMARYKEY
                    // table. Every inserted row then carries the target's entity number.
                    targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='CallRecord'";
                    object result = targetCmd.ExecuteScalar();
                    if (sourceIOSVersion.Substring(0, 1) == "7")
                    {
                        sourceCmd.CommandText = ios6_7_callsql_7;
                    }
                    if (sourceIOSVersion.Substring(0, 1) == "6")
                    {
                        sourceCmd.CommandText = ios6_7_callsql_6;
                    }
                    // ZDISCONNECTED_CAUSE and ZDEVICE_ID are not in this insert, so they take the
                    // column defaults.
                    targetCmd.CommandText = @"insert into ZCALLRECORD(Z_ENT,Z_OPT, ZANSWERED,ZCALLTYPE,ZADDRESS,ZDATE,ZDURATION,ZNUMBER_AVAILABILITY,ZORIGINATED,ZISO_COUNTRY_CODE,ZNAME,ZREAD,ZFACE_TIME_DATA,ZUNIQUE_ID)
                                             values(@Z_ENT,@Z_OPT,@ZANSWERED,@ZCALLTYPE,@ZADDRESS,@ZDATE,@ZDURATION,@ZNUMBER_AVAILABILITY,@ZORIGINATED,@ZISO_COUNTRY_CODE,@ZNAME,@ZREAD,@ZFACE_TIME_DATA,@ZUNIQUE_ID)";
                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                    {
                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                //Z_ENT
                                targetCmd.Parameters.AddWithValue("@Z_ENT", result);
                                //Z_OPT
                                targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                                //ZANSWERED
                                if (sourceIOSVersion.Substring(0, 1) == "7")
                                {
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", reader["answered"]);
                                }
                                else
                                {
                                    // A version 6 source has no answered column. A row counts as
                                    // answered when flags is 4, the non-originated value in the
                                    // mapping above, and its duration is positive. For example,
                                    // flags 4 with duration 30 gives 1, while flags 5 with
                                    // duration 30 gives 0.
                                    if ((Convert.ToInt32(reader["flags"]) == 4) && Convert.ToInt32(reader["duration"]) > 0)
                                    {
                                        targetCmd.Parameters.AddWithValue("@ZANSWERED", 1);
                                    }
                                    else
                                    {
                                        targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                    }
                                }
                                //ZCALLTYPE
                                targetCmd.Parameters.AddWithValue("@ZCALLTYPE", (reader["face_time_data"] == DBNull.Value ? 1 : 8));
                                //ZADDRESS
                                if (targetMainVersion == "9")
                                {
                                    // For a main target version of "9", the address is stored as
                                    // bytes from Encoding.Default, the reverse of the decoding in
                                    // the new-to-old route.
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", Encoding.Default.GetBytes(reader["address"].ToString()));
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", reader["address"]);
                                }

                                //ZDATE
                                int unixTime = 0;
                                try
                                {
                                    // A NULL or unconvertible date leaves unixTime at 0 and ends
                                    // in the NULL branch below.
                                    unixTime = Convert.ToInt32(reader["date"]);
                                }
                                catch
                                { }
                                // Unix seconds become seconds since 2001, using the same
                                // cancelling 08:00 bases as the earlier route. For example,
                                // 978307300 becomes 100. Zero or negative dates are stored as
                                // NULL.
                                if (unixTime > 0)
                                {
                                    DateTime unixTimeDate = new DateTime(1970, 1, 1, 8, 0, 0);
                                    unixTimeDate = unixTimeDate.AddSeconds(unixTime);
                                    DateTime currTimeDate = unixTimeDate;
                                    DateTime convertTimeDate = new DateTime(2001, 1, 1, 8, 0, 0);
                                    TimeSpan timeSpan = new TimeSpan(currTimeDate.Ticks - convertTimeDate.Ticks);
                                    targetCmd.Parameters.AddWithValue("@ZDATE", (int)timeSpan.TotalSeconds);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                                }
                                //ZDURATION
                                targetCmd.Parameters.AddWithValue("@ZDURATION", reader["duration"]);

                                //ZNUMBER_AVAILABILITY
                                targetCmd.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", 0);

                                //ZORIGINATED
                                if (sourceIOSVersion.Substring(0, 1) == "6")
                                {
                                    // For a main source version of "6", flags 5 means originated
                                    // (1) and any other flags value gives 0.
                                    int flag = Convert.ToInt32(reader["flags"]);
                                    if (flag == 5)
                                    {
                                        targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    }
                                    else
                                    {
                                        targetCmd.Parameters.AddWithValue("@ZORIGINATED", 0);
                                    }
                                }
                                // For a main source version of "7", flags is copied straight into
                                // ZORIGINATED.
                                if (sourceIOSVersion.Substring(0, 1) == "7")
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", reader["flags"]);
                                }
                                //ZISO_COUNTRY_CODE
                                targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", sourceIOSVersion.Substring(0, 1) == "6" && Convert.ToString(reader["country_code"]) == "460" ? (object)"cn" : reader["country_code"]);
                                //ZNAME
                                targetCmd.Parameters.AddWithValue("@ZNAME", reader["name"]);
                                //ZREAD
                                targetCmd.Parameters.AddWithValue("@ZREAD", reader["read"]);
                                //ZFACE_TIME_DATA
                                targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", reader["face_time_data"]);
                                //ZUNIQUE_ID
                                targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", Guid.NewGuid().ToString().ToUpper());
                                //execute sql
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                }
                else
                {
                    // This is the route where both databases are 8.0 or later. All 16 ZCALLRECORD
                    // columns are copied, and ZUNIQUE_ID, Z_ENT and Z_OPT keep their source
                    // values.
                    string ios8CallInsertSql = @"insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID)
                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZDISCONNECTED_CAUSE, @ZFACE_TIME_DATA, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZDURATION, @ZADDRESS, @ZDEVICE_ID, @ZISO_COUNTRY_CODE, @ZNAME, @ZUNIQUE_ID)";
                    sourceCmd.CommandText = sourceCallSql;
                    targetCmd.CommandText = ios8CallInsertSql;

                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                    {
                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                targetCmd.CommandText = ios8CallInsertSql;
                                targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                                targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                                targetCmd.Parameters.AddWithValue("@ZANSWERED", reader["ZANSWERED"]);
                                targetCmd.Parameters.AddWithValue("@ZCALLTYPE", reader["ZCALLTYPE"]);
                                targetCmd.Parameters.AddWithValue("@ZDISCONNECTED_CAUSE", reader["ZDISCONNECTED_CAUSE"]);
                                targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", reader["ZFACE_TIME_DATA"]);
                                targetCmd.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", reader["ZNUMBER_AVAILABILITY"]);
                                targetCmd.Parameters.AddWithValue("@ZORIGINATED", reader["ZORIGINATED"]);
                                targetCmd.Parameters.AddWithValue("@ZREAD", reader["ZREAD"]);
                                //init datetime is 2001-01-01 00:00:00.000
                                double initDateTime = reader.IsDBNull(9) ? 0 : reader.GetDouble(9);
                                // Positive dates are kept unchanged because both sides count from
                                // 2001. Zero, negative or missing dates are stored as NULL.
                                if (initDateTime > 0)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZDATE", initDateTime);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                                }
                                targetCmd.Parameters.AddWithValue("@ZDURATION", reader["ZDURATION"]);
                                if (targetMainVersion == "9")
                                {
                                    // For a main target version of "9", an existing blob is kept
                                    // and text is encoded to bytes. A NULL address turns into an
                                    // empty byte array, because DBNull's ToString returns an empty
                                    // string.
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", reader["ZADDRESS"] as byte[] ?? Encoding.Default.GetBytes(reader["ZADDRESS"].ToString()));
                                }
                                else if (sourceMainVersion == "9" && targetMainVersion == "8")
                                {
                                    // When a main-version "9" source feeds a main-version "8"
                                    // target, blob addresses are decoded back to text.
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", reader["ZADDRESS"] is byte[] ? (object)Encoding.Default.GetString((byte[])reader["ZADDRESS"]) : reader["ZADDRESS"]);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", reader["ZADDRESS"]);
                                }
                                targetCmd.Parameters.AddWithValue("@ZDEVICE_ID", reader["ZDEVICE_ID"]);
                                targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", reader["ZISO_COUNTRY_CODE"]);
                                targetCmd.Parameters.AddWithValue("@ZNAME", reader["ZNAME"]);
                                targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", reader["ZUNIQUE_ID"]);
                                targetCmd.ExecuteNonQuery();
                            }

                        }
                        transaction.Commit();
                    }
                }
            }


        }

        /// <summary>
        /// update call contact id
        /// </summary>
        /// <param name="targetCmd"></param>
        private void UpdateCallHistoryContact(SQLiteCommand targetCmd)
        {
            // The contacts database connection string comes from replacing OLD_CALLHISTORY_DB_NAME
            // with CONTACT_DB_NAME inside the target's connection string.
            string newDbFullName = ((DbConnection)targetCmd.Connection).ConnectionString;
            string contactDbFullName = newDbFullName.Replace(OLD_CALLHISTORY_DB_NAME, CONTACT_DB_NAME);
            //update call contact id
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                try
                {
                    using (SQLiteConnection addressConn = new SQLiteConnection(contactDbFullName))
                    {
                        addressConn.Open();
                        using (SQLiteCommand sourceCmd = new SQLiteCommand(addressConn))
                        {
                            // The dictionary maps each call rowid to the contact record_id found
                            // for it. It is filled while reading and applied only after the reader
                            // is closed.
                            Dictionary<int, int> callContactKeys = new Dictionary<int, int>();
                            targetCmd.CommandText = "select rowid,address from call";
                            using (SQLiteDataReader idReader = targetCmd.ExecuteReader())
                            {
                                while (idReader.Read())
                                {
                                    var listAddress = idReader["address"] != DBNull.Value ? idReader["address"].ToString() : "";
                                    // Only the last four characters of addresses longer than four
                                    // are matched. For example, "13800001234" gives "1234" and the
                                    // LIKE pattern "%1234". An address of four characters or fewer
                                    // is skipped.
                                    var address = listAddress.Length > 4 ? listAddress.Substring(listAddress.Length - 4, 4) : "";
                                    if (!string.IsNullOrEmpty(address))
                                    {
                                        sourceCmd.CommandText = "select record_id from ABMultiValue where value like @value;";
                                        sourceCmd.Parameters.Clear();
                                        sourceCmd.Parameters.AddWithValue("@value", "%" + address);
                                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                                        {
                                            // Only the first ABMultiValue row returned is used.
                                            // When several contacts end in the same four
                                            // characters, whichever row SQLite yields first wins.
                                            if (reader.Read())
                                            {
                                                object result = reader["record_id"];
                                                callContactKeys.Add(Convert.ToInt32(idReader["rowid"]), Convert.ToInt32(result));
                                            }
                                        }
                                    }
                                }
                            }
                            if (callContactKeys.Count > 0)
                            {
                                foreach (var recordIdKey in callContactKeys)
                                {
                                    // Each pair rewrites call.id for one rowid. Calls with no
                                    // match keep their existing id, such as the -1 set during
                                    // transfer.
                                    targetCmd.CommandText = "update call set id=@id where rowid=@rowid";
                                    targetCmd.Parameters.AddWithValue("@rowid", recordIdKey.Key);
                                    targetCmd.Parameters.AddWithValue("@id", recordIdKey.Value);
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The error is logged and the updates are rolled back, but the exception is
                    // not rethrown. The caller's already committed call rows stay in place.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("---Error---:Clone update callHistory error:update call contact id error.Error:" + ex.ToString());

                    transaction.Rollback();
                }
            }
        }


        /// <summary>
        /// Transfer all tables of Note database
        /// </summary>
        /// <param name="sourceConn"></param>
        /// <param name="targetConn"></param>
        /// <param name="minIosVersion"></param>
        private void TransferNoteDbTables(SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion, ref int success, ref int failed)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer note DB");
            // Both commands are created here and shared by the four steps, which run in a fixed
            // order. The success and failed counters are passed only to TransferZNOTE.
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                {
                    TransferZNEXTID(sourceCmd, targetCmd, minIosVersion);
                    TransferZNOTE(sourceCmd, targetCmd, minIosVersion, ref success, ref failed);
                    TransferZNOTEBODYTable(sourceCmd, targetCmd, minIosVersion);
                    TransferZNOTECHANGETable(sourceCmd, targetCmd, minIosVersion);
                }
            }
        }


        /// <summary>
        /// Transfer ZNOTECHANGE table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="minIosVersion"></param>
        private void TransferZNOTECHANGETable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note ZNOTECHANGE table");
            // The target ZNOTECHANGE table is emptied before the entity lookup and copy, so source
            // Z_PK values are inserted into an empty table.
            ClearTable(targetCmd, "ZNOTECHANGE");
            // The target's own entity number for NoteChange is read from Z_PRIMARYKEY. It replaces
            // the source Z_ENT on every row, even though the source Z_ENT is selected.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='NoteChange'";
            object result = targetCmd.ExecuteScalar();
            sourceCmd.CommandText = @"SELECT Z_PK, Z_ENT, Z_OPT, ZCHANGETYPE, ZSTORE, ZNOTEINTEGERIDS, ZNOTESERVERIDS, ZNOTESERVERINTIDS FROM ZNOTECHANGE;";
            targetCmd.CommandText =
@"insert into ZNOTECHANGE(Z_PK, Z_ENT, Z_OPT, ZCHANGETYPE, ZSTORE, ZNOTEINTEGERIDS, ZNOTESERVERIDS, ZNOTESERVERINTIDS) values(@Z_PK, @Z_ENT, @Z_OPT, @ZCHANGETYPE, @ZSTORE, @ZNOTEINTEGERIDS, @ZNOTESERVERIDS, @ZNOTESERVERINTIDS )";
            // Every row is inserted in one transaction and committed once after the last source
            // row.
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Z_PK and the remaining columns are copied as they are, so row keys match
                        // the source.
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", result);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZCHANGETYPE", reader["ZCHANGETYPE"]);
                        targetCmd.Parameters.AddWithValue("@ZSTORE", reader["ZSTORE"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTEINTEGERIDS", reader["ZNOTEINTEGERIDS"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTESERVERIDS", reader["ZNOTESERVERIDS"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTESERVERINTIDS", reader["ZNOTESERVERINTIDS"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Transfer ZNOTEBODY table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="minIosVersion"></param>
        private void TransferZNOTEBODYTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note ZNOTEBODY table");
            // The target ZNOTEBODY table is emptied first, so the source Z_PK values copied below
            // go into an empty table.
            ClearTable(targetCmd, "ZNOTEBODY");
            // The entity number for NoteBody comes from the target's Z_PRIMARYKEY. That value, not
            // the source Z_ENT, is written on every row.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='NoteBody'";
            object result = targetCmd.ExecuteScalar();
            sourceCmd.CommandText = @"SELECT Z_PK, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION FROM ZNOTEBODY;";
            targetCmd.CommandText =
@"insert into ZNOTEBODY(Z_PK, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION)
                values(@Z_PK, @Z_ENT, @Z_OPT, @ZOWNER, @ZCONTENT, @ZEXTERNALCONTENTREF, @ZEXTERNALREPRESENTATION )";
            // Every body row is inserted in one transaction on the target connection and committed
            // together.
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", result);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        // ZOWNER is copied unchanged, like Z_PK, so each body keeps the owner key
                        // it had in the source.
                        targetCmd.Parameters.AddWithValue("@ZOWNER", reader["ZOWNER"]);
                        targetCmd.Parameters.AddWithValue("@ZCONTENT", reader["ZCONTENT"]);
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALCONTENTREF", reader["ZEXTERNALCONTENTREF"]);
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALREPRESENTATION", reader["ZEXTERNALREPRESENTATION"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
    }
}
