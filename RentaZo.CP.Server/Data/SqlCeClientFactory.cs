/*
 * Supplies the SQL Server Compact command, connection, command builder, adapter and parameter
 * objects that the data classes create through the DbProviderFactory API, all shared through the
 * single Instance.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace RentaZo.CP.Server.Data
{
    class SqlCeClientFactory : DbProviderFactory
    {
        public static readonly SqlCeClientFactory Instance = new SqlCeClientFactory();
    
        public override DbCommand CreateCommand()
        {
            return new SqlCeCommand();
        }

        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new SqlCeCommandBuilder();
        }

        public override DbConnection CreateConnection()
        {
            return new SqlCeConnection();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlCeDataAdapter();
        }

        public override DbParameter CreateParameter()
        {
            // Each parameter starts named @data with Image type, and callers set their own name
            // and type before use.
            return new SqlCeParameter("@data", SqlDbType.Image);
        }
    }
}
