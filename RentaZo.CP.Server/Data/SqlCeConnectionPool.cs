/*
 * The one open connection to the server's database, MemoQCPServer.sdf in the data folder, that the
 * data classes share. SqlCeConnection runs the commands of concurrent service calls one at a time,
 * and holds the others back while a transaction is open. A missing database file is made with the
 * version-1 schema; DbUpgrade.UpgradeIfNeeded, called at start, brings it to the current version.
 */
using System.Data.SqlServerCe;
using System.IO;

namespace RentaZo.CP.Server.Data
{
    public static class SqlCeConnectionPool
    {
        public static readonly string DatabaseFilePath = Path.Combine(AppConfig.DataDir, "MemoQCPServer.sdf");

        /// <summary>
        /// Version 1 of the schema, which every later version is upgraded from. Log.Details must
        /// stay the eighth column of Log, as LogDAL reads it by position.
        /// </summary>
        private static readonly string[] version1Schema =
        {
            "CREATE TABLE System (version nvarchar(10) NOT NULL)",
            "INSERT INTO System (version) VALUES ('1')",
            "CREATE TABLE Connection (Guid uniqueidentifier NOT NULL PRIMARY KEY, Name nvarchar(256) NOT NULL, Description nvarchar(1024), " +
                "ConnectorId nvarchar(256) NOT NULL, UpdateMethod tinyint NOT NULL, AuthId nvarchar(256), SourceLangCode nvarchar(32), " +
                "TargetLangCodes nvarchar(1024), ConnectionParams ntext, ContentRules nvarchar(4000), ImportSettings nvarchar(4000), ReportDirName nvarchar(256))",
            "CREATE TABLE Project (Guid uniqueidentifier NOT NULL PRIMARY KEY, ConnectionGuid uniqueidentifier NOT NULL, Name nvarchar(256), " +
                "CallbackUrl nvarchar(1024), Connected bit NOT NULL, ReportDirName nvarchar(256))",
            "CREATE TABLE Log (Id int IDENTITY(1,1) PRIMARY KEY, TimeStamp datetime NOT NULL, Connection nvarchar(256), Project nvarchar(256), " +
                "Severity tinyint NOT NULL, Event nvarchar(1024) NOT NULL, Info nvarchar(4000), Details nvarchar(4000))"
        };

        private static readonly object sync = new object();
        private static SqlCeConnection connection;

        public static SqlCeConnection Connection
        {
            get
            {
                lock (sync)
                {
                    if (connection == null)
                    {
                        connection = open();
                    }
                    return connection;
                }
            }
        }

        /// <summary>
        /// Closes the database, for example when the service stops; the next use opens it again.
        /// </summary>
        public static void Close()
        {
            SqlCeConnection closing;
            lock (sync)
            {
                closing = connection;
                connection = null;
            }
            if (closing != null)
            {
                closing.Close();
            }
        }

        private static SqlCeConnection open()
        {
            bool isNew = !File.Exists(DatabaseFilePath);
            Directory.CreateDirectory(AppConfig.DataDir);
            SqlCeConnection conn = new SqlCeConnection("Data Source=" + DatabaseFilePath);
            conn.Open();
            if (isNew)
            {
                try
                {
                    foreach (string statement in version1Schema)
                    {
                        SqlCeCommand cmd = new SqlCeCommand(statement, conn);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch
                {
                    // A file without the whole schema would not be made again on the next try.
                    conn.Close();
                    File.Delete(DatabaseFilePath);
                    throw;
                }
            }
            return conn;
        }
    }
}
