/*
 * Stores the connections and the projects that rentaZo connected to them, over the shared pooled
 * connection. A connection's parameters are stored encrypted (DataProtection) as the XML of the
 * parameter array; its content rules and import settings as plain XML, NULL for the defaults. A
 * project keeps its connection, name, callback URL, whether it is connected, and the folder name
 * its reports go to. Reading a connection that is not stored throws ConnectionNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using RentaZo.CP.Common;
using RentaZo.CP.Common.SvcAdapter;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using RentaZo.CP.Server.Data.Extension;
using RentaZo.CP.Server.Security;
using ConnectionHeader = RentaZo.CP.Common.ContentInterface.ConnectionInfo;
using ConnectionInfo = RentaZo.CP.Common.MgtInterface.ConnectionInfo;

namespace RentaZo.CP.Server.Data
{
    /// <summary>
    /// Every method builds a fresh command on the pooled SqlCe connection and runs it at once.
    /// Multi-step methods run their commands one after another, with no transaction around them.
    /// </summary>
    public static class DAL
    {
        /// <summary>
        /// GetProjectStatus returns DoesNotExist when no Project row matches. Otherwise the
        /// Connected column picks between the other two.
        /// </summary>
        public enum ProjectState
        {
            DoesNotExist,
            Disconnected,
            Connected
        }

        /// <summary>
        /// A SqlCe factory, so the parameters it creates can be cast to SqlCeParameter in
        /// addNTextParam.
        /// </summary>
        private static readonly DbProviderFactory providerFactory = SqlCeClientFactory.Instance;

        #region Connections

        public static ConnectionInfo[] ListConnections()
        {
            // Full rows, including parameters, content rules and import settings, ordered by name.
            return readConnections(createCommand("SELECT * FROM Connection ORDER BY Name"), readConnectionInfo);
        }

        /// <summary>
        /// The connections open to content service callers with this auth id: those with the same
        /// auth id and those with none.
        /// </summary>
        public static ConnectionHeader[] ListConnectionHeaders(string authId)
        {
            // An empty AuthId counts the same as NULL. If authId is null, it is bound as DBNull
            // and "AuthId = NULL" matches nothing, so only connections without an auth id are
            // returned.
            DbCommand cmd = createCommand("SELECT * FROM Connection WHERE AuthId IS NULL OR AuthId = '' OR AuthId = @authId ORDER BY Name");
            addParam(cmd, "@authId", DbType.String, authId);
            // Headers leave out the parameters, rules, update method and auth id.
            return readConnections(cmd, readHeader);
        }

        public static ConnectionInfo GetConnection(Guid connectionGuid)
        {
            // Through readConnection, a connection that is not stored throws
            // ConnectionNotFoundException instead of returning null.
            return readConnection(connectionGuid, readConnectionInfo);
        }

        public static ConnectionHeader GetConnectionHeader(Guid connectionGuid)
        {
            return readConnection(connectionGuid, readHeader);
        }

        public static string GetConnectorIdOfConnection(Guid connectionGuid)
        {
            // The one-column getters share readConnection, so each of them throws the same way for
            // an unknown guid.
            return readConnection(connectionGuid, rdr => rdr.GetConnectorId());
        }

        public static string GetConnectionName(Guid connectionGuid)
        {
            return readConnection(connectionGuid, rdr => rdr.GetConnectionName());
        }

        public static string GetAuthIdOfConnection(Guid connectionGuid)
        {
            return readConnection(connectionGuid, rdr => rdr.GetAuthId());
        }

        /// <summary>
        /// Sets the new connection's ConnectionGuid and returns it.
        /// </summary>
        public static Guid CreateConnection(ConnectionInfo connectionInfo)
        {
            // Overwrites any guid the caller set. The caller's object is changed, and the same
            // value is returned.
            connectionInfo.ConnectionGuid = Guid.NewGuid();
            DbCommand cmd = createCommand("INSERT INTO Connection (Guid, Name, Description, ConnectorId, UpdateMethod, AuthId, SourceLangCode, TargetLangCodes, ConnectionParams, ContentRules, ImportSettings) " +
                "VALUES (@guid, @name, @description, @connectorId, @updateMethod, @authId, @sourceLangCode, @targetLangCodes, @connectionParams, @contentRules, @importSettings)");
            // CreateConnection and UpdateConnection bind the same parameter names, so both
            // statements must keep using exactly these names.
            addConnectionParams(cmd, connectionInfo);
            cmd.ExecuteNonQuery();
            return connectionInfo.ConnectionGuid;
        }

        public static void UpdateConnection(ConnectionInfo connectionInfo)
        {
            DbCommand cmd = createCommand("UPDATE Connection SET Name = @name, Description = @description, ConnectorId = @connectorId, UpdateMethod = @updateMethod, AuthId = @authId, " +
                "SourceLangCode = @sourceLangCode, TargetLangCodes = @targetLangCodes, ConnectionParams = @connectionParams, ContentRules = @contentRules, ImportSettings = @importSettings WHERE Guid = @guid");
            addConnectionParams(cmd, connectionInfo);
            // Zero affected rows means no connection has this guid. The update throws instead of
            // inserting.
            if (cmd.ExecuteNonQuery() == 0)
            {
                throw new ConnectionNotFoundException(connectionInfo.ConnectionGuid);
            }
        }

        /// <summary>
        /// Deletes the connection with its projects.
        /// </summary>
        public static void DeleteConnection(Guid connectionGuid)
        {
            // Projects are deleted first, so no project is left pointing at a removed connection.
            // For an unknown guid this first delete affects nothing, and the second delete throws.
            DbCommand cmd = createCommand("DELETE FROM Project WHERE ConnectionGuid = @guid");
            addParam(cmd, "@guid", DbType.Guid, connectionGuid);
            cmd.ExecuteNonQuery();
            // A new command is needed because the first one already holds its own @guid parameter.
            cmd = createCommand("DELETE FROM Connection WHERE Guid = @guid");
            addParam(cmd, "@guid", DbType.Guid, connectionGuid);
            if (cmd.ExecuteNonQuery() == 0)
            {
                throw new ConnectionNotFoundException(connectionGuid);
            }
        }

        /// <summary>
        /// No stored rules (null) are the default rules.
        /// </summary>
        public static BasicContentRules GetAsBasicContentRules(ContentRules rules, Guid connectionGuid)
        {
            // Null means nothing was stored, which is read as the default rules.
            if (rules == null)
            {
                return new BasicContentRules();
            }
            BasicContentRules basicRules = rules as BasicContentRules;
            if (basicRules == null)
            {
                // Any ContentRules type other than BasicContentRules is rejected here.
                // readAccessInfo and the export-rule lookup rely on this check.
                throw new NotSupportedException(string.Format("The content rules of connection {0} are of an unknown kind: {1}.", connectionGuid, rules.GetType().Name));
            }
            return basicRules;
        }

        /// <summary>
        /// importSettingsXml is the stored XML, null for the default settings.
        /// </summary>
        public static ConnectionAccessInfo GetConnectionAccessInfoWithImportSettings(Guid connectionGuid, out string importSettingsXml)
        {
            // A local captures the value, because C# does not allow an out parameter to be
            // assigned inside a lambda. It is copied to importSettingsXml after the read.
            string xml = null;
            ConnectionAccessInfo accessInfo = readConnection(connectionGuid, rdr =>
            {
                // Read from the same row while the reader is still open. A NULL column becomes
                // null, which means the default settings.
                int ordinal = rdr.GetOrdinal("ImportSettings");
                xml = rdr.IsDBNull(ordinal) ? null : rdr.GetString(ordinal);
                return readAccessInfo(rdr, connectionGuid);
            });
            importSettingsXml = xml;
            return accessInfo;
        }

        public static ConnectionAccessInfo GetConnectionAccessInfoWithExportRule(Guid connectionGuid, out string exportPathRule)
        {
            string rule = null;
            ConnectionAccessInfo accessInfo = readConnection(connectionGuid, rdr =>
            {
                // The export rule is taken before the access info. Both go through
                // GetAsBasicContentRules, so unknown rules throw before anything is returned.
                rule = GetAsBasicContentRules(rdr.GetContentRules(), connectionGuid).ExportRule;
                return readAccessInfo(rdr, connectionGuid);
            });
            exportPathRule = rule;
            return accessInfo;
        }

        /// <summary>
        /// Null where the connection or the project is not stored.
        /// </summary>
        public static void GetConnectionAndProjectName(Guid connectionGuid, Guid projectGuid, out string connectionName, out string projectName)
        {
            // readValue returns null when there is no row and DBNull when the column is NULL. "as
            // string" turns both into null, so an unknown guid does not throw here.
            connectionName = readValue("SELECT Name FROM Connection WHERE Guid = @guid", connectionGuid) as string;
            projectName = readValue("SELECT Name FROM Project WHERE Guid = @guid", projectGuid) as string;
        }

        /// <summary>
        /// Null where no report folder is set yet.
        /// </summary>
        public static void GetConnectionAndProjectReportDir(Guid connectionGuid, Guid projectGuid, out string connectionReportDir, out string projectReportDir)
        {
            // Same null handling as for the names. A row whose ReportDirName is NULL also gives
            // null.
            connectionReportDir = readValue("SELECT ReportDirName FROM Connection WHERE Guid = @guid", connectionGuid) as string;
            projectReportDir = readValue("SELECT ReportDirName FROM Project WHERE Guid = @guid", projectGuid) as string;
        }

        public static void SetConnectionReportDirName(Guid connectionGuid, string reportDirName)
        {
            // The affected row count is not checked, so an unknown guid is silently ignored.
            DbCommand cmd = createCommand("UPDATE Connection SET ReportDirName = @dir WHERE Guid = @guid");
            addParam(cmd, "@dir", DbType.String, reportDirName);
            addParam(cmd, "@guid", DbType.Guid, connectionGuid);
            cmd.ExecuteNonQuery();
        }

        #endregion

        #region Projects

        public static ProjectState GetProjectStatus(Guid projectGuid)
        {
            // Null only when there is no row.
            object connected = readValue("SELECT Connected FROM Project WHERE Guid = @guid", projectGuid);
            if (connected == null)
            {
                return ProjectState.DoesNotExist;
            }
            // Unboxes the stored bit. For example, 1 gives Connected and 0 gives Disconnected.
            return (bool)connected ? ProjectState.Connected : ProjectState.Disconnected;
        }

        /// <summary>
        /// The project starts connected.
        /// </summary>
        public static void CreateProject(Guid connectionGuid, Guid projectGuid, string projectName, string callbackUrl)
        {
            // Connected is written as true, so GetProjectGuidsForPush includes the new project
            // immediately. ReportDirName is left NULL until it is set.
            DbCommand cmd = createCommand("INSERT INTO Project (Guid, ConnectionGuid, Name, CallbackUrl, Connected) VALUES (@guid, @connectionGuid, @name, @callbackUrl, @connected)");
            addParam(cmd, "@guid", DbType.Guid, projectGuid);
            addParam(cmd, "@connectionGuid", DbType.Guid, connectionGuid);
            addParam(cmd, "@name", DbType.String, projectName);
            addParam(cmd, "@callbackUrl", DbType.String, callbackUrl);
            addParam(cmd, "@connected", DbType.Boolean, true);
            cmd.ExecuteNonQuery();
        }

        public static void UpdateProject(Guid projectGuid, string callbackUrl)
        {
            // Only the callback URL changes. An unknown project guid is silently ignored.
            DbCommand cmd = createCommand("UPDATE Project SET CallbackUrl = @callbackUrl WHERE Guid = @guid");
            addParam(cmd, "@callbackUrl", DbType.String, callbackUrl);
            addParam(cmd, "@guid", DbType.Guid, projectGuid);
            cmd.ExecuteNonQuery();
        }

        public static void ReConnectProject(Guid connectionGuid, Guid projectGuid)
        {
            // The connection guid must match too, so a project that belongs to another connection
            // is left unchanged.
            setProjectConnected(connectionGuid, projectGuid, true);
        }

        public static void DisconnectProject(Guid connectionGuid, Guid projectGuid)
        {
            setProjectConnected(connectionGuid, projectGuid, false);
        }

        public static void SetProjectReportDirName(Guid projectGuid, string reportDirName)
        {
            DbCommand cmd = createCommand("UPDATE Project SET ReportDirName = @dir WHERE Guid = @guid");
            addParam(cmd, "@dir", DbType.String, reportDirName);
            addParam(cmd, "@guid", DbType.Guid, projectGuid);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The connected projects of the connection, which are told of its changed content.
        /// </summary>
        public static Guid[] GetProjectGuidsForPush(Guid connectionGuid)
        {
            // Disconnected projects are left out.
            DbCommand cmd = createCommand("SELECT Guid FROM Project WHERE ConnectionGuid = @guid AND Connected = @connected");
            addParam(cmd, "@guid", DbType.Guid, connectionGuid);
            addParam(cmd, "@connected", DbType.Boolean, true);
            List<Guid> projectGuids = new List<Guid>();
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // The query selects a single column, so ordinal 0 is the project guid.
                    projectGuids.Add(rdr.GetGuid(0));
                }
            }
            return projectGuids.ToArray();
        }

        /// <summary>
        /// Null when the project is not stored, "" when it has no callback URL.
        /// </summary>
        public static string GetCallbackUrlOfProject(Guid projectGuid)
        {
            object callbackUrl = readValue("SELECT CallbackUrl FROM Project WHERE Guid = @guid", projectGuid);
            // Distinguishes the cases. No row gives null, a NULL column gives DBNull, which "as
            // string" turns to null and ?? turns to "", and a stored URL is returned as it is.
            return callbackUrl == null ? null : callbackUrl as string ?? string.Empty;
        }

        public static string[] ListCallbackUrls()
        {
            // DISTINCT with NULL and empty excluded, so each real URL appears once, however many
            // projects share it.
            DbCommand cmd = createCommand("SELECT DISTINCT CallbackUrl FROM Project WHERE CallbackUrl IS NOT NULL AND CallbackUrl <> ''");
            List<string> callbackUrls = new List<string>();
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    callbackUrls.Add(rdr.GetString(0));
                }
            }
            return callbackUrls.ToArray();
        }

        /// <summary>
        /// Points every project with the old callback URL at the new one.
        /// </summary>
        public static void UpdateCallbackUrl(string oldUrl, string newUrl)
        {
            // Exact match only. If oldUrl is null it is bound as DBNull, and "= NULL" matches no
            // row, so nothing changes.
            DbCommand cmd = createCommand("UPDATE Project SET CallbackUrl = @newUrl WHERE CallbackUrl = @oldUrl");
            addParam(cmd, "@newUrl", DbType.String, newUrl);
            addParam(cmd, "@oldUrl", DbType.String, oldUrl);
            cmd.ExecuteNonQuery();
        }

        private static void setProjectConnected(Guid connectionGuid, Guid projectGuid, bool connected)
        {
            // Both guids must match, as in ReConnectProject and DisconnectProject. The affected
            // row count is not checked.
            DbCommand cmd = createCommand("UPDATE Project SET Connected = @connected WHERE Guid = @guid AND ConnectionGuid = @connectionGuid");
            addParam(cmd, "@connected", DbType.Boolean, connected);
            addParam(cmd, "@guid", DbType.Guid, projectGuid);
            addParam(cmd, "@connectionGuid", DbType.Guid, connectionGuid);
            cmd.ExecuteNonQuery();
        }

        #endregion

        #region Helpers

        private static DbCommand createCommand(string commandText)
        {
            DbCommand cmd = providerFactory.CreateCommand();
            // Every command shares the pool's connection. None of the methods open or close it.
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.CommandText = commandText;
            return cmd;
        }

        private static DbParameter addParam(DbCommand cmd, string name, DbType dbType, object value)
        {
            DbParameter param = providerFactory.CreateParameter();
            param.ParameterName = name;
            param.DbType = dbType;
            // A null Value on an ADO.NET parameter counts as not supplied, so null is turned into
            // DBNull.Value to store SQL NULL.
            param.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(param);
            return param;
        }

        /// <summary>
        /// XML that may be longer than an nvarchar holds goes into ntext columns, which DbType
        /// cannot name.
        /// </summary>
        private static void addNTextParam(DbCommand cmd, string name, string value)
        {
            ((SqlCeParameter)addParam(cmd, name, DbType.String, value)).SqlDbType = SqlDbType.NText;
        }

        private static void addConnectionParams(DbCommand cmd, ConnectionInfo connectionInfo)
        {
            addParam(cmd, "@guid", DbType.Guid, connectionInfo.ConnectionGuid);
            addParam(cmd, "@name", DbType.String, connectionInfo.Name);
            addParam(cmd, "@description", DbType.String, connectionInfo.Description);
            addParam(cmd, "@connectorId", DbType.String, connectionInfo.ConnectorId);
            // The enum is stored as its byte value, and the reader side converts it back.
            addParam(cmd, "@updateMethod", DbType.Byte, (byte)connectionInfo.UpdateMethod);
            addParam(cmd, "@authId", DbType.String, connectionInfo.AuthId);
            addParam(cmd, "@sourceLangCode", DbType.String, connectionInfo.SourceLangCode);
            // The language list is converted by GetLangs before it is stored in a single string
            // column.
            addParam(cmd, "@targetLangCodes", DbType.String, connectionInfo.TargetLangCodes.GetLangs());
            // The parameter array is serialized to XML first and the XML is encrypted. A null
            // array is stored as NULL, not as encrypted empty XML.
            addNTextParam(cmd, "@connectionParams", connectionInfo.ConnectionParams == null ? null : DataProtection.Encrypt(XmlSerializationHelper.SerializeArray(connectionInfo.ConnectionParams)));
            // Rules and import settings stay plain XML. Null is stored as NULL, which the readers
            // treat as the defaults.
            addNTextParam(cmd, "@contentRules", connectionInfo.ContentRules == null ? null : XmlSerializationHelper.SerializeObject(connectionInfo.ContentRules));
            addNTextParam(cmd, "@importSettings", connectionInfo.ImportSettings == null ? null : XmlSerializationHelper.SerializeObject(connectionInfo.ImportSettings));
        }

        /// <summary>
        /// The first column of the first row selected by the single @guid parameter; null when no
        /// row is found, DBNull for NULL.
        /// </summary>
        private static object readValue(string commandText, Guid guid)
        {
            DbCommand cmd = createCommand(commandText);
            addParam(cmd, "@guid", DbType.Guid, guid);
            // ExecuteScalar returns the first column of the first row: null for no row, DBNull for
            // a NULL value.
            return cmd.ExecuteScalar();
        }

        private static T readConnection<T>(Guid connectionGuid, Func<DbDataReader, T> read)
        {
            // SELECT * lets each read callback pick the columns it needs by name.
            DbCommand cmd = createCommand("SELECT * FROM Connection WHERE Guid = @guid");
            addParam(cmd, "@guid", DbType.Guid, connectionGuid);
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                // No row throws. The using block still disposes the reader.
                if (!rdr.Read())
                {
                    throw new ConnectionNotFoundException(connectionGuid);
                }
                // The callback runs while the reader is open and positioned on the row, so it must
                // read every column it needs before returning.
                return read(rdr);
            }
        }

        private static T[] readConnections<T>(DbCommand cmd, Func<DbDataReader, T> read)
        {
            List<T> connections = new List<T>();
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                // No rows give an empty array, never null.
                while (rdr.Read())
                {
                    connections.Add(read(rdr));
                }
            }
            return connections.ToArray();
        }

        private static ConnectionInfo readConnectionInfo(DbDataReader rdr)
        {
            return new ConnectionInfo
            {
                ConnectionGuid = rdr.GetConnectionGuid(),
                Name = rdr.GetConnectionName(),
                Description = rdr.GetConnectionDescription(),
                ConnectorId = rdr.GetConnectorId(),
                UpdateMethod = rdr.GetUpdateMethod(),
                AuthId = rdr.GetAuthId(),
                SourceLangCode = rdr.GetSourceLangCode(),
                TargetLangCodes = rdr.GetTargetLangCodes(),
                ConnectionParams = rdr.GetConnectionParams(),
                ContentRules = rdr.GetContentRules(),
                ImportSettings = rdr.GetImportSettings()
            };
        }

        private static ConnectionHeader readHeader(DbDataReader rdr)
        {
            return new ConnectionHeader
            {
                ConnectionGuid = rdr.GetConnectionGuid(),
                Name = rdr.GetConnectionName(),
                Description = rdr.GetConnectionDescription(),
                ConnectorId = rdr.GetConnectorId(),
                SourceLangCode = rdr.GetSourceLangCode(),
                TargetLangCodes = rdr.GetTargetLangCodes()
            };
        }

        private static ConnectionAccessInfo readAccessInfo(DbDataReader rdr, Guid connectionGuid)
        {
            // The rules are checked first, so unknown rules throw before the connector id and
            // parameters are read.
            BasicContentRules rules = GetAsBasicContentRules(rdr.GetContentRules(), connectionGuid);
            return new ConnectionAccessInfo
            {
                ConnectorId = rdr.GetConnectorId(),
                ConnectionParams = Out.ConvertConnectionArray(rdr.GetConnectionParams()),
                IncludeFilters = rules.GetIncludeFilters(),
                ExcludeFilters = rules.ExcludeFilters
            };
        }

        #endregion
    }
}
