/*
 * Stand-in for System.Data.SqlServerCe.SqlCeParameter (SQL Server Compact). SqlCeCommand binds the
 * parameter by name with its Value as SQLite stores it; the declared types are kept for callers.
 */
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeParameter : DbParameter
	{
		public SqlCeParameter()
		{
		}

		public SqlCeParameter(string parameterName, SqlDbType dbType)
		{
			ParameterName = parameterName;
			SqlDbType = dbType;
		}

		public SqlDbType SqlDbType { get; set; }
		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		public override object Value { get; set; }

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}
}
