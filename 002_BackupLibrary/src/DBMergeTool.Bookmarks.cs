/*
 * Copies browser bookmark rows from a source backup database into a target database, using two
 * caller-supplied SQLite commands, one for each database. InsertBookmarkRecord first reads the
 * top-level folders (type 1, parent 0) on both sides and pairs them by identical title. When a
 * pair exists, source children whose URL already appears under the paired target folder are left
 * out, the remaining rows are inserted, and the child counts of the paired target folders are
 * rewritten. With no pair, every non-Root row is copied. Afterwards, parent links that still hold
 * source folder ids are pointed at the ids the copied folders received in the target.
 * CompireBookMarksTitle looks up a target row by exact title, and both methods overwrite the
 * CommandText of the commands they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
namespace BackupLibrary
{
    /// <summary>
    /// Merge safari sqlite db files.
    /// </summary>
    public partial class DBMergeTool
    {
        #region actions
        /// <summary>
        /// Insert a bookmark record to table.
        /// </summary>
        /// <param name="item">Record id.</param>
        /// <param name="sourceCmd">Source command.</param>
        /// <param name="targetCmd">Target command.</param>
        /// <param name="minIOSVersion">IOS version.</param>
        /// <returns>Inserted records.</returns>
        private static Dictionary<int, int> InsertBookmarkRecord(int item, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIOSVersion)
        {
            // Id that the target assigned to the row just copied, read back as the last rowid
            // inserted on the target connection.
            int targetId = -1;
            // Result map from each new target id to the parent id the row had in the source. The
            // source parent is stored, not any remapped parent.
            Dictionary<int, int> returnResult = new Dictionary<int, int>();
            // Per-version selects of a single row by @id. The "5" text lacks local_attributes,
            // locally_added, archive_status, syncable and web_filter_status, and the "6" text
            // lacks only the last two. The column lists must stay in step with the insert texts
            // below.
            string getAllBookMarksSQL = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status FROM bookmarks where id=@id";
            string getAllBookMarksSQL6 = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status FROM bookmarks where id=@id";
            string getAllBookMarksSQL5 = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, fetched_icon, icon, dav_generation FROM bookmarks where id=@id";

            // Insert texts matching the three column layouts. The id column is omitted, so the
            // target database assigns the new id, which is read back after each insert.
            string commandString = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status )
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status, @syncable, @web_filter_status )";
            string commandString6 = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status )
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status)";
            string commandString5 = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes,fetched_icon, icon, dav_generation)
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @fetched_icon, @icon, @dav_generation)";
            // Whole-table selects for each layout. Callers of these commands append " where …" and
            // " and …" clauses to them, so the texts must not end in a clause of their own.
            string getAllBookMarksStr = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status FROM bookmarks";
            string getAllBookMarksStr6 = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status FROM bookmarks";
            string getAllBookMarksStr5 = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, fetched_icon, icon, dav_generation FROM bookmarks";

            SQLiteCommand cmd1 = sourceCmd;
            SQLiteCommand cmd2 = targetCmd;

            // minIOSVersion is compared as an exact string. "7", "8" and "9" share the newest
            // layout, while "6" and "5" use the narrower ones. Any other value matches no branch
            // and leaves CommandText as it was before.
            if (minIOSVersion == "8" || minIOSVersion == "9")
            {
                sourceCmd.CommandText = getAllBookMarksSQL;
                cmd1.CommandText = getAllBookMarksStr;
                cmd2.CommandText = getAllBookMarksStr;
                targetCmd.CommandText = commandString;
            }
            if (minIOSVersion == "6")
            {
                sourceCmd.CommandText = getAllBookMarksSQL6;
                cmd1.CommandText = getAllBookMarksStr6;
                cmd2.CommandText = getAllBookMarksStr6;
                targetCmd.CommandText = commandString6;
            }
            if (minIOSVersion == "7")
            {
                sourceCmd.CommandText = getAllBookMarksSQL;
                cmd1.CommandText = getAllBookMarksStr;
                cmd2.CommandText = getAllBookMarksStr;
                targetCmd.CommandText = commandString;
            }
            if (minIOSVersion == "5")
            {
                sourceCmd.CommandText = getAllBookMarksSQL5;
                cmd1.CommandText = getAllBookMarksStr5;
                cmd2.CommandText = getAllBookMarksStr5;
                targetCmd.CommandText = commandString5;
            }

            // Top-level folders of the source database, id to title, filled from cmd1 (the source
            // command).
            Dictionary<int, string> commonFather = new Dictionary<int, string>();
            // Top-level folders of the target database, id to title, filled from cmd2 (the target
            // command).
            Dictionary<int, string> rootFather = new Dictionary<int, string>();

            if (minIOSVersion == "8" || minIOSVersion == "9")
            {
                cmd1.CommandText = getAllBookMarksStr;
                cmd2.CommandText = getAllBookMarksStr;
            }
            if (minIOSVersion == "6")
            {
                cmd1.CommandText = getAllBookMarksStr6;
                cmd2.CommandText = getAllBookMarksStr6;
            }
            if (minIOSVersion == "7")
            {
                cmd1.CommandText = getAllBookMarksStr;
                cmd2.CommandText = getAllBookMarksStr;
            }
            if (minIOSVersion == "5")
            {
                cmd1.CommandText = getAllBookMarksStr5;
                cmd2.CommandText = getAllBookMarksStr5;
            }

            // Excludes the row titled "Root" from every read. Only an exact, case-sensitive match
            // is excluded.
            cmd1.CommandText += " where title not in('Root')";
            cmd2.CommandText += " where title not in('Root')";

            // Reads the target side. A row counts as a top-level folder only when parent is not
            // NULL, type is 1 and parent is 0.
            using (SQLiteDataReader reader1 = cmd2.ExecuteReader())
            {
                while (reader1.HasRows)
                {
                    if (reader1.Read())
                    {
                        if (reader1["parent"] != DBNull.Value)
                        {
                            // Convert.ToInt32 on a NULL type throws, so rows must carry a type
                            // value. The parent has already been checked for NULL on the line
                            // above.
                            if (Convert.ToInt32(reader1["type"]) == 1 && Convert.ToInt32(reader1["parent"]) == 0)
                            {
                                rootFather.Add(Convert.ToInt32(reader1["id"]), reader1["title"].ToString());
                            }
                        }
                    }
                }
            }

            // Same scan on the source side. Dictionary.Add throws ArgumentException if an id
            // appears twice.
            using (SQLiteDataReader reader1 = cmd1.ExecuteReader())
            {
                while (reader1.HasRows)
                {
                    if (reader1.Read())
                    {
                        if (reader1["parent"] != DBNull.Value)
                        {
                            if (Convert.ToInt32(reader1["type"]) == 1 && Convert.ToInt32(reader1["parent"]) == 0)
                            {
                                commonFather.Add(Convert.ToInt32(reader1["id"]), reader1["title"].ToString());
                            }
                        }
                    }
                }
            }

            {
                // Pairs folders by title: source folder id to target folder id. Example: source
                // {3:"Work"} and target {12:"Work", 14:"News"} give {3:12}, while a source "News"
                // with no target twin is left unpaired.
                Dictionary<int, int> tileDatas = new Dictionary<int, int>();
                foreach (KeyValuePair<int, string> compireTile in commonFather)
                {
                    // FirstOrDefault takes the first target folder with that title in enumeration
                    // order, so duplicate target titles pair only once. When no title matches, it
                    // returns the default pair, whose Value is null.
                    KeyValuePair<int, string> deleteOne = rootFather.FirstOrDefault(w => w.Value == compireTile.Value);
                    // A null Value means no target folder has the title. A title read as "" from a
                    // NULL column still counts as a match.
                    if (deleteOne.Value != null)
                    {
                        tileDatas.Add(compireTile.Key, deleteOne.Key);
                    }
                }

                // Comma-separated list of source ids that must not be copied: the paired folders
                // and the children found to have a duplicate URL.
                string commonFatherId = "";

                // Source folder id to the id its copy received in the target. It is used in the
                // final pass to repoint children.
                Dictionary<int, int> compireOldParent = new Dictionary<int, int>();
                // Running counter to target folder id, recorded each time a copied row is placed
                // under a paired folder. It drives the num_children updates.
                Dictionary<int, int> compireNewParentResult = new Dictionary<int, int>();

                // Any title pair switches to the deduplicating copy. Otherwise, the else branch
                // copies every non-Root row unchanged.
                if (tileDatas.Count != 0)
                {
                    // Source child id to target child id for children of paired folders that share
                    // a URL.
                    Dictionary<int, int> counterList = new Dictionary<int, int>();

                    // Adds a {0} placeholder to both select texts. The placeholder is filled by
                    // string.Format inside the loop.
                    string sourceChildrenSql = sourceCmd.CommandText + " and parent={0}";
                    string targetChildrenSql = cmd2.CommandText + " and parent={0}";

                    foreach (var folderPair in tileDatas)
                    {
                        // string.Format fills the folder id into a copy of the text, so each paired
                        // folder gets its own children.
                        sourceCmd.CommandText = string.Format(sourceChildrenSql, folderPair.Key);
                        cmd2.CommandText = string.Format(targetChildrenSql, folderPair.Value);

                        // Target children of the paired folder, id to URL.
                        // reader["url"].ToString() turns NULL into "", so children without a URL
                        // all carry the same empty string.
                        Dictionary<int, string> oldParent = new Dictionary<int, string>();
                        using (var reader = cmd2.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                oldParent.Add(Convert.ToInt32(reader["id"]), reader["url"].ToString());
                            }
                        }

                        // For each source child, every target child with an equal URL is checked.
                        // Only the first hit is kept, because of the ContainsKey test. A child
                        // without a URL (a folder) matches nothing.
                        using (var reader1 = sourceCmd.ExecuteReader())
                        {
                            while (reader1.Read())
                            {
                                string tempUrl = reader1["url"].ToString();
                                foreach (var targetChild in oldParent)
                                {
                                    if (tempUrl != "" && targetChild.Value == tempUrl && !counterList.ContainsKey(Convert.ToInt32(reader1["id"])))
                                    {
                                        counterList.Add(Convert.ToInt32(reader1["id"]), targetChild.Key);
                                    }
                                }
                            }
                        }
                    }

                    // Builds the exclusion list from folder ids first, then duplicate-child ids.
                    // Example: tileDatas {3:12} and counterList {7:20, 9:21} give "3,7,9,".
                    if (tileDatas.Count > 0)
                    {
                        foreach (int tileKey in tileDatas.Keys)
                        {
                            commonFatherId += tileKey;
                            commonFatherId += ",";
                        }
                    }

                    if (counterList.Count > 0)
                    {
                        foreach (int counterKey in counterList.Keys)
                        {
                            commonFatherId += counterKey;
                            commonFatherId += ",";
                        }
                    }
                    if (commonFatherId != null)
                    {
                        // Drops the trailing comma, giving "3,7,9". At least one comma always
                        // exists here, because tileDatas is non-empty in this branch, so
                        // LastIndexOf never returns -1.
                        commonFatherId = commonFatherId.Substring(0, commonFatherId.LastIndexOf(","));
                    }

                    // Restores the plain whole-table selects, discarding the parent filter added
                    // above, before building the final source query.
                    if (minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        sourceCmd.CommandText = getAllBookMarksStr;
                        cmd2.CommandText = getAllBookMarksStr;
                    }
                    if (minIOSVersion == "6")
                    {
                        sourceCmd.CommandText = getAllBookMarksStr6;
                        cmd2.CommandText = getAllBookMarksStr6;
                    }
                    if (minIOSVersion == "7")
                    {
                        sourceCmd.CommandText = getAllBookMarksStr;
                        cmd2.CommandText = getAllBookMarksStr;
                    }
                    if (minIOSVersion == "5")
                    {
                        sourceCmd.CommandText = getAllBookMarksStr5;
                        cmd2.CommandText = getAllBookMarksStr5;
                    }

                    sourceCmd.CommandText += " where title not in('Root')";
                    cmd2.CommandText += " where title not in('Root')";

                    // The id list is written directly into the SQL text, not passed as a
                    // parameter. This works because it holds only integers produced by this
                    // method.
                    sourceCmd.CommandText += " and id not in({0})";
                    sourceCmd.CommandText = string.Format(sourceCmd.CommandText, commonFatherId);

                    // Counter shared by all paired folders. It is increased once per copied row
                    // whose parent is a paired source folder.
                    int tempNewParent = 0;

                    // Copies every remaining source row. The insert text is set again on each row
                    // because the id lookup below replaces CommandText on targetCmd.
                    using (var readeri = sourceCmd.ExecuteReader())
                    {
                        while (readeri.Read())
                        {
                            if (minIOSVersion == "8" || minIOSVersion == "9")
                            {
                                targetCmd.CommandText = commandString;
                            }
                            if (minIOSVersion == "6")
                            {
                                targetCmd.CommandText = commandString6;
                            }
                            if (minIOSVersion == "7")
                            {
                                targetCmd.CommandText = commandString;
                            }
                            if (minIOSVersion == "5")
                            {
                                targetCmd.CommandText = commandString5;
                            }

                            // The parent is first supplied from the source row. When that parent
                            // is a paired source folder, the loop below also adds the target
                            // folder id under @parent.
                            targetCmd.Parameters.AddWithValue("@parent", readeri["parent"]);
                            foreach (var folderPair in tileDatas)
                            {
                                if (folderPair.Key == Convert.ToInt32(readeri["parent"]))
                                {
                                    targetCmd.Parameters.AddWithValue("@parent", folderPair.Value);
                                    tempNewParent++;
                                    // Records the counter against the target folder. Example: two
                                    // rows under folder 12 and then one under 15 give {1:12, 2:12,
                                    // 3:15}.
                                    compireNewParentResult.Add(tempNewParent, folderPair.Value);
                                    break;
                                }
                            }

                            targetCmd.Parameters.AddWithValue("@special_id", readeri["special_id"]);
                            targetCmd.Parameters.AddWithValue("@type", readeri["type"]);
                            targetCmd.Parameters.AddWithValue("@title", readeri["title"]);
                            targetCmd.Parameters.AddWithValue("@url", readeri["url"]);
                            targetCmd.Parameters.AddWithValue("@num_children", readeri["num_children"]);
                            targetCmd.Parameters.AddWithValue("@editable", readeri["editable"]);
                            targetCmd.Parameters.AddWithValue("@deletable", readeri["deletable"]);
                            targetCmd.Parameters.AddWithValue("@hidden", readeri["hidden"]);
                            targetCmd.Parameters.AddWithValue("@hidden_ancestor_count", readeri["hidden_ancestor_count"]);
                            targetCmd.Parameters.AddWithValue("@order_index", readeri["order_index"]);
                            targetCmd.Parameters.AddWithValue("@external_uuid", readeri["external_uuid"]);
                            targetCmd.Parameters.AddWithValue("@read", readeri["read"]);
                            targetCmd.Parameters.AddWithValue("@last_modified", readeri.GetValue(13) == DBNull.Value ? readeri.GetValue(13) : readeri.GetDouble(13));
                            targetCmd.Parameters.AddWithValue("@server_id", readeri["server_id"]);
                            targetCmd.Parameters.AddWithValue("@sync_key", readeri["sync_key"]);

                            targetCmd.Parameters.AddWithValue("@sync_data", readeri["sync_data"]);
                            targetCmd.Parameters.AddWithValue("@added", readeri["added"]);
                            targetCmd.Parameters.AddWithValue("@deleted", readeri["deleted"]);
                            targetCmd.Parameters.AddWithValue("@extra_attributes", readeri["extra_attributes"]);
                            // Parameters are added only for columns that exist in the insert text
                            // for the version. "5" skips local_attributes, locally_added and
                            // archive_status.
                            if (minIOSVersion != "5")
                            {
                                targetCmd.Parameters.AddWithValue("@local_attributes", readeri["local_attributes"]);
                            }
                            targetCmd.Parameters.AddWithValue("@fetched_icon", readeri["fetched_icon"]);
                            targetCmd.Parameters.AddWithValue("@icon", readeri["icon"]);
                            targetCmd.Parameters.AddWithValue("@dav_generation", readeri["dav_generation"]);
                            if (minIOSVersion != "5")
                            {
                                targetCmd.Parameters.AddWithValue("@locally_added", readeri["locally_added"]);
                                targetCmd.Parameters.AddWithValue("@archive_status", readeri["archive_status"]);
                            }
                            // syncable and web_filter_status exist only in the newest layout, used
                            // for "7", "8" and "9".
                            if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                            {
                                targetCmd.Parameters.AddWithValue("@syncable", readeri["syncable"]);
                                targetCmd.Parameters.AddWithValue("@web_filter_status", readeri["web_filter_status"]);
                            }
                            // Inserts the row. The target assigns a new id, because id is not
                            // among the inserted columns.
                            targetCmd.ExecuteNonQuery();

                            // Reads back the id of the row just inserted, whatever its
                            // external_uuid holds.
                            targetCmd.CommandText = "select last_insert_rowid()";
                            object newExternalIdResult = targetCmd.ExecuteScalar();
                            if (newExternalIdResult != DBNull.Value)
                            {
                                targetId = Convert.ToInt32(newExternalIdResult);
                            }

                            // Only folders (type 1) are remembered with their new id, because only
                            // folders can be the parent of other rows.
                            if (Convert.ToInt32(readeri["type"]) == 1)
                            {
                                if (!compireOldParent.ContainsKey(Convert.ToInt32(readeri["id"])))
                                {
                                    compireOldParent.Add(Convert.ToInt32(readeri["id"]), targetId);
                                }
                            }

                            // Keeps the first source parent for each new id.
                            if (!returnResult.ContainsKey(targetId))
                            {
                                returnResult.Add(targetId, Convert.ToInt32(readeri["parent"]));
                            }
                        }
                    }

                    // Writes into num_children of each target folder that received rows the
                    // number of rows it now holds.
                    foreach (var item1 in compireNewParentResult)
                    {
                        targetCmd.CommandText = "update bookmarks set num_children=(select count(*) from bookmarks where parent=@id) where id=@id";
                        targetCmd.Parameters.AddWithValue("@id", item1.Value);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // No titles paired: every non-Root source row is copied with its original
                    // parent id. Those parent ids are fixed in the final pass.
                    using (SQLiteCommand readCmd = new SQLiteCommand(sourceCmd.CommandText, sourceCmd.Connection))
                    using (SQLiteDataReader reader = readCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (minIOSVersion == "8" || minIOSVersion == "9")
                            {
                                sourceCmd.CommandText = getAllBookMarksStr;
                                targetCmd.CommandText = commandString;
                            }
                            if (minIOSVersion == "6")
                            {
                                sourceCmd.CommandText = getAllBookMarksStr6;
                                targetCmd.CommandText = commandString6;
                            }
                            if (minIOSVersion == "7")
                            {
                                sourceCmd.CommandText = getAllBookMarksStr;
                                targetCmd.CommandText = commandString;
                            }
                            if (minIOSVersion == "5")
                            {
                                sourceCmd.CommandText = getAllBookMarksStr5;
                                targetCmd.CommandText = commandString5;
                            }

                            // The text is rebuilt on sourceCmd while the reader, which runs on its
                            // own command, is still open. The reader keeps the rows of the query
                            // it started with.
                            sourceCmd.CommandText += " where title not in('Root')";

                            targetCmd.Parameters.AddWithValue("@special_id", reader["special_id"]);
                            targetCmd.Parameters.AddWithValue("@parent", reader["parent"]);
                            targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                            targetCmd.Parameters.AddWithValue("@title", reader["title"]);
                            targetCmd.Parameters.AddWithValue("@url", reader["url"]);
                            targetCmd.Parameters.AddWithValue("@num_children", reader["num_children"]);
                            targetCmd.Parameters.AddWithValue("@editable", reader["editable"]);
                            targetCmd.Parameters.AddWithValue("@deletable", reader["deletable"]);
                            targetCmd.Parameters.AddWithValue("@hidden", reader["hidden"]);
                            targetCmd.Parameters.AddWithValue("@hidden_ancestor_count", reader["hidden_ancestor_count"]);
                            targetCmd.Parameters.AddWithValue("@order_index", reader["order_index"]);
                            targetCmd.Parameters.AddWithValue("@external_uuid", reader["external_uuid"]);
                            targetCmd.Parameters.AddWithValue("@read", reader["read"]);
                            targetCmd.Parameters.AddWithValue("@last_modified", reader.GetValue(13) == DBNull.Value ? reader.GetValue(13) : reader.GetDouble(13));
                            targetCmd.Parameters.AddWithValue("@server_id", reader["server_id"]);
                            targetCmd.Parameters.AddWithValue("@sync_key", reader["sync_key"]);

                            targetCmd.Parameters.AddWithValue("@sync_data", reader["sync_data"]);
                            targetCmd.Parameters.AddWithValue("@added", reader["added"]);
                            targetCmd.Parameters.AddWithValue("@deleted", reader["deleted"]);
                            targetCmd.Parameters.AddWithValue("@extra_attributes", reader["extra_attributes"]);
                            if (minIOSVersion != "5")
                            {
                                targetCmd.Parameters.AddWithValue("@local_attributes", reader["local_attributes"]);
                            }
                            targetCmd.Parameters.AddWithValue("@fetched_icon", reader["fetched_icon"]);
                            targetCmd.Parameters.AddWithValue("@icon", reader["icon"]);
                            targetCmd.Parameters.AddWithValue("@dav_generation", reader["dav_generation"]);
                            if (minIOSVersion != "5")
                            {
                                targetCmd.Parameters.AddWithValue("@locally_added", reader["locally_added"]);
                                targetCmd.Parameters.AddWithValue("@archive_status", reader["archive_status"]);
                            }
                            if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                            {
                                targetCmd.Parameters.AddWithValue("@syncable", reader["syncable"]);
                                targetCmd.Parameters.AddWithValue("@web_filter_status", reader["web_filter_status"]);
                            }
                            targetCmd.ExecuteNonQuery();

                            targetCmd.CommandText = "select last_insert_rowid()";
                            object newExternalIdResult = targetCmd.ExecuteScalar();
                            if (newExternalIdResult != DBNull.Value)
                            {
                                targetId = Convert.ToInt32(newExternalIdResult);
                            }

                            // Unlike the paired branch, these Add calls have no ContainsKey guard.
                            // A repeated source id or new id throws ArgumentException and stops
                            // the copy partway through.
                            if (Convert.ToInt32(reader["type"]) == 1)
                            {
                                compireOldParent.Add(Convert.ToInt32(reader["id"]), targetId);
                            }

                            // Maps the new target id to the parent id it had in the source, for
                            // the final repointing pass.
                            returnResult.Add(targetId, Convert.ToInt32(reader["parent"]));
                        }
                    }
                }

                {
                    #region Check the folder is not alone

                    // Runs only if at least one folder was copied. Without copied folders, no
                    // parent id needs translating.
                    if (compireOldParent.Count > 0)
                    {
                        using (var enumerator = returnResult.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                KeyValuePair<int, int> s = enumerator.Current;
                                // Finds the copied folder whose source id equals this row's source
                                // parent. FirstOrDefault yields a pair with Key 0 when none
                                // exists.
                                KeyValuePair<int, int> r = compireOldParent.FirstOrDefault(i => i.Key == s.Value);
                                // Key 0 is the "not found" signal. A folder whose source id was 0
                                // therefore never triggers a repoint.
                                if (r.Key != 0)
                                {
                                    // Moves the copied row into its folder's new id. Example:
                                    // source folder 5 copied as 40 gives "parent=40" on the row.
                                    targetCmd.CommandText = "update bookmarks set parent=@newID where id=@id";
                                    targetCmd.Parameters.AddWithValue("@newID", r.Value);
                                    targetCmd.Parameters.AddWithValue("@id", s.Key);
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    #endregion
                }
                // Returns the map of new target id to source parent id, built while copying.
                return returnResult;
            }
        }
        #endregion

        #region Compire bookmarks
        /// <summary>
        /// Scans all non-Root target rows for one whose title equals sourceTitle exactly
        /// (case-sensitive). It returns true with that row's id in rowId, or false with rowId -1.
        /// targetCmd's CommandText is replaced.
        /// </summary>
        private static bool CompireBookMarksTitle(string sourceTitle, SQLiteCommand targetCmd, string minIOSVersion, out int rowId)
        {
            // Out parameters must be assigned on every path. -1 stays in rowId when no title
            // matches or the table has no rows.
            rowId = -1;

            string getAllBookMarksStr = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status FROM bookmarks";
            string getAllBookMarksStr6 = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status FROM bookmarks";
            string getAllBookMarksStr5 = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, fetched_icon, icon, dav_generation FROM bookmarks";

            bool result = false;

            // The select is chosen by version only to fit the column set. Only id and title are
            // read below. An unknown version leaves the caller's text, with the title filter
            // appended.
            if (minIOSVersion == "8" || minIOSVersion == "9")
            {
                targetCmd.CommandText = getAllBookMarksStr;
            }
            if (minIOSVersion == "6")
            {
                targetCmd.CommandText = getAllBookMarksStr6;
            }
            if (minIOSVersion == "7")
            {
                targetCmd.CommandText = getAllBookMarksStr;
            }
            if (minIOSVersion == "5")
            {
                targetCmd.CommandText = getAllBookMarksStr5;
            }

            // The row titled "Root" is never returned as a match.
            targetCmd.CommandText += " where title not in('Root')";

            using (var reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string targetTitle = reader["title"].ToString();
                    // NULL titles read as "", so an empty sourceTitle matches the first untitled
                    // row.
                    if (targetTitle != sourceTitle)
                    {
                        result = false;
                    }
                    else
                    {
                        // Stops at the first match in the order the database returns rows. With
                        // duplicate titles, later rows are never reported.
                        result = true;
                        rowId = Convert.ToInt32(reader["id"]);
                        break;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
