/*
 * The contact steps of the merge. Before the persons are copied, the names of the target's
 * persons and its phone numbers are read into targetNameDic and targetPhoneNumDic. A source
 * person whose name is found there is taken as that target person (sameNameIDsDic), so only the
 * phone numbers and values it lacks are added to it; any other person is inserted anew. Columns
 * are copied by name where both databases have them, since ABPerson and ABMultiValue differ from
 * one iOS version to the next. On iOS 9 targets the triggers on the contact tables are dropped
 * while the rows are written and created again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using ToolsHelper.SysLog;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        const int PHONE_PROPERTY = 3;
        private static List<string> nineContactTriggerSqls = new List<string>();

        /// <summary>
        /// Reads every named target person into targetNameDic; persons without a name are left out,
        /// so they never match a source person.
        /// </summary>
        private static void GetTargetNameData(SQLiteCommand targetCmd, string minIosVersion)
        {
            targetNameDic.Clear();
            sameNameIDsDic.Clear();
            targetCmd.CommandText = "select ROWID, First, Middle, Last, Organization from ABPerson";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = GetContactName(reader);
                    if (!string.IsNullOrEmpty(name))
                    {
                        targetNameDic[Convert.ToInt32(reader["ROWID"])] = name;
                    }
                }
            }
        }

        /// <summary>
        /// Reads every phone number of the target into targetPhoneNumDic, keyed by ABMultiValue UID.
        /// </summary>
        private static void GetTargetPhoneNum(SQLiteCommand targetCmd, string minIosVersion)
        {
            targetPhoneNumDic.Clear();
            targetCmd.CommandText = "select UID, value from ABMultiValue where property=@property";
            targetCmd.Parameters.AddWithValue("@property", PHONE_PROPERTY);
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetPhoneNumDic[Convert.ToInt32(reader["UID"])] = reader["value"].ToString();
                }
            }
        }

        /// <summary>
        /// Drops the triggers on the contact tables, keeping their SQL for CreateNineContactTrigger.
        /// </summary>
        private static void RemoveNineContactTrigger(SQLiteCommand targetCmd)
        {
            nineContactTriggerSqls.Clear();
            List<string> triggerNames = new List<string>();
            try
            {
                targetCmd.CommandText = "select name, sql from sqlite_master where type='trigger' and tbl_name in ('ABPerson','ABMultiValue','ABMultiValueEntry')";
                using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        triggerNames.Add(reader["name"].ToString());
                        nineContactTriggerSqls.Add(reader["sql"].ToString());
                    }
                }
                foreach (string triggerName in triggerNames)
                {
                    targetCmd.CommandText = "DROP TRIGGER \"" + triggerName.Replace("\"", "\"\"") + "\";";
                    targetCmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Creates again the triggers RemoveNineContactTrigger dropped.
        /// </summary>
        private static void CreateNineContactTrigger(SQLiteCommand targetCmd)
        {
            foreach (string triggerSql in nineContactTriggerSqls)
            {
                try
                {
                    targetCmd.CommandText = triggerSql;
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                }
            }
            nineContactTriggerSqls.Clear();
        }

        /// <summary>
        /// Inserts the source person into the target, or finds the target person of the same name,
        /// and carries its full-text search rows over; returns the person's rowid in the target.
        /// </summary>
        private static int InsertABPersonTable(int sourceRowid, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            Dictionary<string, object> person = ReadRecord(sourceCmd, "select * from ABPerson where ROWID=@ROWID", "@ROWID", sourceRowid);
            if (person == null)
            {
                return -1;
            }
            string name = GetContactName(person);
            int targetRowid = -1;
            bool isNew = true;
            if (!string.IsNullOrEmpty(name))
            {
                foreach (var item in targetNameDic)
                {
                    if (item.Value == name)
                    {
                        targetRowid = item.Key;
                        isNew = false;
                        break;
                    }
                }
            }

            if (isNew)
            {
                targetRowid = InsertRecord(targetCmd, "ABPerson", person, "ROWID");
                if (!string.IsNullOrEmpty(name))
                {
                    targetNameDic[targetRowid] = name;
                }
            }
            else
            {
                sameNameIDsDic[sourceRowid] = targetRowid;
            }

            TransferABPersonFullTextSearch_docsizeTable(sourceRowid, targetRowid, isNew, sourceCmd, targetCmd, minIosVersion);
            TransferABPersonFullTextSearch_ContentTable(sourceRowid, targetRowid, isNew, sourceCmd, targetCmd, minIosVersion);
            return targetRowid;
        }

        /// <summary>
        /// Copies the source person's values (phones, mails, addresses...) to the target person and
        /// returns source UID to target UID. A person found by name gets only the values it lacks:
        /// phone numbers are compared through CompireContactValue, other values as they are.
        /// </summary>
        private static Dictionary<int, int> InsertABMutiValueTable(int sourceRowid, int targetRowid, Dictionary<int, int> sourceLabelDict, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            Dictionary<int, int> sourceTargetUIDs = new Dictionary<int, int>();
            List<Dictionary<string, object>> values = new List<Dictionary<string, object>>();
            sourceCmd.CommandText = "select * from ABMultiValue where record_id=@record_id";
            sourceCmd.Parameters.AddWithValue("@record_id", sourceRowid);
            using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    values.Add(ToRecord(reader));
                }
            }

            bool isSamePerson = sameNameIDsDic.ContainsKey(sourceRowid);
            foreach (Dictionary<string, object> value in values)
            {
                int property = value["property"] == DBNull.Value ? 0 : Convert.ToInt32(value["property"]);
                string valueText = value["value"].ToString();
                if (isSamePerson)
                {
                    int rowId;
                    if (property == PHONE_PROPERTY && CompireContactValue(valueText, targetCmd, minIosVersion, out rowId))
                    {
                        continue;
                    }
                    targetCmd.CommandText = "select count(*) from ABMultiValue where record_id=@record_id and property=@property and value=@value";
                    targetCmd.Parameters.AddWithValue("@record_id", targetRowid);
                    targetCmd.Parameters.AddWithValue("@property", value["property"]);
                    targetCmd.Parameters.AddWithValue("@value", value["value"]);
                    if (Convert.ToInt32(targetCmd.ExecuteScalar()) > 0)
                    {
                        continue;
                    }
                }

                value["record_id"] = targetRowid;
                if (value.ContainsKey("label") && value["label"] != DBNull.Value && sourceLabelDict.ContainsKey(Convert.ToInt32(value["label"])))
                {
                    value["label"] = sourceLabelDict[Convert.ToInt32(value["label"])];
                }
                int targetUID = InsertRecord(targetCmd, "ABMultiValue", value, "UID");
                sourceTargetUIDs[Convert.ToInt32(value["UID"])] = targetUID;

                if (property == PHONE_PROPERTY)
                {
                    targetPhoneNumDic[targetUID] = valueText;
                    string digits = new string(valueText.Where(char.IsDigit).ToArray());
                    try
                    {
                        TransferABPhoneLastFour(targetUID, digits.Length > 4 ? digits.Substring(digits.Length - 4) : digits, targetCmd);
                    }
                    catch (Exception e)
                    {
                        LogMessager.WriteInfo(string.Format("Insert ABPhoneLastFour is Failed!Stack:{0},Message:{1}", e.StackTrace, e.Message));
                    }
                }
            }
            return sourceTargetUIDs;
        }

        private static string GetContactName(SQLiteDataReader reader)
        {
            return JoinName(reader["First"], reader["Middle"], reader["Last"], reader["Organization"]);
        }

        private static string GetContactName(Dictionary<string, object> person)
        {
            Func<string, object> field = column => person.ContainsKey(column) ? person[column] : DBNull.Value;
            return JoinName(field("First"), field("Middle"), field("Last"), field("Organization"));
        }

        private static string JoinName(params object[] parts)
        {
            return string.Join(" ", parts.Where(p => p != DBNull.Value && !string.IsNullOrEmpty(p.ToString())).Select(p => p.ToString().Trim()));
        }

        private static Dictionary<string, object> ReadRecord(SQLiteCommand cmd, string sql, string parameterName, object parameterValue)
        {
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue(parameterName, parameterValue);
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                return reader.Read() ? ToRecord(reader) : null;
            }
        }

        private static Dictionary<string, object> ToRecord(SQLiteDataReader reader)
        {
            Dictionary<string, object> record = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                record[reader.GetName(i)] = reader.GetValue(i);
            }
            return record;
        }

        /// <summary>
        /// Inserts the columns of record that the target table also has, leaving out keyColumn so
        /// the target gives the row its own key; returns that key.
        /// </summary>
        private static int InsertRecord(SQLiteCommand targetCmd, string tableName, Dictionary<string, object> record, string keyColumn)
        {
            List<string> columns = new List<string>();
            targetCmd.CommandText = "PRAGMA table_info(" + tableName + ")";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string column = reader["name"].ToString();
                    if (record.ContainsKey(column) && !string.Equals(column, keyColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        columns.Add(column);
                    }
                }
            }

            targetCmd.CommandText = string.Format("insert into {0}({1}) values({2})", tableName, string.Join(",", columns), string.Join(",", columns.Select((c, i) => "@p" + i)));
            for (int i = 0; i < columns.Count; i++)
            {
                targetCmd.Parameters.AddWithValue("@p" + i, record[columns[i]]);
            }
            targetCmd.ExecuteNonQuery();
            targetCmd.CommandText = "select last_insert_rowid()";
            return Convert.ToInt32(targetCmd.ExecuteScalar());
        }
    }
}
