// Stand-in for the maker's device library and the device: reads rows of a database file taken out of a device backup.
using System;
using System.Data.SQLite;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    internal static class BackupDatabase
    {
        /// <summary>Runs a query on the database file and hands each row to the reader.</summary>
        public static void Read(string databasePath, string sql, Action<SQLiteDataReader> readRow)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath + ";Read Only=True"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        readRow(reader);
                }
            }
        }

        /// <summary>True when the database has a table of that name.</summary>
        public static bool HasTable(string databasePath, string table)
        {
            bool found = false;
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath + ";Read Only=True"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name", connection))
                {
                    command.Parameters.AddWithValue("@name", table);
                    found = Convert.ToInt64(command.ExecuteScalar()) > 0;
                }
            }
            return found;
        }

        public static string Text(SQLiteDataReader reader, int column)
        {
            return reader.IsDBNull(column) ? "" : Convert.ToString(reader.GetValue(column));
        }

        public static long Number(SQLiteDataReader reader, int column)
        {
            return reader.IsDBNull(column) ? 0 : Convert.ToInt64(reader.GetValue(column));
        }

        public static double Real(SQLiteDataReader reader, int column)
        {
            return reader.IsDBNull(column) ? 0 : reader.GetDouble(column);
        }
    }
}
