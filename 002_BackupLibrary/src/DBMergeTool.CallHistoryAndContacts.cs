/*
 * Copies call history and address-book contacts from one iPhone backup's SQLite databases into
 * another's, translating rows between the older call table schema and the ZCALLRECORD schema used
 * from iOS 8. MergeCallHistoryRecords first collects every source key, then reads each source row
 * by key and builds a parameterized insert whose SQL text and values depend on the source and
 * target major versions. After the inserts it may link target call rows to contacts by matching
 * the last four characters of the address. MergeContactRecords collects ABPerson rowids, merges
 * label and entry-key tables into id maps, then copies each person with its multi-values and their
 * entries, returning a source-to-target person rowid map. Both methods append to the caller's key
 * list and rely on other static members of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;
using System.IO;
using SysLog = ToolsHelper.SysLog;
using ToolsHelper.SysLog;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        #region Merge CallHistory
        /// <summary>
        /// Merges every source call row into the target call database. sourceBackupPath is not read
        /// in this method; tagetBackupPath locates the target contact database for the linking
        /// pass. minIosVersion is compared as a bare major digit such as "5" or "8", while the
        /// source and target versions are full version strings.
        /// </summary>
        private static void MergeCallHistoryRecords(List<int> sourceTableKeyList, SQLiteConnection sourceConn, SQLiteConnection targetConn, string minIosVersion, string sourceIOSVersion, string targetIOSVersion, string sourceBackupPath, string tagetBackupPath)
        {
            // System.Version parsing needs at least a major and a minor part, so a string like
            // "8.1" works but a bare "8" throws. Sources at 8.0 or later keep calls in ZCALLRECORD
            // keyed by Z_PK; earlier sources keep them in call keyed by rowid.
            if (new Version(sourceIOSVersion) >= new Version("8.0"))
            {
                using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                {
                    sourceCmd.CommandText = "select Z_PK from zcallrecord";
                    using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                    {
                        while (sourceReader.Read())
                        {
                            // Keys are appended to the caller's list without clearing it first, so
                            // any keys already in the list are also looked up and merged below.
                            sourceTableKeyList.Add(sourceReader.GetInt32(0));
                        }
                    }
                }
            }
            else
            {
                using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                {
                    sourceCmd.CommandText = "select rowid from call";
                    using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                    {
                        while (sourceReader.Read())
                        {
                            sourceTableKeyList.Add(sourceReader.GetInt32(0));
                        }
                    }
                }
            }

            // Only the first character is kept, so "7.1.2" gives "7" and a two-digit major such as
            // "10.3" gives "1", which matches none of the 5 to 9 branches below.
            string sourceFirstVersion = sourceIOSVersion.Substring(0, 1);
            string targetFirstversion = targetIOSVersion.Substring(0, 1);
            if (sourceTableKeyList != null)
            {
                SysLog.LogMessager.WriteInfo("----Step----:Merge call history start");
                using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                    {

                        // Each key is read and inserted on its own; an exception for one key is
                        // logged by the outer catch and the loop moves on to the next key.
                        foreach (int sourceRowid in sourceTableKeyList)
                        {
                            try
                            {
                                // The column order matters: the iOS 8 branch below reads ZDATE by
                                // ordinal 9, which is its tenth position in this select list.
                                string iOS8SourceSql = "SELECT  Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY," +
                                                    " ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID FROM ZCALLRECORD where z_pk=@z_pk";

                                string iOS7SourceSql = "SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted," +
                                                        " face_time_data, originalAddress, answered FROM call where ROWID=@ROWID";

                                string iOS6SourceSql = "SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted," +
                                                        " face_time_data, originalAddress FROM call where ROWID=@ROWID";
                                string iOS5SourceSql = "SELECT  address, date, duration, flags, id, name, country_code, network_code FROM call where ROWID=@ROWID";

                                string iOS8TargetSql = "insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA," +
                                      " ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID)\r\n                                                                     values(" +
                                      " @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZDISCONNECTED_CAUSE, @ZFACE_TIME_DATA, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE," +
                                      " @ZDURATION, @ZADDRESS, @ZDEVICE_ID, @ZISO_COUNTRY_CODE, @ZNAME, @ZUNIQUE_ID)";
                                string iOS5Sql7Target = "insert into call( address, date, duration, flags, id, name,  network_code, read, assisted,face_time_data,answered) \r\n" +
                                                        "                                        values( @address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted,@face_time_data,  @answered )";
                                string iOS5Sql6Target = "insert into call( address, date, duration, flags, id, name,  network_code, read, assisted,face_time_data) \r\n" +
                                                        "                                        values( @address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted,@face_time_data)";
                                string iOS5Sql5Target = "insert into call( address, date, duration, flags, id, name,  network_code) \r\n" +
                                                        "                                        values( @address, @date, @duration, @flags, @id, @name,  @network_code)";

                                // For majors 8 and 9 none of the "7", "6" or "5" checks match, so
                                // the iOS 8 query set here stays in place; earlier majors
                                // overwrite it with their own column set.
                                if (new Version(sourceIOSVersion) >= new Version("8.0"))
                                {
                                    sourceCmd.CommandText = iOS8SourceSql;
                                }
                                if (sourceFirstVersion == "7")
                                {
                                    sourceCmd.CommandText = iOS7SourceSql;
                                }
                                if (sourceFirstVersion == "6")
                                {
                                    sourceCmd.CommandText = iOS6SourceSql;
                                }
                                else if (sourceFirstVersion == "5")
                                {
                                    sourceCmd.CommandText = iOS5SourceSql;
                                }

                                // The parameter name has to match the placeholder in whichever
                                // query was chosen above: @z_pk for ZCALLRECORD, @ROWID for call.
                                if (new Version(sourceIOSVersion) >= new Version("8.0"))
                                {
                                    sourceCmd.Parameters.AddWithValue("@z_pk", sourceRowid);
                                }
                                else
                                {
                                    sourceCmd.Parameters.AddWithValue("@ROWID", sourceRowid);
                                }
                                using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                                {
                                    // Because the query filters on the primary key or rowid, this
                                    // loop normally runs once per key; each pass ends with exactly
                                    // one ExecuteNonQuery unless the inner catch skips it.
                                    while (sourceReader.Read())
                                    {
                                        //iOS8 -> N (N=8,9)
                                        if (new Version(sourceIOSVersion) >= new Version("8.0"))
                                        {
                                            if (new Version(targetIOSVersion) >= new Version("8.0"))
                                            {
                                                // An iOS 8 or later source into an iOS 8 or later
                                                // target copies the ZCALLRECORD columns one for one,
                                                // except for the date and address conversions below.
                                                targetCmd.CommandText = iOS8TargetSql;
                                                targetCmd.Parameters.AddWithValue("@Z_ENT", sourceReader["Z_ENT"]);
                                                targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                                                targetCmd.Parameters.AddWithValue("@ZANSWERED", sourceReader["ZANSWERED"]);
                                                targetCmd.Parameters.AddWithValue("@ZCALLTYPE", sourceReader["ZCALLTYPE"]);
                                                targetCmd.Parameters.AddWithValue("@ZDISCONNECTED_CAUSE", sourceReader["ZDISCONNECTED_CAUSE"]);
                                                targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", sourceReader["ZFACE_TIME_DATA"]);
                                                targetCmd.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", sourceReader["ZNUMBER_AVAILABILITY"]);
                                                targetCmd.Parameters.AddWithValue("@ZORIGINATED", sourceReader["ZORIGINATED"]);
                                                targetCmd.Parameters.AddWithValue("@ZREAD", sourceReader["ZREAD"]);
                                                // A NULL ZDATE becomes 0, and any value that is not
                                                // positive is written as NULL. For example, 100.5 is
                                                // kept as 100.5, while 0 or -3 become DBNull.
                                                double zDate = sourceReader.IsDBNull(9) ? 0 : sourceReader.GetDouble(9);
                                                if (zDate > 0)
                                                {
                                                    targetCmd.Parameters.AddWithValue("@ZDATE", zDate);
                                                }
                                                else
                                                {
                                                    targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                                                }
                                                targetCmd.Parameters.AddWithValue("@ZDURATION", sourceReader["ZDURATION"]);
                                                // Major 9 stores ZADDRESS as a byte array and major
                                                // 8 stores it as text, so moving from 8 to 9 encodes
                                                // the string with Encoding.Default. Any other pair,
                                                // such as 8 to 8, copies the value unchanged.
                                                if (sourceFirstVersion == "8" && targetFirstversion == "9")
                                                {
                                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", System.Text.Encoding.Default.GetBytes(sourceReader["ZADDRESS"].ToString()));
                                                }
                                                else if (sourceFirstVersion == "9" && targetFirstversion == "8")
                                                {
                                                    // When moving from 9 to 8, a byte-array address is
                                                    // decoded back to a string with Encoding.Default; a
                                                    // value that is already text is passed through as it
                                                    // is.
                                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", sourceReader["ZADDRESS"] is byte[] ? (object)Encoding.Default.GetString((byte[])sourceReader["ZADDRESS"]) : sourceReader["ZADDRESS"]);
                                                }
                                                else
                                                {
                                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", sourceReader["ZADDRESS"]);
                                                }
                                                targetCmd.Parameters.AddWithValue("@ZDEVICE_ID", sourceReader["ZDEVICE_ID"]);
                                                targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", sourceReader["ZISO_COUNTRY_CODE"]);
                                                targetCmd.Parameters.AddWithValue("@ZNAME", sourceReader["ZNAME"]);
                                                targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", sourceReader["ZUNIQUE_ID"]);
                                            }
                                            else
                                            {
                                                // For an iOS 8 or later source going to an older
                                                // target, the insert is picked by the target major.
                                                // Only the 7, 6 and 5 forms exist here, so any other
                                                // major leaves the command text as it was.
                                                if (targetFirstversion == "7")
                                                {
                                                    targetCmd.CommandText = iOS5Sql7Target;
                                                }
                                                if (targetFirstversion == "6")
                                                {
                                                    targetCmd.CommandText = iOS5Sql6Target;
                                                }
                                                if (targetFirstversion == "5")
                                                {
                                                    targetCmd.CommandText = iOS5Sql5Target;
                                                }

                                                // A major 9 source may hold the address as bytes,
                                                // which the older call table stores as text, so it
                                                // is decoded first.
                                                if (sourceFirstVersion == "9")
                                                {
                                                    targetCmd.Parameters.AddWithValue("@address", sourceReader["ZADDRESS"] is byte[] ? (object)Encoding.Default.GetString((byte[])sourceReader["ZADDRESS"]) : sourceReader["ZADDRESS"]);
                                                }
                                                else
                                                {
                                                    targetCmd.Parameters.AddWithValue("@address", sourceReader["ZADDRESS"]);
                                                }
                                                //CFAbsoluteTimeGetCurrent()-978307200
                                                int zDateTime = sourceReader.IsDBNull(9) ? 0 : Convert.ToInt32(sourceReader.GetDouble(9));
                                                // This converts seconds since 2001 into seconds
                                                // since 1970. The 08:00 hour appears in both dates
                                                // and cancels out. Example: ZDATE 100.4 rounds to
                                                // 100, 2001-01-01 08:00 plus 100 seconds minus
                                                // 1970-01-01 08:00 gives 978307300. A NULL ZDATE
                                                // gives 978307200.
                                                DateTime startdate = new DateTime(2001, 1, 1, 8, 0, 0);
                                                startdate = startdate.AddSeconds(zDateTime);
                                                DateTime stopdate = startdate;
                                                DateTime starttime = new DateTime(1970, 1, 1, 8, 0, 0);
                                                TimeSpan ts = new TimeSpan(stopdate.Ticks - starttime.Ticks);
                                                targetCmd.Parameters.AddWithValue("@date", (int)ts.TotalSeconds);
                                                targetCmd.Parameters.AddWithValue("@duration", sourceReader["zduration"]);
                                                // Targets on major 6 or 5 encode direction in flags:
                                                // ZORIGINATED 1 becomes 5, and any other value,
                                                // including 0, becomes 4. Convert.ToInt32 on a NULL
                                                // ZORIGINATED throws, which sends the row to the
                                                // outer catch.
                                                if (targetFirstversion == "6" || targetFirstversion == "5")
                                                {
                                                    int flags = Convert.ToInt32(sourceReader["zoriginated"]);
                                                    if (flags == 1)
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@flags", 5);
                                                    }
                                                    else
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@flags", 4);
                                                    }
                                                }
                                                // Major 7 targets take ZORIGINATED unchanged as
                                                // flags, so 0 stays 0 and 1 stays 1.
                                                if (targetFirstversion == "7")
                                                {
                                                    targetCmd.Parameters.AddWithValue("@flags", sourceReader["zoriginated"]);
                                                }
                                                // The id is written as -1 here. The contact-linking
                                                // pass after the loop may overwrite it with a
                                                // matching address-book record id.
                                                targetCmd.Parameters.AddWithValue("@id", -1);
                                                targetCmd.Parameters.AddWithValue("@name", sourceReader["zname"]);
                                                // network_code is always written as the fixed string
                                                // "00", because ZCALLRECORD has no matching column
                                                // to copy it from.
                                                targetCmd.Parameters.AddWithValue("@network_code", "00");

                                                // read, assisted and face_time_data are supplied
                                                // only when the lower of the two versions is not 5.
                                                // The major 5 insert has no such columns.
                                                if (minIosVersion != "5")
                                                {
                                                    targetCmd.Parameters.AddWithValue("@assisted", 0);
                                                    targetCmd.Parameters.AddWithValue("@face_time_data", sourceReader["ZFACE_TIME_DATA"]);
                                                    targetCmd.Parameters.AddWithValue("@read", sourceReader["zread"]);
                                                }
                                                // Only the major 7 call table has an answered
                                                // column, so ZANSWERED is carried across only for
                                                // that target.
                                                if (targetFirstversion == "7")
                                                {
                                                    targetCmd.Parameters.AddWithValue("@answered", sourceReader["zanswered"]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // If building this row's values fails, the error is
                                            // logged and continue skips the ExecuteNonQuery below,
                                            // so no partial row is inserted for this key.
                                            try
                                            {
                                                // Only the new call database (iOS 8 on) has Z_PRIMARYKEY.
                                                object Z_ENT = null;
                                                if (new Version(targetIOSVersion) >= new Version("8.0"))
                                                {
                                                    // ZCALLRECORD rows need the entity number registered
                                                    // under the name 'CallRecord'. ExecuteScalar returns
                                                    // the first column of the first row, or null if no
                                                    // such entry exists.
                                                    targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='CallRecord'";
                                                    Z_ENT = targetCmd.ExecuteScalar();
                                                }
                                                if (new Version(targetIOSVersion) >= new Version("8.0"))
                                                {
                                                    targetCmd.CommandText = "insert into ZCALLRECORD(Z_ENT,Z_OPT, ZANSWERED,ZCALLTYPE,ZADDRESS,ZDATE,ZDURATION,ZNUMBER_AVAILABILITY,ZORIGINATED,ZISO_COUNTRY_CODE,ZNAME,ZREAD,ZFACE_TIME_DATA,ZUNIQUE_ID)\r\n" +
                                                        "                                             values(@Z_ENT,@Z_OPT,@ZANSWERED,@ZCALLTYPE,@ZADDRESS,@ZDATE,@ZDURATION,@ZNUMBER_AVAILABILITY,@ZORIGINATED,@ZISO_COUNTRY_CODE,@ZNAME,@ZREAD,@ZFACE_TIME_DATA,@ZUNIQUE_ID)";
                                                }
                                                // For iOS 8 or later targets the major is "8" or
                                                // "9", so none of these three checks replace the
                                                // ZCALLRECORD insert chosen just above.
                                                if (targetFirstversion == "7")
                                                {
                                                    targetCmd.CommandText = iOS5Sql7Target;
                                                }
                                                if (targetFirstversion == "6")
                                                {
                                                    targetCmd.CommandText = iOS5Sql6Target;
                                                }
                                                if (targetFirstversion == "5")
                                                {
                                                    targetCmd.CommandText = iOS5Sql5Target;
                                                }
                                                if (new Version(targetIOSVersion) >= new Version("8.0"))
                                                {
                                                    targetCmd.Parameters.AddWithValue("@Z_ENT", Z_ENT);
                                                    targetCmd.Parameters.AddWithValue("@Z_OPT",1);
                                                    // The iOS 6 source query has no answered column, so
                                                    // it is derived here. flags 4 with a duration above
                                                    // 0 gives 1, so flags 4 with duration 30 gives 1,
                                                    // while flags 4 with duration 0, or flags 5, gives
                                                    // 0.
                                                    if (sourceFirstVersion == "6")
                                                    {
                                                        if (Convert.ToInt32(sourceReader["flags"])==4 && Convert.ToInt32(sourceReader["duration"]) > 0)
                                                        {
                                                            targetCmd.Parameters.AddWithValue("@ZANSWERED", 1);
                                                        }
                                                        else
                                                        {
                                                            targetCmd.Parameters.AddWithValue("@ZANSWERED",0);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@ZANSWERED", sourceReader["answered"]);
                                                    }

                                                    // ZCALLTYPE becomes 1 when face_time_data is NULL
                                                    // and 8 otherwise.
                                                    targetCmd.Parameters.AddWithValue("@ZCALLTYPE", sourceReader["face_time_data"] == DBNull.Value ? 1 : 8);
                                                    // Major 9 targets store ZADDRESS as bytes, so the
                                                    // address text is encoded with Encoding.Default;
                                                    // major 8 targets keep the text as it is.
                                                    if (targetFirstversion == "9")
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@ZADDRESS", System.Text.Encoding.Default.GetBytes(sourceReader["address"].ToString()));
                                                    }
                                                    else
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@ZADDRESS", sourceReader["address"]);
                                                    }
                                                    // If date cannot be converted to an int, for example
                                                    // when it is NULL, the value stays 0, and the row
                                                    // gets a NULL ZDATE instead of failing.
                                                    int millSecondTime = 0;
                                                    try
                                                    {
                                                        millSecondTime = Convert.ToInt32(sourceReader["date"]);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // This is the reverse of the iOS 8 to older
                                                    // conversion: seconds since 1970 become seconds
                                                    // since 2001. Example: a date of 978307300 gives
                                                    // 1970-01-01 08:00 plus that many seconds minus
                                                    // 2001-01-01 08:00, which is 100.
                                                    if (millSecondTime > 0)
                                                    {
                                                        //CFAbsoluteTimeGetCurrent()-978307200
                                                        DateTime startdate = new DateTime(1970, 1, 1, 8, 0, 0);
                                                        startdate = startdate.AddSeconds(millSecondTime);
                                                        DateTime stopdate = startdate;
                                                        DateTime starttime = new DateTime(2001, 1, 1, 8, 0, 0);
                                                        TimeSpan ts = new TimeSpan(stopdate.Ticks - starttime.Ticks);
                                                        targetCmd.Parameters.AddWithValue("@ZDATE", (int)ts.TotalSeconds);
                                                    }
                                                    else
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                                                    }

                                                    targetCmd.Parameters.AddWithValue("@ZDURATION", sourceReader["duration"]);
                                                    targetCmd.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", 0);

                                                    if (sourceFirstVersion == "6")
                                                    {
                                                        int flags = Convert.ToInt32(sourceReader["flags"]);
                                                        //iOS6 ZORIGINATED->flags  1->5 0->4
                                                        //iOS7 ZORIGINATED->flags  0->0 1->1

                                                        if (flags == 5)
                                                        {
                                                            targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                                        }
                                                        else
                                                        {
                                                            targetCmd.Parameters.AddWithValue("@ZORIGINATED", 0);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@ZORIGINATED", sourceReader["flags"]);
                                                    }
                                                    if (sourceFirstVersion == "6")
                                                    {
                                                        // A major 6 country_code of 460 is written as "cn",
                                                        // and any other value is copied as it is. A
                                                        // country_code that Convert.ToInt32 cannot parse
                                                        // throws, and the inner catch then skips the row.
                                                        if (Convert.ToInt32(sourceReader["country_code"]) == 460)
                                                        {
                                                            targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", "cn");
                                                        }
                                                        else
                                                        {
                                                            targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", sourceReader["country_code"]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", sourceReader["country_code"]);
                                                    }
                                                    targetCmd.Parameters.AddWithValue("@ZNAME", sourceReader["name"]);
                                                    targetCmd.Parameters.AddWithValue("@ZREAD", sourceReader["read"]);
                                                    targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", sourceReader["face_time_data"]);
                                                    // Each migrated row gets a fresh upper-case GUID
                                                    // string as ZUNIQUE_ID, because older call rows have
                                                    // no matching column to copy.
                                                    targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", System.Guid.NewGuid().ToString().ToUpper());
                                                }
                                                else
                                                {
                                                    // When both sides are older than iOS 8, columns are
                                                    // copied by name into whichever major 7, 6 or 5
                                                    // insert was chosen above.
                                                    targetCmd.Parameters.AddWithValue("@address", sourceReader["address"]);
                                                    targetCmd.Parameters.AddWithValue("@date", sourceReader["date"]);
                                                    targetCmd.Parameters.AddWithValue("@duration", sourceReader["duration"]);
                                                    targetCmd.Parameters.AddWithValue("@flags", sourceReader["flags"]);
                                                    targetCmd.Parameters.AddWithValue("@id", sourceReader["id"]);
                                                    targetCmd.Parameters.AddWithValue("@name", sourceReader["name"]);
                                                    targetCmd.Parameters.AddWithValue("@country_code", sourceReader["country_code"]);
                                                    targetCmd.Parameters.AddWithValue("@network_code", sourceReader["network_code"]);

                                                    // Major 5 call tables lack read, assisted and
                                                    // face_time_data, so these values are added only for
                                                    // newer older-style targets.
                                                    if (targetFirstversion != "5")
                                                    {
                                                        targetCmd.Parameters.AddWithValue("@read", sourceReader["read"]);
                                                        targetCmd.Parameters.AddWithValue("@assisted", sourceReader["assisted"]);
                                                        targetCmd.Parameters.AddWithValue("@face_time_data", sourceReader["face_time_data"]);
                                                        targetCmd.Parameters.AddWithValue("@originalAddress", sourceReader["originalAddress"]);
                                                    }
                                                    if (targetFirstversion == "7")
                                                    {
                                                        // A major 7 target needs answered. A major 6 source
                                                        // derives it with the same rule as above, flags 4
                                                        // and duration above 0, while other sources copy
                                                        // their own answered value.
                                                        targetCmd.Parameters.AddWithValue("@answered", sourceFirstVersion == "6" ? (Convert.ToInt32(sourceReader["flags"]) == 4 && Convert.ToInt32(sourceReader["duration"]) > 0 ? 1 : 0) : sourceReader["answered"]);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.WriteInfo("insert CallHistory is error:" + ex);
                                                continue;
                                            }
                                        }
                                        // Runs the insert built for the current source row.
                                        // Whichever branch ran, it has set targetCmd's command
                                        // text and parameters for this row.
                                        targetCmd.ExecuteNonQuery();
                                    }   //end while
                                }  //end using  sourceReader   
                            }
                            catch (Exception ex)
                            {
                               // This catches failures for the whole key, such as a failed read,
                               // conversion or insert. It logs them and lets the foreach continue
                               // with the next key.
                               SysLog.LogMessager.WriteInfo("----error----:Merge callhistory error:" + ex.StackTrace.ToString() + ex.Message);
                            }
                        }

                        // The linking pass runs only when the lower version is neither 8 nor 9. It
                        // runs once after all inserts and scans every target call row, including
                        // rows that existed before the merge.
                        if (minIosVersion != "8" && minIosVersion != "9")
                        {
                            // The contact database is opened from the target backup folder using
                            // the file name held in CONTACT_DB_NAME, on its own connection next to
                            // the call database connection.
                            string contactPath = Path.Combine(tagetBackupPath, CONTACT_DB_NAME);
                            string targetConnectString = "Data Source=" + contactPath + ";Version=3;";
                            using (SQLiteConnection conn = new SQLiteConnection(targetConnectString))
                            {
                                conn.Open();
                                using (SQLiteCommand sourceLinkCmd = new SQLiteCommand(conn))
                                {
                                    // Maps the target call row key, taken from the first selected
                                    // column (Z_PK or ROWID), to the address-book record_id found
                                    // for that call's address.
                                    Dictionary<int, int> dict = new Dictionary<int, int>();
                                    if (new Version(targetIOSVersion) >= new Version("8.0"))
                                    {
                                        targetCmd.CommandText = "SELECT Z_PK,ZADDRESS FROM ZCALLRECORD;";
                                    }
                                    else
                                    {
                                        targetCmd.CommandText = "SELECT ROWID, address, id FROM call;";
                                    }

                                    using (SQLiteDataReader targetReader = targetCmd.ExecuteReader())
                                    {
                                        while (targetReader.Read())
                                        {
                                            // The LIKE pattern is '%' followed by the last four
                                            // characters, so for the address "+8613800001234" it
                                            // matches any multi-value ending in "1234".
                                            sourceLinkCmd.CommandText = "SELECT record_id FROM ABMultiValue where value like '%' || @PhoneLastFour;";
                                            string targetAddress="";
                                            if (new Version(targetIOSVersion) >= new Version("8.0"))
                                            {
                                                if (targetFirstversion == "9")
                                                {
                                                    // A major 9 target may return ZADDRESS as bytes, so
                                                    // these are decoded with Encoding.Default before the
                                                    // suffix is taken; other values use ToString.
                                                    targetAddress = targetReader["ZADDRESS"] is byte[] ? System.Text.Encoding.Default.GetString((byte[])targetReader["ZADDRESS"]) : targetReader["ZADDRESS"].ToString();
                                                }
                                                else
                                                {
                                                    targetAddress = targetReader["ZADDRESS"].ToString();
                                                }
                                            }
                                            else
                                            {
                                                targetAddress = targetReader["address"].ToString();
                                            }
                                            string phoneNum = "";
                                            // The length check is strict, so a four-character
                                            // address such as "1234" yields no suffix and is not
                                            // linked, and neither is an empty address.
                                            if (targetAddress.Length > 4)
                                            {
                                                phoneNum = targetAddress.Substring(targetAddress.Length - 4);
                                            }
                                            if (!string.IsNullOrEmpty(phoneNum))
                                            {
                                                sourceLinkCmd.Parameters.AddWithValue("@PhoneLastFour", phoneNum);
                                                // ExecuteScalar returns the record_id of the first
                                                // matching row only, or null when no multi-value
                                                // ends with those digits; several contacts sharing a
                                                // suffix still give a single id.
                                                var recordId = sourceLinkCmd.ExecuteScalar();
                                                if (recordId != null)
                                                {
                                                    // Dictionary.Add would throw on a repeated key. The
                                                    // keys come from one table's primary key or rowid,
                                                    // so each appears once.
                                                    dict.Add(targetReader.GetInt32(0), Convert.ToInt32(recordId));
                                                }
                                            }
                                        }
                                    }


                                    if (dict.Count > 0)
                                    {
                                        try
                                        {
                                            // Only the pre-iOS 8 call table has an id column, so
                                            // the matched record ids are written back only when
                                            // the target major is not 8 or 9.
                                            if (targetFirstversion != "8" && targetFirstversion != "9")
                                            {
                                                foreach (KeyValuePair<int, int> pair in dict)
                                                {
                                                    targetCmd.CommandText = "update call set id=@id where rowid=@rowid";
                                                    targetCmd.Parameters.AddWithValue("@rowid", pair.Key);
                                                    targetCmd.Parameters.AddWithValue("@id", pair.Value);
                                                    targetCmd.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                        catch (SQLiteException ex)
                                        {
                                            // An SQLite error during the updates is logged.
                                            // Updates already executed stay applied, and the rest
                                            // of the merge goes on.
                                            SysLog.LogMessager.WriteInfo("----error----:Merge update callhistory contact id error" + ex.StackTrace.ToString() + ex.Message);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // This is logged once the key loop, and the linking pass if it ran, have finished,
                // even if individual rows failed and were only logged.
                SysLog.LogMessager.WriteInfo("----Step----:Merge CallHistory finished");
            }
        }
        #endregion

        #region Merge Contact
        /// <summary>
        /// Returns person rowids from original ab db mapped to the rowids they got in the target ab
        /// </summary>
        /// <param name="minIosVersion">The lower version of 2 source and target versions</param>
        private static Dictionary<int,int> MergeContactRecords(  List<int> sourceTableKeyList,SQLiteConnection sourceConn, SQLiteConnection targetConn,  string minIosVersion)
        {
            Dictionary<int, int> sourceTargetRowIDMap=new Dictionary<int,int>();
            // Every ABPerson rowid from the source is appended to the caller's list, which then
            // drives the per-person copy loop below.
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                sourceCmd.CommandText = "select ROWID from ABPerson";
                using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        sourceTableKeyList.Add( sourceReader.GetInt32(0));
                    }
                }
            }
            SysLog.LogMessager.WriteInfo("----Step----:Merge Contact start");
            if (sourceTableKeyList != null)
            {
                using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
                {
                    using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                    {
                        try
                        {
                            //merge _ABMutiValueLabel
                            Dictionary<int, int> sourceLabelDict = InsertABMutiValueLableTable(sourceCmd, targetCmd);
                            //merge ABMutiValueEntryKey
                            Dictionary<int, int> sourceKeyDict = InsertABMutiValueEntryKeyTable(sourceCmd, targetCmd);
                            // These two calls run on the target command with the lower version
                            // before any person is inserted, so they see the target database as it
                            // was before the merge.
                            GetTargetNameData(targetCmd, minIosVersion);
                            GetTargetPhoneNum(targetCmd, minIosVersion);
                            //remove contact trigger
                            if (tIOSVersion.Substring(0, 1) == "9")
                            {
                                // For a major 9 target, contact triggers are dropped before the
                                // inserts, and CreateNineContactTrigger puts them back after the
                                // loop. The check uses the first character of tIOSVersion.
                                RemoveNineContactTrigger(targetCmd);
                            }

                            
                            // The per-person order matters. The person insert yields targetRowid,
                            // the multi-value insert needs that rowid and the label map, and the
                            // entry insert needs the multi-value id map the previous step returns.
                            foreach (int sourceRowid in sourceTableKeyList)
                            {
                                //merge ABPerson
                                int targetRowid = InsertABPersonTable(sourceRowid, sourceCmd, targetCmd, minIosVersion);
                                //merge ABMutiValue
                                Dictionary<int, int> mutiValueIDDict = InsertABMutiValueTable(sourceRowid, targetRowid, sourceLabelDict, sourceCmd, targetCmd, minIosVersion);
                                //megre ABMutiValueEntry
                                InsertABMutiValueEntryTable(sourceCmd, targetCmd, mutiValueIDDict, sourceKeyDict);

                                // A pair is recorded only when neither the source rowid nor the
                                // target rowid is already in the map. If two sources resolve to
                                // the same target rowid, only the first is kept.
                                if (!sourceTargetRowIDMap.ContainsKey(sourceRowid) && !sourceTargetRowIDMap.ContainsValue(targetRowid))
                                {
                                    sourceTargetRowIDMap.Add(sourceRowid, targetRowid);
                                }

                            }
                            //add trigger
                            if (tIOSVersion.Substring(0, 1) == "9")
                            {
                                CreateNineContactTrigger(targetCmd);
                            }
                        }
                        catch (Exception ex)
                        {
                            SysLog.LogMessager.WriteInfo("----Error----:merge contact error:" + ex.StackTrace.ToString() + ex.Message);
                            // The error is logged and rethrown, so the caller sees the failure,
                            // and the "finished" message and the returned map are not produced.
                            throw;
                        }

                      

                    }
                }
            }
            SysLog.LogMessager.WriteInfo("----Step----:Merge Contact finished");
            return sourceTargetRowIDMap;
        }  //end method


        /// <summary>
        /// Copies the multi-value entries for one person. The keys of mutiValueIDDict are source
        /// multi-value ids, and its values are the target ids the copied entries must point to.
        /// </summary>
        private static void InsertABMutiValueEntryTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> mutiValueIDDict, Dictionary<int, int> sourceTargetEntryKeyDict)
        {
            foreach (KeyValuePair<int, int> sourceAndTargetID in mutiValueIDDict)
            {

                // All entries of one source multi-value are read and re-inserted under the target
                // parent id, with their key translated through the entry-key map.
                sourceCmd.CommandText = "select parent_id, key, value FROM ABMultiValueEntry where parent_id=@parent_id;";
                sourceCmd.Parameters.AddWithValue("@parent_id", sourceAndTargetID.Key);
                using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        targetCmd.CommandText = "insert into ABMultiValueEntry(parent_id, key, value) \r\n                                                                values(@parent_id, @key, @value )";
                        targetCmd.Parameters.AddWithValue("@parent_id", sourceAndTargetID.Value);
                        int srcKeyOld = System.Convert.ToInt32(sourceReader["key"]);
                        // The indexer throws KeyNotFoundException when an entry's key is missing
                        // from the entry-key map. That exception is caught, logged and rethrown by
                        // MergeContactRecords.
                        int pair = sourceTargetEntryKeyDict[srcKeyOld];
                        targetCmd.Parameters.AddWithValue("@key", pair);
                        targetCmd.Parameters.AddWithValue("@value", sourceReader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }

                }
            }
        }
        #endregion
    }
}
