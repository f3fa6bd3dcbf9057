// Stand-in for the host's database access: the selected database is a SQLite file.
using System.Data;
using Mono.Data.Sqlite;

namespace JDA.Intactix.Automation
{
    public static class Database
    {
        // Set by SpacePlanning.SelectDatabase.
        internal static string FileName;

        internal static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + FileName + ";FailIfMissing=True");
            connection.Open();
            return connection;
        }

        // Runs the SQL on the selected database and returns its rows; the bool is not used here.
        public static DataTable ExecuteQuery(string query, bool unused)
        {
            using (var connection = Open())
            using (var command = new SqliteCommand(query, connection))
            {
                var table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }
    }
}
