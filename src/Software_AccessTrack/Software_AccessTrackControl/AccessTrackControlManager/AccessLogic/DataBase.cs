/*
 * Opens a new SQLite connection for every query or command from the static ConnectionString, which
 * must be set before the first call, and binds the values passed after the SQL as parameters $0,
 * $1 and so on, by position.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace AccessLogic
{
    /// <summary>Access to the AccessTrack database</summary>
    public static class DataBase
    {
        /// <summary>Connection string of the database</summary>
        public static string ConnectionString;

        /// <summary>Run a query, with its values as $0, $1..., and return its rows</summary>
        public static DataTable GetDataTable(string query, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection(ConnectionString))
            {
                // Constraints are turned off so that Load doesn't throw when rows break the key or
                // null rules it takes from the reader's schema, for example with repeated rows
                // from a join.
                DataSet dataSet = new DataSet();
                dataSet.EnforceConstraints = false;
                DataTable table = dataSet.Tables.Add();
                // Load reads every row before the connection is disposed, so the returned table
                // stays usable afterwards.
                table.Load(Command(connection, query, values).ExecuteReader());
                return table;
            }
        }

        /// <summary>Run a command, with its values as $0, $1...</summary>
        public static void Execute(string command, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection(ConnectionString))
            {
                Command(connection, command, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens the connection it is given. Value i becomes $i, so the values ("1", "x") bind $0 =
        /// "1" and $1 = "x".
        /// </summary>
        private static SqliteCommand Command(SqliteConnection connection, string text, object[] values)
        {
            connection.Open();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = text;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("$" + i, values[i]);
            }
            return command;
        }
    }
}
