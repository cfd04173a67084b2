/*
 * Stand-in for System.Data.SqlServerCe.SqlCeDataAdapter and SqlCeCommandBuilder (SQL Server
 * Compact): the ADO.NET base classes over SqlCeCommand, with SQL CE's "@name" parameters.
 */
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeDataAdapter : DbDataAdapter
	{
	}

	public sealed class SqlCeCommandBuilder : DbCommandBuilder
	{
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
		}

		protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;

		protected override string GetParameterName(string parameterName) => "@" + parameterName;

		protected override string GetParameterPlaceholder(int parameterOrdinal) => "@p" + parameterOrdinal;

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
		}
	}
}
