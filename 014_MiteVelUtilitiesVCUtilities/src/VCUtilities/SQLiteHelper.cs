using System.Data.SQLite;
using System.IO;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Runs statements on the software catalog, VCPathManager.VCProgramDataPath +
    /// SoftwareInformation.db, which the first statement creates. All statements share one
    /// connection, so a reader the caller leaves open doesn't lock the others out.
    /// </summary>
    public static class SQLiteHelper
    {
        private const string DATABASE_FILE = "SoftwareInformation.db";
        private static readonly object _connectionLock = new object();
        private static SQLiteConnection _connection;

        public static int ExecuteNonQuery(string commandText, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(commandText, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static SQLiteDataReader ExecuteReader(string commandText, params SQLiteParameter[] parameters)
        {
            return CreateCommand(commandText, parameters).ExecuteReader();
        }

        private static SQLiteCommand CreateCommand(string commandText, SQLiteParameter[] parameters)
        {
            SQLiteCommand command = new SQLiteCommand(commandText, Connection());
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }

        /// <summary>The open connection to the catalog, opened again when the data folder moved.</summary>
        private static SQLiteConnection Connection()
        {
            lock (_connectionLock)
            {
                string file = VCPathManager.VCProgramDataPath + DATABASE_FILE;
                if (_connection == null || _connection.FileName != Path.GetFullPath(file))
                {
                    if (_connection != null)
                    {
                        _connection.Dispose();
                    }
                    Directory.CreateDirectory(VCPathManager.VCProgramDataPath);
                    _connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file }.ToString());
                    _connection.Open();
                }
                return _connection;
            }
        }
    }
}
