using System.Data.SQLite;
using System.IO;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Runs statements on the software catalog, VCPathManager.VCProgramDataPath +
    /// SoftwareInformation.db, which the first statement that writes creates; a read of a missing
    /// catalog fails and leaves it missing. All statements share one connection, so a reader the
    /// caller leaves open doesn't lock the others out.
    /// </summary>
    public static class SQLiteHelper
    {
        private const string DATABASE_FILE = "SoftwareInformation.db";
        private static readonly object _connectionLock = new object();
        private static SQLiteConnection _connection;

        public static int ExecuteNonQuery(string commandText, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(commandText, parameters, true))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static SQLiteDataReader ExecuteReader(string commandText, params SQLiteParameter[] parameters)
        {
            return CreateCommand(commandText, parameters, false).ExecuteReader();
        }

        private static SQLiteCommand CreateCommand(string commandText, SQLiteParameter[] parameters, bool create)
        {
            SQLiteCommand command = new SQLiteCommand(commandText, Connection(create));
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }

        /// <summary>The open connection to the catalog, opened again when the data folder moved.</summary>
        private static SQLiteConnection Connection(bool create)
        {
            lock (_connectionLock)
            {
                string file = VCPathManager.VCProgramDataPath + DATABASE_FILE;
                if (_connection == null || _connection.FileName != Path.GetFullPath(file))
                {
                    if (_connection != null)
                    {
                        _connection.Dispose();
                        _connection = null;
                    }
                    Directory.CreateDirectory(VCPathManager.VCProgramDataPath);
                    SQLiteConnection connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = !create }.ToString());
                    connection.Open();
                    _connection = connection;
                }
                return _connection;
            }
        }
    }
}
